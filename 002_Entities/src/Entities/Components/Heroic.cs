/*
 * Adds hero behaviour on top of AbilityComponent: a level cap, skill and attribute points, and six
 * attribute objects. Awake always registers Constitution, Stamina and Dexterity, and registers
 * Rage, Intelligence or Cunning only when its modified value is positive. Only the registered set
 * receives per-frame, kill, hit and being-hit callbacks, and only it can be raised. Start applies
 * the level cap to Experienced and lifts the hero to level 1, and each LevelUp message from
 * Experienced grants points. SetSavedEntity rebuilds state from a save, and the spending methods
 * post HeroListChangedNotification.
 */
using System.Collections.Generic;
using System.Linq;
using Abilities;
using Assemblies.Common.Enums;
using Configuration;
using Effects;
using Entities.Attributes.Heroic;
using Inventory;
using Inventory.Configs;
using JetBrains.Annotations;
using Level.Objectives;
using Serialization;
using Services;
using UI;
using UnityEngine;
using Stamina = Entities.Attributes.Heroic.Stamina;

namespace Entities.Components
{
    public class Heroic : AbilityComponent
    {
        /// <summary>
        /// This cap applies unless a campaign hero gets a cap above 1 from ObjectiveManager.
        /// </summary>
        public int MaxLevel;
        public int AttributePoints;

        [SerializeField] private int _skillPoints;
        [SerializeField] private HeriocType _heroicType;
        [SerializeField] private EffectConfig _levelUpEffectConfig;

        //Attribute Fields
        public Constitution Constitution;
        public Dexterity Dexterity;
        public Attributes.Heroic.Stamina Stamina;
        public Rage Rage;
        public Cunning Cunning;
        public Intelligence Intelligence;

        /// <summary>
        /// Item configs are searched by asset name when saved backpack items are restored.
        /// </summary>
        [SerializeField] private List<ItemConfig> _gameItems;

        /// <summary>
        /// Only attributes whose keys are present here can be changed by ChangeAttribute.
        /// </summary>
        private readonly Dictionary<HeroicAttribute, IHeroicAttribute> _activeAttributes = new Dictionary<HeroicAttribute, IHeroicAttribute>();
        private HeroicFocus _focus;

        public int SkillPoints
        {
            get
            {
                return _skillPoints;
            }
            set
            {
                _skillPoints = value;
            }
        }

        public HeriocType HeroicType
        {
            get
            {
                return _heroicType;
            }
        }

        //check each skills modified value is not 0
        //if there is then the skill can be used. So give back modified value of each skill. The one that != 0 can be retured back.
        public HeroicFocus Focus
        {
            // Later checks win, so Cunning beats Intelligence, which beats Rage. If none is
            // positive, the last computed focus, or the enum default, is returned.
            get
            {
                if (Rage.GetModifiedValue() > 0)
                {
                    _focus = HeroicFocus.Rage;
                }
                if (Intelligence.GetModifiedValue() > 0)
                {
                    _focus = HeroicFocus.Intelligence;
                }
                if (Cunning.GetModifiedValue() > 0)
                {
                    _focus = HeroicFocus.Cunning;
                }

                return _focus;
            }
        }

        /// <summary>
        /// When the GameObject is active, Unity runs Awake inside AddComponent, so the fields set
        /// here are only assigned after Awake; Awake does not read them.
        /// </summary>
        public static Heroic AddTo(GameObject gameObject, HeriocType heriocType, Sprite selectSprite, EffectConfig levelUpEffectConfig, List<ItemConfig> gameItems)
        {
            Heroic heroic = gameObject.AddComponent<Heroic>();

            heroic._gameItems = gameItems;
            heroic._heroicType = heriocType;
            heroic._levelUpEffectConfig = levelUpEffectConfig;

            return heroic;
        }

        public void Awake()
        {
            _activeAttributes.Add(HeroicAttribute.Constitution, Constitution);
            _activeAttributes.Add(HeroicAttribute.Stamina, Stamina);
            _activeAttributes.Add(HeroicAttribute.Dexterity, Dexterity);

            // A focus attribute joins only if its value is positive at Awake. One at zero stays
            // inactive for both events and spending.
            if (Rage.GetModifiedValue() > 0)
            {
                _activeAttributes.Add(HeroicAttribute.Rage, Rage);
            }
            if (Intelligence.GetModifiedValue() > 0)
            {
                _activeAttributes.Add(HeroicAttribute.Intelligence, Intelligence);
            }
            if (Cunning.GetModifiedValue() > 0)
            {
                _activeAttributes.Add(HeroicAttribute.Cunning, Cunning);
            }

            foreach (IHeroicAttribute heroicAttribute in _activeAttributes.Values)
            {
                heroicAttribute.Initialize(this);
            }
        }

        /// <summary>
        /// The cap is set before ForceLevelUp so the forced level respects it. Forcing level 1 is
        /// silent but still sends LevelUp in play mode, which grants the first points. XpValue is
        /// 300 per level, so a level 3 hero is worth 900.
        /// </summary>
        public void Start()
        {
            Experienced experienced = GetComponent<Experienced>();

            if (experienced != null)
            {
                SetMaxLevel(experienced);

                if (experienced.CurrentLevel < 1)
                    experienced.ForceLevelUp(1);

                GetEntity().XpValue = 300 * experienced.CurrentLevel;
            }
        }

        private void Update()
        {
            foreach (IHeroicAttribute heroicAttribute in _activeAttributes.Values)
            {
                heroicAttribute.OnUpdate(this);
            }
        }

        [UsedImplicitly]
        public void Died()
        {
            Player player = PlayerManager.Default.GetActive();

            // The death sound plays only for heroes owned by the active player.
            if (player != null && player == GetComponent<Loyal>().Player)
                GlobalAudio.Default.PlayGlobalAudioClip(GlobalAudioSfxId.HeroDied, player.Race);
        }

        [UsedImplicitly]
        public void LevelUp(LevelUpParameters parameters)
        {
            // Points are granted before the silent check, so every level crossed pays 1 skill
            // point and 5 attribute points; gaining two levels at once gives 2 and 10.
            _skillPoints += 1;
            AttributePoints += 5;

            if (parameters.Silently)
                return;

            // The feedback below is only for the loud level, which is the final level of a jump.
            if (_levelUpEffectConfig != null)
                EffectPool.Default.GetEffect(_levelUpEffectConfig, gameObject).Play();
 
            UIOverlay.Default.FlashWorldText("Level Up", transform.position + Vector3.up, new Color(1f, 1f, 0f));

            if(GetComponent<Experienced>() != null)
                GetEntity().XpValue = 300 * GetComponent<Experienced>().CurrentLevel;

            NotificationCenter.Default.PostNotification("HeroManager.HeroListChangedNotification");
        }

        /// <summary>
        /// Kill, attack and defense messages are each forwarded to every active attribute.
        /// </summary>
        [UsedImplicitly]
        public void EntityKilled(Entity entity)
        {
            foreach (IHeroicAttribute heroicAttribute in _activeAttributes.Values)
            {
                heroicAttribute.OnKillingTarget();
            }
        }
        [UsedImplicitly]
        public void ModifyAttack(Components.Attack.AttackData attackData)
        {
            foreach (IHeroicAttribute heroicAttribute in _activeAttributes.Values)
            {
                heroicAttribute.OnHitTarget();
            }
        }
        [UsedImplicitly]
        public void ModifyDefense(Components.Attack.AttackData attackData)
        {
            foreach (IHeroicAttribute heroicAttribute in _activeAttributes.Values)
            {
                heroicAttribute.OnBeignHit();
            }
        }

        /// <summary>
        /// Clears modifiers on all six attributes, including inactive ones. State is then restored
        /// by direct assignment rather than through AddExperiencePoints, so no level-up events fire
        /// and no points are granted.
        /// </summary>
        public void SetSavedEntity(LevelEntitySave savedEntity)
        {
            //Clear Modifiers
            Constitution.RemoveModifiers();
            Intelligence.RemoveModifiers();
            Dexterity.RemoveModifiers();
            Cunning.RemoveModifiers();
            Rage.RemoveModifiers();
            Stamina.RemoveModifiers();

            // Set XP
            Experienced experienced = GetComponent<Experienced>();

            if (experienced != null)
            {
                // The total is assigned directly, so CurrentLevel simply follows from the stored
                // value.
                experienced.ExperiencePoints = savedEntity.ExperiencePoints;
            }

            // Set Backpack Items
            Backpacker backpacker = GetComponent<Backpacker>();

            if (backpacker != null)
            {
                // Existing abilities and starting items are cleared first so that the save alone
                // defines the backpack.
                backpacker.RemoveAllAbilities();
                backpacker.SetStartingItems(null);

                for (int i = 0; i < savedEntity.BackpackItems.Count; i++)
                {
                    string backpackItem = savedEntity.BackpackItems[i];
                    // Names with no matching config are skipped. Positions are looked up by the
                    // saved index i, so a skipped item does not shift later ones.
                    ItemConfig itemConfig = _gameItems.FirstOrDefault(x => x.name == backpackItem);

                    if (itemConfig == null)
                        continue;

                    Item item = itemConfig.CreateItem();

                    backpacker.Add(item, savedEntity.GetBackpackItemPosition(i));
                }
            }

            SkillPoints = savedEntity.SkillPoints;

            // Set abilities
            List<string> savedSpells = savedEntity.LevelableSpells;

            foreach (AbilityMeta abilityMeta in AbilityMeta)
            {
                // Only levelable abilities named in the save are reset, and each is attached only
                // after its level is set.
                if ((abilityMeta.GetAbility() is ILevelableAbility) && savedSpells.Contains(abilityMeta.GetAbility().Identifier))
                {
                    abilityMeta.ResetLevel(savedEntity.GetSpellLevel(abilityMeta.GetAbility().Identifier));

                    // Attach ability after level is set
                    abilityMeta.Attach(GetComponent<AbilityCollector>());
                }
            }

            // Set attributes
            foreach (string attributeName in savedEntity.Attributes)
            {
                // Saved values are absolute, so the difference from the unmodified value is
                // applied: a saved 14 against a current 10 adds 4. Inactive attributes are ignored
                // because ChangeAttribute returns false for them.
                switch (attributeName)
                {
                    case "Constitution":
                        ChangeAttribute(HeroicAttribute.Constitution, savedEntity.GetAttributeValue(attributeName) - (int) Constitution.GetUnmodifiedValue());
                        break;

                    case "Dexterity":
                        ChangeAttribute(HeroicAttribute.Dexterity, savedEntity.GetAttributeValue(attributeName) - (int) Dexterity.GetUnmodifiedValue());
                        break;

                    case "Stamina":
                        ChangeAttribute(HeroicAttribute.Stamina, savedEntity.GetAttributeValue(attributeName) - (int) Stamina.GetUnmodifiedValue());
                        break;

                    case "Rage":
                        ChangeAttribute(HeroicAttribute.Rage, savedEntity.GetAttributeValue(attributeName) - (int) Rage.GetUnmodifiedValue());
                        break;

                    case "Cunning":
                        ChangeAttribute(HeroicAttribute.Cunning, savedEntity.GetAttributeValue(attributeName) - (int) Cunning.GetUnmodifiedValue());
                        break;

                    case "Intelligence":
                        ChangeAttribute(HeroicAttribute.Intelligence, savedEntity.GetAttributeValue(attributeName) - (int) Intelligence.GetUnmodifiedValue());
                        break;

                    case "AttributePoints":
                        AttributePoints = savedEntity.GetAttributeValue(attributeName);
                        break;

                    // Unknown names are logged and skipped, and the rest of the list still loads.
                    default:
                        Debug.LogErrorFormat("Heroic: Unknown attribute saved in entity save: {0}", attributeName);
                        break;
                }
            }
        }

        private void SetMaxLevel(Experienced experienced)
        {
            // A cap of 1 or less from the objectives counts as no cap, and the hero's own MaxLevel
            // applies instead.
            if (HeroicType == HeriocType.Campaign && ObjectiveManager.Default.HeroLevelCap > 1)
            {
                experienced.MaxLevel = ObjectiveManager.Default.HeroLevelCap;
            }
            else
            {
                experienced.MaxLevel = MaxLevel;
            }
        }

        private bool ChangeAttribute(HeroicAttribute attribute, int change)
        {
            if( !_activeAttributes.ContainsKey(attribute))
                return false;

            _activeAttributes[attribute].AddAttributeValue(change, this);

            return true;
        }

        /// <summary>
        /// Returns false without spending when no skill point is left.
        /// </summary>
        public bool SpendSkillPoint()
        {
            if (SkillPoints <= 0)
                return false;

            _skillPoints--;

            NotificationCenter.Default.PostNotification("HeroManager.HeroListChangedNotification");

            return true;
        }

        public void SpendPoint(HeroicAttribute attribute)
        {
            // A point is spent only if the attribute is active; otherwise AttributePoints is
            // unchanged.
            if(AttributePoints == 0)
                return;

            if (ChangeAttribute(attribute, 1))
            {
                AttributePoints--;
                NotificationCenter.Default.PostNotification("HeroManager.HeroListChangedNotification");
            }
        }

        /// <summary>
        /// Each levelable ability also gets a LevelUpAbility that wraps it, shown in the Skill
        /// group eight positions before the ability.
        /// </summary>
        public override void AddAbilityMeta(AbilityMeta meta)
        {
            base.AddAbilityMeta(meta);

            // Automatically adds levelUp command to skill
            if (meta.GetAbility() is ILevelableAbility)
            {
                SerializableAbility serializable = SerializableAbility.Create<LevelUpAbility>((Object)meta.GetAbility());

                AddAbilityMeta(new AbilityMeta(serializable)
                {
                    Position = meta.Position - 8,
                    Display = DisplayGroup.Skill
                });
            }
        }
    }
}
