using System.Collections.Generic;
using System.Linq;
using AI;
using AI.Behaviors;
using Configuration;
using JetBrains.Annotations;
using Maps;
using UnityEngine;

namespace Abilities
{
    /// <summary>
    /// One command button: the same ability, at the same position, over every selected owner that
    /// has it. The first meta stands for the group in the UI (icon, label, position, shortcut);
    /// activating and performing go through all the metas.
    /// </summary>
    public class AbilityGroup
    {
        private readonly List<AbilityMeta> _metas = new List<AbilityMeta>();
        private readonly AbilityGroupData _data = new AbilityGroupData();
        private readonly string _id;
        private readonly bool _canUse;

        public AbilityGroup(AbilityMeta meta, string id, bool canUse)
        {
            _id = id;
            _canUse = canUse;
            AddMeta(meta);
        }

        /// <summary>
        /// The group key, as given by AbilityMeta.GetAbilityGroupKey.
        /// </summary>
        public string Id => _id;

        public IAbility Ability => GetMeta().GetAbility();

        /// <summary>
        /// Whether the ability was usable for the first owner when the group was made.
        /// </summary>
        public bool CanUse => _canUse;

        public int Position => GetMeta().Position;

        public AbilitySource Source => GetMeta().Source;

        [CanBeNull]
        public Icon Icon => Ability.GetSprite(GetMeta());

        public AbilityMeta GetMeta()
        {
            return _metas[0];
        }

        public IEnumerable<AbilityMeta> GetMetas()
        {
            return _metas;
        }

        /// <summary>
        /// Adds one more owner and lets the ability collect its behaviours into the shared data.
        /// </summary>
        public void AddMeta(AbilityMeta meta)
        {
            _metas.Add(meta);
            Ability.CollectData(meta, _data);
        }

        public string GetLabel()
        {
            return Ability.GetLabel(GetMeta());
        }

        public string GetDescription()
        {
            return Ability.GetDescription(GetMeta());
        }

        /// <summary>
        /// The highest-priority behaviour collected for the group, or null for abilities that work
        /// without behaviours.
        /// </summary>
        [CanBeNull]
        public ABehavior GetBehaviour()
        {
            return _data.Behaviors.FirstOrDefault();
        }

        public KeyCode GetShortcut()
        {
            return GetMeta().Shortcut;
        }

        public void SetShortcut(KeyCode shortcut)
        {
            foreach (var meta in _metas)
                meta.Shortcut = shortcut;
        }

        public void SetPosition(int position)
        {
            foreach (var meta in _metas)
                meta.Position = position;
        }

        public bool IsDefaultSetup()
        {
            return Ability.Default;
        }

        /// <summary>
        /// Action setups wait for a target on the map and show the action cursor meanwhile.
        /// </summary>
        public bool IsActionSetup()
        {
            return Ability.ActionSetup;
        }

        /// <summary>
        /// Immediate abilities are performed as soon as they are activated; the others wait for a
        /// position.
        /// </summary>
        public bool IsImmediate()
        {
            return !Ability.RequiresInput;
        }

        public bool IsClickable()
        {
            return Ability.IsClickable;
        }

        /// <summary>
        /// Inclusive metas show only in their own display group, exclusive ones in every group but
        /// their own.
        /// </summary>
        public bool ShowForDisplayGroup(DisplayGroup displayGroup)
        {
            var meta = GetMeta();
            if (meta.DisplayStrategy == DisplayStrategy.Exclusive)
                return meta.Display != displayGroup;

            return meta.Display == displayGroup;
        }

        /// <summary>
        /// A button is made only for a non-default ability that some owner shows.
        /// </summary>
        public bool CanGenerateAction()
        {
            return !IsDefaultSetup() && _metas.Any(meta => Ability.CanShow(meta));
        }

        public bool IsCooledDown()
        {
            return _metas.Any(meta => Ability.IsCooledDown(meta));
        }

        /// <summary>
        /// The smallest remaining cooldown among the owners, as a fraction of the full cooldown.
        /// </summary>
        public float GetCooldownPercentage()
        {
            return _metas.Min(meta => Ability.GetCooldownPercentage(meta));
        }

        public bool CanAutoCast()
        {
            var autoCast = Ability as IAutoCastAbility;
            return autoCast != null && _metas.Any(meta => autoCast.HasAutoCast(meta));
        }

        public bool IsAutoCastEnabled()
        {
            var autoCast = Ability as IAutoCastAbility;
            return autoCast != null && _metas.Any(meta => autoCast.HasAutoCast(meta) && autoCast.IsAutoCastEnabled(meta));
        }

        public void EnableAutoCast()
        {
            var autoCast = Ability as IAutoCastAbility;
            if (autoCast == null)
                return;

            foreach (var meta in _metas.Where(meta => autoCast.HasAutoCast(meta)))
                autoCast.EnableAutoCast(meta);
        }

        public void DisableAutoCast()
        {
            var autoCast = Ability as IAutoCastAbility;
            if (autoCast == null)
                return;

            foreach (var meta in _metas.Where(meta => autoCast.HasAutoCast(meta)))
                autoCast.DisableAutoCast(meta);
        }

        /// <summary>
        /// Succeeds as soon as one owner, least busy first, can activate the ability; otherwise
        /// gives the last failure.
        /// </summary>
        public AbilityValidation Activate()
        {
            AbilityValidation last = null;
            foreach (var meta in GetMetasByWeight())
            {
                var validation = Ability.Activate(meta);
                if (validation == null)
                    continue;

                if (validation)
                    return validation;

                last = validation;
            }

            return last ?? new AbilityValidation { Ability = Ability, Owner = GetMeta().Owner, Error = Assemblies.Common.Enums.Error.InvalidTarget };
        }

        /// <summary>
        /// Performs without a target, least busy owner first.
        /// </summary>
        public AbilityValidation Perform()
        {
            return PerformOnMetas(meta => Ability.Perform(meta));
        }

        /// <summary>
        /// Performs at a position with the hits found there (only the first hitCount are valid).
        /// The node under the position is not needed by the abilities, which find their target in
        /// the hits. The first success plays its visual response once for the whole group.
        /// </summary>
        public AbilityValidation Perform(Vector2 position, [CanBeNull] Node node, RaycastHit2D[] hits, int hitCount)
        {
            var validation = PerformOnMetas(meta => Ability.Perform(meta, position, hits, hitCount));
            if (validation && validation.Ability != null)
                validation.VisualResponse();

            return validation;
        }

        public void UpdateCursor(CursorControl cursorControl, Vector2 position, RaycastHit2D[] hits, int hitCount)
        {
            Ability.UpdateCursor(GetMeta(), _data, cursorControl, position, hits, hitCount);
        }

        public void Interrupted()
        {
            Ability.Interrupted();
        }

        public void Failed()
        {
            Ability.Failed();
        }

        public void Finished()
        {
            Ability.Finished();
        }

        /// <summary>
        /// Runs the action for every owner, but stops after the first success whose perform mode is
        /// Single (one worker builds, one building trains). Gives the first success, else the last
        /// failure that names an ability, else an empty validation (no behaviour took part).
        /// </summary>
        private AbilityValidation PerformOnMetas(System.Func<AbilityMeta, AbilityValidation> perform)
        {
            AbilityValidation success = null;
            AbilityValidation failure = null;
            foreach (var meta in GetMetasByWeight())
            {
                var validation = perform(meta);
                if (validation == null)
                    continue;

                if (validation)
                {
                    if (success == null)
                        success = validation;

                    if (validation.Perform == AbilityPerform.Single)
                        break;
                }
                else if (failure == null || validation.Ability != null)
                {
                    failure = validation;
                }
            }

            return success ?? failure ?? new AbilityValidation();
        }

        /// <summary>
        /// Least busy owner first; owners of equal weight keep their selection order.
        /// </summary>
        private List<AbilityMeta> GetMetasByWeight()
        {
            if (_metas.Count < 2)
                return _metas;

            return _metas.OrderBy(meta => Ability.GetWeight(meta)).ToList();
        }
    }
}
