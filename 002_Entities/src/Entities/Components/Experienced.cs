/*
 * Tracks an entity's experience points against a list of per-level thresholds and derives the
 * level, the progress and the band width from that list. AddTo builds the list, either the fixed
 * heroic table or steps scaled by the entity's XpValue, and sets the level cap to its last index.
 * Points grow through AddExperiencePoints or ForceLevelUp. When a threshold is crossed, OnLevelUp
 * posts one LevelUpNotification per level gained, sends a LevelUp message and then asks abilities
 * to refresh.
 */
using System.Collections.Generic;
using System.Linq;
using Abilities;
using Entities;
using Entities.Units;
using Services;
using UI;
using UnityEngine;

namespace Entities.Components
{
    public class Experienced : EntityComponent
    {
        public const string LevelUpNotification = "Experienced.LevelUpNotification";
        [SerializeField] private int _experiencePoints;
        [SerializeField] private List<int> _levelExperience;
        [SerializeField] private int _maxLevel = 10;

        public int ExperiencePoints
        {
            get
            {
                return _experiencePoints;
            }
            set
            {
                _experiencePoints = value;
            }
        }

        public int MaxLevel
        {
            get
            {
                return _maxLevel;
            }
            set
            {
                _maxLevel = value;
            }
        }

        /// <summary>
        /// Takes the last threshold the points reach and returns its index. With the heroic table,
        /// 1500 points match 1300, so the level is 2. If the matched value is not in the list, the
        /// last index is used.
        /// </summary>
        public int CurrentLevel
        {
            get
            {
                int level = _levelExperience.LastOrDefault(x => _experiencePoints >= x);

                level = _levelExperience.IndexOf(level);

                level = level == -1 ? _levelExperience.Count - 1 : level;

                return level;
            }
        }

        /// <summary>
        /// Gives the fraction of the way through the current level: with 1500 points at heroic
        /// level 2, (1500 - 1300) / (2000 - 1300) is about 0.29. Returns 1 once the cap is reached.
        /// </summary>
        public float CurrentLevelProgress
        {
            get
            {
                int level = CurrentLevel;

                if (level >= _maxLevel)
                    return 1f;

                int startPoints = _experiencePoints - _levelExperience[level];
                int divideBy = _levelExperience[Mathf.Min(CurrentLevel + 1, _levelExperience.Count - 1)];

                return (float)startPoints / (divideBy - _levelExperience[level]);
            }
        }

        /// <summary>
        /// Gives the width of the current level's band, not the points still missing: 2000 - 1300 =
        /// 700 at heroic level 2. The index is clamped to the last entry, so the top level yields
        /// 0.
        /// </summary>
        public int NextLevelExperiencePoints
        {
            get
            {
                return _levelExperience[Mathf.Min(CurrentLevel + 1, _levelExperience.Count - 1)] - _levelExperience[CurrentLevel];
            }
        }

        /// <summary>
        /// Non-heroic entities get three levels whose steps grow: with XpValue 50 the thresholds
        /// are 0, 100, 300 and 600. The cap becomes the last index, which is 10 for heroes and 3
        /// otherwise.
        /// </summary>
        public static Experienced AddTo(Entity entity, bool isHeroic)
        {
            Experienced experienced = entity.gameObject.AddComponent<Experienced>();

            experienced._levelExperience = new List<int>
            {
                0
            };

            if (isHeroic)
            {
                experienced._levelExperience = new List<int>
                {
                    0,
                    600,
                    1300,
                    2000,
                    2800,
                    3700,
                    4800,
                    5900,
                    7100,
                    8400,
                    9900
                };
            }
            else
            {
                for (int i = 1; i < 4; ++i)
                {
                    experienced._levelExperience.Add((int) (entity.XpValue * 2f * i + experienced._levelExperience[i - 1]));
                }
            }

            experienced._maxLevel = experienced._levelExperience.Count - 1;

            return experienced;
        }

        /// <summary>
        /// Points set before Start already imply a level. Each of those levels is announced
        /// silently through the notification center only, without the LevelUp message, so message
        /// receivers are not called.
        /// </summary>
        public void Start()
        {
            int startLevel = CurrentLevel;

            if (startLevel <= 0)
                return;

            for (int i = 1; i <= startLevel; ++i)
            {
                NotificationCenter.Default.PostNotification(LevelUpNotification, this, new LevelUpParameters(this, i, true));
            }

            NotificationCenter.Default.PostNotification("AbilityGroupManager.UpdateAbilitiesNotification", null, new AbilityGroupManager.UpdateAbilitiesParameters(GetEntity()));

        }

        public bool CanGainMoreExperience()
        {
            return CurrentLevel < (_levelExperience.Count - 1);
        }

        /// <summary>
        /// At the cap, the total is pinned to the cap level's threshold and the new points are
        /// dropped. A holder with no entity or a dead entity gains nothing, and fractions are
        /// rounded.
        /// </summary>
        public void AddExperiencePoints(float newPoints, bool promoteSilently = false)
        {
            if (CurrentLevel >= MaxLevel)
            {
                _experiencePoints = _levelExperience[CurrentLevel];
                return;
            }
            
            Entity entity = GetEntity();

            if (entity == null || !entity.IsAlive)
                return;

            int oldLevel = CurrentLevel;

            _experiencePoints += Mathf.RoundToInt(newPoints);

            // Level-up handlers run before the clamp below, so they see the unclamped total.
            if (oldLevel != CurrentLevel)
                OnLevelUp(oldLevel, promoteSilently);

            // For example, with the heroic table and a cap of 5, 3600 + 500 = 4100 reaches level
            // 5, so the total is reset to 3700.
            if (CurrentLevel >= MaxLevel)
            {
                _experiencePoints = _levelExperience[CurrentLevel];
            }
        }

        /// <summary>
        /// Instantly level up to given level.
        /// </summary>
        public void ForceLevelUp(int level)
        {
            // This only ever raises the level: if the points already meet the target threshold,
            // nothing happens. The points go through AddExperiencePoints silently, so the cap and
            // the alive check still apply.
            int targetLevel = Mathf.Clamp(level, 0, _levelExperience.Count - 1);
            int neededPointsToLevelUp = _levelExperience[targetLevel] - _experiencePoints;

            if (neededPointsToLevelUp > 0)
                AddExperiencePoints(neededPointsToLevelUp, true);
        }

        private void OnLevelUp(int oldLevel, bool promoteSilently)
        {
            int curLevel = CurrentLevel;

            // Every level crossed gets its own event, and only the final one is loud unless
            // promoteSilently is set.
            for (int level = oldLevel + 1; level <= curLevel; ++level)
            {
                LevelUpParameters levelUpParameters = new LevelUpParameters(this, level, promoteSilently || level != curLevel);

                NotificationCenter.Default.PostNotification(LevelUpNotification, this, levelUpParameters);

                // SendMessage is skipped outside play mode, so receivers such as Heroic.LevelUp
                // run only in play.
                if (Application.isPlaying)
                    SendMessage("LevelUp", levelUpParameters, SendMessageOptions.DontRequireReceiver);
            }

            NotificationCenter.Default.PostNotification("AbilityGroupManager.UpdateAbilitiesNotification", null, new AbilityGroupManager.UpdateAbilitiesParameters(GetEntity()));
        }
    }
}
