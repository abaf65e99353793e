/*
 * Building-specific entity setup. OnCreate finds a Building subclass from the race and the asset
 * name and attaches it to the GameObject. It then runs the base setup and adds optional components
 * (population, production, depository, audio, build barrier, effect object) according to this
 * config's fields. Collapse and fire effects fall back to the default configuration's when unset.
 */
using System.Collections.Generic;
using Effects;
using Entities.Buildings;
using Entities.Buildings.Neutral;
using Entities.Components;
using JetBrains.Annotations;
using Placeables.Components;
using Supplies;
using UnityEngine;
using Utils;

namespace Configuration.Entities
{
	[CreateAssetMenu(menuName = "Building/BuildingConfig")]
	public class BuildingConfig : EntityConfig
	{
		public EffectConfig CollapseConfig;
		public EffectConfig FireConfig;
		public EffectConfig ConstructionEffectConfig;
		public AudioConfig AudioConfig;

		public GameObject BuildingEffect;
		
		public bool IsProduction;
		public bool IsDepository;

		public int Population = 0;
		
		public List<EResourceType> DepositResources = new List<EResourceType>();
		
		public List<string> BuildBarrierBuildings = new List<string>();
		public int BuildBarrierRadius = 8;
		
		protected override LayerMask LayerMask { get { return LayerMaskUtils.BuildingLayer(); } }

		protected override void OnCreate(GameObject go, Configuration defaultConfiguration, AssetData assetData)
		{
			// For an asset named Farm the type is Entities.Buildings.<Race>.Farm. Type.GetType
			// with a name lacking an assembly searches only the calling assembly and mscorlib, so
			// the class must live there.
			var typeName = string.Format("Entities.Buildings.{0}.{1}", Race, name);

			var type = System.Type.GetType(typeName);
			Building building = null;
			if ((type != null) && type.IsSubclassOf(typeof(Building)))
			{
    			building = go.AddComponent(type) as Building;
			}
			
			// Without a matching subclass the method returns before base.OnCreate, so the
			// GameObject gets none of the shared entity setup.
			if (building == null)
			{
				Debug.Log(string.Format("BuildingFactory failed to add an Building component for BuildingConfig named: {0}", name));
				return;
			}

			base.OnCreate(go, defaultConfiguration, assetData);
			
			building.GetComponent<HideAble>().MinFogStrength = 0;
			
			// A Unity object tests true only if it exists, so an unassigned effect takes the
			// default's. The cast is evaluated only then, and throws InvalidCastException if
			// defaultConfiguration is not a BuildingConfig.
			building.CollapseEffect = CollapseConfig ? CollapseConfig : ((BuildingConfig) defaultConfiguration).CollapseConfig;			
			building.FireEffect = FireConfig ? FireConfig : ((BuildingConfig) defaultConfiguration).FireConfig;
			
			if (Population > 0)
			{
				PopulationProvider.AddTo(building).Population = Population;
			}
			
			if (IsProduction)
			{
				Production.AddTo(building);
			}
			
			if (IsDepository)
			{
				var depository = Depository.AddTo(building);
				foreach (var depositResource in DepositResources)
				{
					depository.AddDepositableResource(depositResource);
				}
			}

			if(AudioConfig != null)
			{
				BuildingAudible.AddTo(building, AudioConfig);
			}

			if (BuildBarrierBuildings.Count > 0)
			{
				BuildBarrier.AddTo(building, BuildBarrierRadius, BuildBarrierBuildings);
			}
			
			if (BuildingEffect != null)
			{
				// The clone's name is reset to the prefab's, dropping Unity's "(Clone)" suffix,
				// and it is parented under the building.
				var effectInstance = Instantiate(BuildingEffect);
				effectInstance.name = BuildingEffect.name;
				effectInstance.transform.SetParent(building.transform);
			}
			
			SetupSpecials(building);
		}

		/// <summary>
		/// Gold mines and shops lose any Loyal component; DestroyImmediate removes it at once
		/// rather than at the end of the frame. A gold mine without an Extractive gets one for Gold
		/// with 10000.
		/// </summary>
		private void SetupSpecials(Building building)
		{
			if ((building is GoldMine) || (building is Shop))
			{
				var loyalty = building.GetComponent<Loyal>();
				if (loyalty != null)
				{
					DestroyImmediate(loyalty);
				}
				
				if ((building is GoldMine) && building.GetComponent<Extractive>() == null)
				{
					Extractive.AddTo(building.gameObject, EResourceType.Gold, 10000);
				}
			}
		}
	}
}
