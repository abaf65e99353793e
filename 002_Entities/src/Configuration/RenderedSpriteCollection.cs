/*
 * Defines sprite configuration assets. A collection picks one RenderedConfig, either by the
 * current map environment or by name. Each RenderedConfig stores sprites keyed by group, state and
 * direction and answers queries over them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Animations;
using Assemblies.Common.Enums;
using JetBrains.Annotations;
using Maps;
using UnityEngine;

namespace Configuration {

	[CreateAssetMenu(menuName = "Rendered/CollectionConfig")]
	public class RenderedCollectionConfig : ScriptableObject {
		public RenderedConfig DefaultConfig;
		public RenderDependant DependsOn = RenderDependant.Independent;
		public List<RenderedDefinition> Definitions = new List<RenderedDefinition>();

		/// <summary>
		/// Throws if no default is set. Independent and Aspect both return the default. Otherwise
		/// the first definition matching the current map's environment is returned, with the
		/// default as fallback.
		/// </summary>
		public RenderedConfig GetConfig() {
			if (DefaultConfig == null) {
				throw new Exception("RenderedCollectionConfig always needs to have default config set!");
			}
			if (DependsOn == RenderDependant.Independent) {
				return DefaultConfig;
			}
			if (DependsOn == RenderDependant.Aspect) {
				return DefaultConfig;
			}
			// Only reached for dependencies other than Independent and Aspect; the environment is
			// read from Map.Default.
			var environment = Map.Default.GroundMutableMap.EnvironmentConfig.Environment;
			foreach (var definition in Definitions) {
				if (DependsOn == RenderDependant.Environment && definition.Environment == environment) {
					return definition.Config;
				}
			}
			return DefaultConfig;
		}

		/// <summary>
		/// Returns the config of the first definition with an equal name, or DefaultConfig when no
		/// name matches.
		/// </summary>
		public RenderedConfig GetConfigByName(string name) {
			foreach (var definition in Definitions) {
				if (definition.Name == name) {
					return definition.Config;
				}
			}
			return DefaultConfig;
		}
	}

	[Serializable]
	public class RenderedDefinition {
		[UsedImplicitly] [SerializeField] public Assemblies.Common.Enums.Environment Environment;
		[UsedImplicitly]
		[SerializeField] public RenderedConfig Config;
		[UsedImplicitly]
		[SerializeField] public string Name;
	}

	[Serializable]
	public class StateSprite {
		public string Group;
		public string State;
		public Direction Direction;
		public Sprite Sprite;
	}

	public class RenderedConfig : ScriptableObject
	{

		public Texture2D AlphaTexture;

		/// <summary>
		/// Every query scans this flat list, and AddSprite appends without checking for duplicates,
		/// so GetDirectionSprite returns the first match.
		/// </summary>
		public List<StateSprite> StateSprites = new List<StateSprite>();

		public AnimationCollection AnimationCollection;

		public IEnumerable<Direction> SupportedDirections
		{
			get {
				// A direction counts as supported only if it has an Idle sprite.
				return StateSprites.Where(x => x.State == "Idle").Select(x => x.Direction).Distinct();
			}
		}

		public IEnumerable<string> SupportedStates {
			get {
				// Yields the distinct non-null Group values.
				return StateSprites.Where(x => x.Group != null).Select(x => x.Group).Distinct();
			}
		}

		public bool SupportsFlipping;

		public AnimationCollection GetAnimationsCollection()
		{
			return AnimationCollection;
		}

		public void AddSprite(string groupName, Direction direction, string state, Sprite sprite) {
			StateSprites.Add(new StateSprite {
				Group = groupName,
				Direction = direction,
				State = state,
				Sprite = sprite
			});
		}

		public List<string> GetSupportedGroups(string state)
		{
			// Keeps sprites whose Group equals the argument and returns the distinct State names
			// within that group.
			return StateSprites.Where(x => x.Group == state).Select(x => x.State).Distinct().ToList();
		}

		public List<Sprite> GetDirectionSprites(string groupName, Direction direction)
		{
			return StateSprites.Where(stateSprite => stateSprite.Direction == direction && stateSprite.Group == groupName).Select(stateSprite => stateSprite.Sprite).ToList();
		}

		public Sprite GetDirectionSprite(string groupName, Direction direction, string state = "Idle")
		{
			// A null group falls back to Default. The method returns null when no sprite matches
			// the direction, group and state.
			if (groupName == null) groupName = "Default";
			return StateSprites.Where(stateSprite => stateSprite.Direction == direction && stateSprite.Group == groupName && stateSprite.State == state).Select(stateSprite => stateSprite.Sprite).FirstOrDefault();
		}

	}
}
