/*
 * Unity asset holding per-race skirmish settings; GetByRace returns the first entry whose Race
 * matches and throws through First when none does.
 */
using System.Collections.Generic;
using System.Linq;
using Assemblies.Common.Enums;
using UnityEngine;

namespace Configuration
{
    [CreateAssetMenu(menuName = "AI/Skirmish/SkirmishManagerConfig")]
    public class SkirmishManagerConfiguration : ScriptableObject
    {
        public List<SkirmishRaceConfig> SkirmishRaceConfigs;

        public SkirmishRaceConfig GetByRace(Race race)
        {
            return SkirmishRaceConfigs.First(config => config.Race == race);
        }
    }
}
