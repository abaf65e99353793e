/*
 * Serializable skirmish AI settings. Each race lists a main building, a worker, allowed heroes, a
 * tech tree and agent configs, and each agent weights units, heroes and buildings by Preference.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assemblies.Common.Enums;
using Configuration.Entities;
using Configuration.Product;
using Dependencies;
using JetBrains.Annotations;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Configuration {
	[Serializable]
	public class SkirmishPreference {
		public int Preference;
	}

	[Serializable]
	public class UnitPreference : SkirmishPreference {
		public UnitProduct Product;
	}

	[Serializable]
	public class HeroPreference : SkirmishPreference
	{
		public HeroProduct Product;
	}

	[Serializable]
	public class BuildingPreference : SkirmishPreference {
		public BuildingProduct Product;
		/// <summary>
		/// Building preferences carry a Priority alongside the inherited Preference weight.
		/// </summary>
		public int Priority;
	}

	[CreateAssetMenu(menuName = "AI/Skirmish/Agent")]
	public class SkirmishAgentConfig : ScriptableObject {
		public Race Race;
		public List<UnitPreference> UnitPreferences;
		public List<HeroPreference> HeroPreferences;
		public List<BuildingPreference> BuildingPreferences;
	}

	[Serializable]
	public class SkirmishRaceConfig {
		public Race Race;
		public BuildingProduct MainBuildingProduct;
		public UnitProduct WorkerProduct;
		public List<HeroProduct> AllowedHeroes = new List<HeroProduct>();
		public TechTreeConfig TechTreeConfig;

		public List<SkirmishAgentConfig> AgentConfigs;

		public SkirmishAgentConfig GetRandomAgentConfig() {
			if (AgentConfigs.Count > 0) {
				// Random.Range with int bounds excludes the upper bound, so each of the Count
				// configs is equally likely. An empty list yields null.
				return AgentConfigs[Random.Range(0, AgentConfigs.Count)];
			}
			return null;
		}

		public SkirmishAgentConfig GetAgentConfigNamed(string agentConfigName) {
			// Matches on the asset name and returns null when no config matches.
			return AgentConfigs.FirstOrDefault(c => c.name == agentConfigName);
		}
	}

}
