/*
 * Asset that creates a fresh effector GameObject named after the asset, with its settings copied
 * in; the owning player and position come later from Effector.Place.
 */
using Effects;
using Entities.Components.Attack;
using Modifiers;
using UnityEngine;

namespace Effectors
{
	[CreateAssetMenu(menuName = "Effectors/Effector")]
	public class EffectorConfig : ScriptableObject
	{
		public TargetValidator TargetValidator;
		public float HpPerSecond;
		public float Radius;
		public float Expiration;
		public float DelayedStart = 0;
		public ModifierConfig ModifierConfig;
		public EffectConfig EffectConfig;

		public virtual Effector CreateEffector()
		{
			// Each call creates a new object; nothing is pooled here.
			var obj = new GameObject(name);
			var effector = obj.AddComponent<Effector>();
			effector.EffectorConfigName = name;
			effector.Radius = Radius;
			effector.TargetValidator = TargetValidator;
			effector.Expiration = Expiration;
			effector.DelayedStart = DelayedStart;
			effector.HpPerSecond = HpPerSecond;
			effector.ModifierConfig = ModifierConfig;
			effector.EffectConfig = EffectConfig;
			return effector;
		}
	}
}
