/*
 * Runs a channelled orb spell. After the cast, a coroutine drains the caster's mana on each
 * physics step at roughly ManaCost per second and turns every whole point spent into stored
 * damage. It also grows the target effect as that damage rises. The channel ends once the stored
 * damage passes four times Damage or the caster has less than one mana, and the orb then explodes
 * over Radius, with damage falling off with distance. The config asset passes the particle
 * attractor setup to the behavior, and each level's attributes set its Radius and Damage.
 */
using AI.Behaviors.Spells.Micro;
using AI.Control;
using Entities;
using Entities.Components;
using Entities.Components.Attack;
using Entities.Components.Bars;
using Entities.Components.Control;
using JetBrains.Annotations;
using Pathfinding;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Abilities;
using Abilities.Spells;
using Effects;
using UnityEngine;
using Utils;

namespace AI.Behaviors.Spells {
	public class EnergyOrbBehavior : ACastBehavior {

		/// <summary>
		/// Cap on channelled damage as a multiple of Damage. It also sets the damage at which the
		/// orb effect reaches full size, and at 80% of it the attractor effect is dropped.
		/// </summary>
		private const float MaxDamageMultiplayer = 4f;

		public EffectSetup ParticleAttractor;
		public Effect AttractorEffect;

		private float _currentManaTime;

		/// <summary>
		/// Fractional mana not yet taken. It is carried between steps so that partial points add
		/// up.
		/// </summary>
		private float _manaDepleteReminder;
		private float _finalDamage;

		public EnergyOrbBehavior ( Commanded commanded ) : base ( commanded ) {
			CooldownTime = 10;
			SetMicroTrigger ( new EnergyOrbTrigger ( commanded, this ) );
		}

		public override bool HasRequisites () {
			return GetComponent<Magical> ().HasEnough ( ManaCost );
		}

		/// <summary>
		/// Left empty so that no mana is taken up front; Channel spends it gradually instead.
		/// HasRequisites still demands the full ManaCost before casting.
		/// </summary>
		protected override void UseMana () { }

		protected override void OnStartCasting () {
			OnDoCastSpellEffect ();
		}

		protected override void OnDoSpell () {
			if ( AoeIndicator != null ) {
				AoeIndicator.Deactivate ();
				AoeIndicator = null;
			}

			_finalDamage = 0;
			_currentManaTime = 0;

			Commanded.StartCoroutine ( Channel () );
		}

		private IEnumerator Channel () {
			float effectStartSize = 0.1f;
			float effectGrowSize = 0.35f;
			// Float division, so a Damage below ManaCost still gives a fraction of damage per mana
			// (for example 30 / 40 = 0.75); a ManaCost of zero gives zero damage per mana.
			float damagePerManaSpend = ManaCost != 0 ? ( float ) Damage / ManaCost : 0f;

			OnDoTargetSpellEffect ( Position );

			if ( ParticleAttractor != null && ParticleAttractor.Config != null ) {
				AttractorEffect = GetEffect ( ParticleAttractor, GetEntity ().transform.position );
			}

			if ( AttractorEffect != null ) {
				AttractorEffect.GetComponent<ParticleAttractor> ().TargetPostion = Position;
				AttractorEffect.Play ();
			}

			Channeling = true;

			while ( Channeling ) {
				if ( ManaCost > 0 ) {
					_currentManaTime += Time.fixedDeltaTime;
				}
				// Example with ManaCost 40 and a 0.02 s step: the first step gives 0.8, which is
				// below the threshold. The second gives 1.6, so one mana is taken, 0.6 carries
				// over and the timer resets.
				var manaRestore = _currentManaTime * ManaCost;
				if ( manaRestore + _manaDepleteReminder > 1 ) {
					var manaToReduce = Mathf.FloorToInt ( manaRestore + _manaDepleteReminder );
					_manaDepleteReminder = manaRestore + _manaDepleteReminder - manaToReduce;
					_finalDamage += manaToReduce * damagePerManaSpend;
					GetEntity ().GetComponent<Magical> ().ChangeEnergy ( -manaToReduce );
					_currentManaTime = 0;
				}

				if ( TargetEffect != null ) {
					// Scales the effect from 0.1 toward 0.45 as damage nears the cap. With Damage
					// 30 and 60 stored, the size is 0.1 + 0.35 × 60 / 120 = 0.275.
					var effectSize = effectStartSize + ( effectGrowSize * _finalDamage / ( MaxDamageMultiplayer * Damage ) );
					TargetEffect.Scale ( new Vector3 ( effectSize, effectSize, effectSize ) );
				}

				if ( _finalDamage > MaxDamageMultiplayer * Damage || !GetEntity ().GetComponent<Magical> ().HasEnough ( 1 ) ) {
					Channeling = false;
				}

				if ( _finalDamage > MaxDamageMultiplayer * Damage * 0.8f && AttractorEffect != null ) {
					EffectPool.Default.ReturnEffect ( AttractorEffect );
					AttractorEffect = null;
				}

				yield return new WaitForFixedUpdate ();
			}

			ExplodeOrb ();
			CastDone ();
		}

		private void ExplodeOrb () {

			if ( AttractorEffect != null ) {
				EffectPool.Default.ReturnEffect ( AttractorEffect );
				AttractorEffect = null;
			}

			var animated = GetComponent<Animated> ();
			if ( animated != null ) {
				animated.ResetClip ();
			}
			var e = EffectPool.Default.GetEffect ( EffectSetup.Config, Position );
			e.Scale ( new Vector3 ( Radius * 0.7f, Radius * 0.7f, Radius * 0.7f ) );
			e.Play ();

			// The rounded total is kept in damage because ad.Damage is overwritten for each target
			// below. The same AttackData instance is sent to every hit.
			AttackData ad = CreateAttackData ( Mathf.RoundToInt ( _finalDamage ) );
			int damage = ad.Damage;

			Collider2D[] cols = Physics2D.OverlapCircleAll ( Position, Radius, Mask.Entity.GetMask () );
			foreach ( Collider2D col in cols ) {
				Loyal ent = col.GetComponent<Loyal> ();
				if ( ent == null ) continue;

				var distance = Vector2.Distance ( ent.transform.position, Position );
				// Damage falls from full at the centre to half at the edge. With 100 damage,
				// Radius 4 and distance 2, the multiplier is 0.75, giving 75.
				var damageMulti = 1f - ( distance / Radius) * 0.5f;

				ad.Damage = ( int ) Math.Max ( 0, Math.Round ( damage * damageMulti ) );
				ent.SendMessage ( "Attacked", ad, SendMessageOptions.DontRequireReceiver );
			}
		}

		private AttackData CreateAttackData ( int damage ) {
			return new AttackData {
				AttackType = AttackType.Magic,
				Attacker = GetEntity (),
				Damage = damage
			};
		}

		protected override void OnDeactivated ( DeactivationReason reason ) {
			if ( reason == DeactivationReason.Forced ) {
				ExplodeOrb ();
			}
			base.OnDeactivated ( reason );
		}
	}


	/// <summary>
	/// Asset that supplies the orb's levels and attractor setup. The behavior is registered under
	/// its type's full name.
	/// </summary>
	[CreateAssetMenu ( menuName = "Behaviors/Spell/Energy Orb" )]
	public class EnergyOrbBehaviorConfig : CastAbility {

		[SerializeField ] private List<EnergyOrbBehaviorAttributes> _energyOrbLevels;

		public EffectSetup ParticleAttractor;

		protected override void SetupBehavior ( ABehavior behavior ) {
			base.SetupBehavior ( behavior );

			var energyOrbBehavior = (EnergyOrbBehavior)behavior;

			energyOrbBehavior.ParticleAttractor = ParticleAttractor;
		}

		public override Dictionary<string, Type> GetBehaviorTypes () {
			var behaviors = new Dictionary<string, Type> ();
			behaviors.Add ( typeof ( EnergyOrbBehavior ).ToString (), typeof ( EnergyOrbBehavior ) );

			return behaviors;
		}

		public override List<ILevelableAttributes> GetLevels () {
			return _energyOrbLevels.Cast<ILevelableAttributes> ().ToList ();
		}
	}

	[Serializable]
	public class EnergyOrbBehaviorAttributes : ILevelableAttributes {

		[SerializeField, UsedImplicitly] public float Radius;
		[SerializeField, UsedImplicitly] public int Damage;

		/// <summary>
		/// Writes this level's Radius and Damage onto the first behavior the ability holds for the
		/// owner.
		/// </summary>
		public void Apply ( AbilityMeta meta ) {
			var ability = ( ( LevelableBehaviorConfig ) meta.GetAbility () ).GetBehaviors ( meta.Owner ).First();
			( ( EnergyOrbBehavior ) ability ).Radius = Radius;
			( ( EnergyOrbBehavior ) ability ).Damage = Damage;
		}

		public string GetDescription () {
			// Uses the literal 4, the same factor as MaxDamageMultiplayer, so the two must change
			// together.
			var maxDamage = Damage * 4;
			return string.Format ( "Damage: {0} per second. Max({1})", Damage, maxDamage );
		}
	}
}
