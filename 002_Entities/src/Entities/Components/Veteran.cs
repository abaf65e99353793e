/*
 * Gives an entity veteran ranks, shown as a small rank icon above it, and grants an extra ability
 * for each level. AddTo builds the component and its icon child. Start syncs with an Experienced
 * component if there is one, and LevelUp handles later promotions. Both end in _applyLevel, which
 * picks a random ability for the level from AbilityMetas, copies it into the entity's Commanded
 * list and swaps the icon. SetVeteranAbilities restores chosen abilities by identifier.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Abilities;
using Effects;
using JetBrains.Annotations;
using UI;
using UnityEngine;
using Utils;

namespace Entities.Components
{
    public class Veteran : MonoBehaviour
    {
        public const int StartingPosition = 3;
        
        [SerializeField] private EffectConfig _levelUpEffectConfig;
        [SerializeField] private SpriteRenderer _spriteRenderer;
        [SerializeField] private Configuration.IconConfig _veteranIcons;
        [SerializeField] private Assemblies.Common.Enums.Race _race;

        public int StartOnLevel = 0;
        /// <summary>
        /// Candidate abilities; a meta with Position p can be granted at level p + 1.
        /// </summary>
        public List<AbilityMeta> AbilityMetas = new List<AbilityMeta>();

        public static Veteran AddTo(Entity entity, float sizeCoeficient, Configuration.IconConfig veteranIcons, EffectConfig levelUpEffectConfig)
        {
            Veteran veteran = entity.gameObject.AddComponent<Veteran>();
            
            GameObject veteranObject = new GameObject("Veteran");
            veteranObject.transform.SetParent(entity.transform, false);
            // Puts the icon to the left of and above the entity, scaled by its size:
            // sizeCoeficient 1 gives (-0.7, 1.05, 0).
            veteranObject.transform.localPosition = new Vector3(
                -sizeCoeficient * 0.5f - 0.2f,
                sizeCoeficient + 0.05f, 0.0f
                );

            veteran._spriteRenderer = veteranObject.AddComponent<SpriteRenderer>();
            veteran._spriteRenderer.sortingLayerName = Utils.RenderingLayer.Health.SortingLayerName();
            veteran._race = entity.Race;
            veteran._veteranIcons = veteranIcons;
            veteran._spriteRenderer.sprite = null;
            veteran._levelUpEffectConfig = levelUpEffectConfig;

            // Registering with HideAble lets the icon hide along with the entity, which needs a
            // HideAble on the entity.
            entity.GetComponent<HideAble>().RegisterObject(veteran._spriteRenderer);
            
            return veteran;
        }

        public void Start()
        {
            var experienced = GetComponent<Experienced>();
            if (experienced != null)
            {
                _setMaxLevel(experienced);

                // Only raises the level; a higher saved level is kept, and _applyLevel then uses
                // the current level.
                if (StartOnLevel > experienced.CurrentLevel)
                {
                    experienced.ForceLevelUp(StartOnLevel);
                }
                
                _applyLevel(experienced.CurrentLevel);
            } else if (StartOnLevel > 0)
            {
                _applyLevel(StartOnLevel);
            }
        }

        public List<AbilityMeta> GetVeteranAbilities()
        {
            // Matches on ability identifier rather than on the meta objects, because the Commanded
            // list holds copies made by AddVeteranAbility.
            var possibleAbilityIdentifiers = AbilityMetas.Select(am => am.GetAbility().Identifier);
            return GetComponent<Control.Commanded>().AbilityMeta.Where(am => possibleAbilityIdentifiers.Contains(am.GetAbility().Identifier)).ToList();
        }

        public void SetVeteranAbilities(List<string> abilityIds)
        {
            foreach (var abilityId in abilityIds)
            {
                var match = AbilityMetas.FirstOrDefault(am => am.GetAbility().Identifier == abilityId);
                if (match != null)
                {
                    AddVeteranAbility(match);
                }
            }
        }

        private void _setMaxLevel(Experienced experienced)
        {
            experienced.MaxLevel = 3;
        }
        
        [UsedImplicitly]
        public void LevelUp(LevelUpParameters parameters)
        {
            if (!parameters.Silently)
            {
                if (_levelUpEffectConfig != null)
                {
                    // The effect is skipped when no config was supplied, but the "Promoted" text
                    // still shows unless the level-up is silent.
                    EffectPool.Default.GetEffect(_levelUpEffectConfig, gameObject).Play();
                }
                
                UIOverlay.Default.FlashWorldText("Promoted", transform.position + Vector3.up, new Color(1f, 1f, 0f));
            }
            _applyLevel(parameters.Level);
        }

        private void _applyLevel(int level)
        {
            // Level L offers the metas with Position L - 1, so level 1 draws from Position 0 and
            // level 0 finds none.
            var possibleAbilities = AbilityMetas.Where(meta => meta.Position == level - 1).ToList();
            var pickFromAbilitiesIds = possibleAbilities.Select(p => p.GetAbility().Identifier);
            /* Prevent double update due to loading save and hierarchical updating */
            if (possibleAbilities.Count > 0 &&
                !GetComponent<Control.Commanded>().AbilityMeta.Any(am => pickFromAbilitiesIds.Contains(am.GetAbility().Identifier))
                )
            {
                var pick = possibleAbilities[UnityEngine.Random.Range(0, possibleAbilities.Count)];
                AddVeteranAbility(pick);
            }
            // Level 0 leaves the current sprite as it is rather than clearing it.
            if (level > 0) 
                _spriteRenderer.sprite = GetVeteranSpriteForLevel(level);
        }

        private void AddVeteranAbility(AbilityMeta pick)
        {
            AbilityMeta nextMeta = new AbilityMeta(pick.GetAbility())
            {
                Display = pick.Display,
                DisplayStrategy = pick.DisplayStrategy,
                Position = Veteran.StartingPosition + pick.Position + 1,
                Shortcut = pick.Shortcut,
                Source = AbilitySource.Action
            };

            GetComponent<Control.Commanded>().AddAbilityMeta(nextMeta);
        }

        private Sprite GetVeteranSpriteForLevel(int level)
        {
            var sprites = _veteranIcons.GetSprites(_race, Assemblies.Common.Enums.Environment.None);
            // Level 1 maps to the race's first sprite; levels outside 1..Count return null, which
            // shows no icon.
            if (level <= 0 || level > sprites.Count)
            {
                return null;
            }
            return sprites[level - 1];
        }

        private void OnValidate()
        {
            if (_spriteRenderer == null) 
                return;
            
            if (StartOnLevel > 0)
                _spriteRenderer.sprite = GetVeteranSpriteForLevel(StartOnLevel);
            else
            {
                // At level 0 experience is reset, which needs an Experienced component on the same
                // object.
                GetComponent<Experienced>().ExperiencePoints = 0;
                _spriteRenderer.sprite = null;
            }
        }
    }
}
