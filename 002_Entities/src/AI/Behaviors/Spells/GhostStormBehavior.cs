/*
 * Fires a stream of missiles while the spell is channelling. Every 0.2 s a pooled missile is
 * placed at a random point up to 10 units from the caster and sent either at the Target or along
 * the caster-to-Position direction. The config asset copies its missile setup into the behavior
 * and registers it under the asset's name.
 */
using AI.Behaviors.Spells.Micro;
using Entities;
using Entities.Components;
using Entities.Components.Control;
using JetBrains.Annotations;
using Missiles;
using Services;
using System;
using System.Collections.Generic;
using Abilities;
using Abilities.Spells;
using UnityEngine;
using Utils;

namespace AI.Behaviors.Spells {
	public class GhostStormBehavior : ACastMissileBehavior {

		private float _time;

		[UsedImplicitly] public GhostStormBehavior ( Commanded commanded ) : base ( commanded ) {
			Perform = AbilityPerform.Single;
		}

		protected override Vector2 SpawnMissileAt () {
			return ( Vector2 ) Commanded.transform.position + UnityEngine.Random.insideUnitCircle * UnityEngine.Random.Range ( 0f, 10f );
		}

		protected override void OnUpdate () {
			base.OnUpdate ();
			if ( Channeling ) {
				_time += Time.deltaTime;
				// The timer is reset to zero rather than reduced, so any time past 0.2 s is
				// dropped.
				if ( _time > 0.2f ) {
					OnDoSpell ();
					_time = 0;
				}
			}
		}

		protected override void OnDoSpell () {
			var velocity = ( ( Vector3 ) Position - Commanded.transform.position ).normalized;

			Missile m = MissilePool.Default.GetMissile ( MissileConfig );
			m.transform.position = SpawnMissileAt ();
			if ( m is PhysicsMissile ) {
				( m as PhysicsMissile ).TargetValidator = TargetValidator;
			}

			// A Target takes precedence. Otherwise the missile aims 18 units from its own spawn
			// point along the caster-to-Position direction, and a Position of Vector2.zero counts
			// as unset.
			if ( Target != null ) {
				m.FireOn ( GetComponent<Loyal> () .Player, Target, AttackType, MissileImpact );
			} else if ( Position != Vector2.zero ) {
				m.FireOn ( GetComponent<Loyal> () .Player, ( Vector2 ) ( m.transform.position + velocity * 18 ), AttackType, MissileImpact );
			}

			OnDoCastSpellEffect ();
		}
	}

	[CreateAssetMenu ( menuName = "Behaviors/Spell/GhostStorm" )]
	public class GhostStormBehaviorConfig : CastMissileAbility {

		public override Dictionary<string, Type> GetBehaviorTypes () {
			var behaviors = new Dictionary<string, Type> ();
			behaviors.Add ( name, typeof ( GhostStormBehavior ) );

			return behaviors;
		}

		protected override void SetupBehavior ( ABehavior behavior ) {
			base.SetupBehavior ( behavior );

			var missileBehavior = ( ACastMissileBehavior ) behavior;

			missileBehavior.MissileConfig = _missileConfig;
		}
	}
}
