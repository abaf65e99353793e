using System.Collections.Generic;
using System.Linq;
using Abilities;
using AI.Behaviors.Configs;
using Entities.Components;
using UnityEngine;

namespace AI.Behaviors.Spells
{
    /// <summary>
    /// Behaviour config of a spell that heroes learn and raise level by level. Each level's
    /// attributes are written onto the owner's behaviours when the level changes; a config without
    /// levels keeps the values its SetupBehavior gives.
    /// </summary>
    public abstract class LevelableBehaviorConfig : LabeledBehaviorConfig, ILevelableAbility
    {
        [SerializeField] private bool _ultimate;

        public abstract List<ILevelableAttributes> GetLevels();

        public bool IsUltimate()
        {
            return _ultimate;
        }

        /// <summary>
        /// The level is raised first so that ApplyLevel reads the new one; a hero pays a skill
        /// point for it.
        /// </summary>
        public void Upgrade(AbilityMeta meta)
        {
            meta.IncreaseLevel();
            ApplyLevel(meta);
            Heroic heroic = meta.Owner.GetComponent<Heroic>();
            if (heroic != null)
            {
                heroic.SpendSkillPoint();
            }
        }

        /// <summary>
        /// Levels are 1-based; level 0 or a level with no configured attributes changes nothing.
        /// </summary>
        public void ApplyLevel(AbilityMeta meta)
        {
            if (meta.Level < 1)
                return;

            ILevelableAttributes attributes = GetLevels().ElementAtOrDefault(meta.Level - 1);
            if (attributes != null)
            {
                attributes.Apply(meta);
            }
        }

        /// <summary>
        /// The behaviours are made as for any behaviour config, then the current level is applied
        /// to them.
        /// </summary>
        public override void OnAttached(AbilityCollector owner, AbilityMeta meta)
        {
            base.OnAttached(owner, meta);
            ApplyLevel(meta);
        }

        /// <summary>
        /// A spell is usable only once learned (level 1 or more) and while its meta is enabled.
        /// </summary>
        public override bool CanUse(AbilityMeta meta)
        {
            return meta.Level > 0 && base.CanUse(meta);
        }
    }
}
