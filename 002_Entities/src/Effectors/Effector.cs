/*
 * Applies an area effect around a position or a parent object, changing health per second and/or
 * adding a modifier to valid entities within Radius, optionally with a visual. Place starts the
 * StartAffecting coroutine, which waits out DelayedStart and spawns the visual. It then ticks
 * damage and modifiers each fixed step until Expiration, or applies them once when there is no
 * expiration, and finally hands the effector back to the pool. Deactivate releases the visual and
 * fires the one-shot deactivation callbacks.
 */
using System.Collections;
using Effects;
using Entities;
using Entities.Components.Attack;
using Modifiers;
using Services;
using UnityEngine;

namespace Effectors
{
	public class Effector : MonoBehaviour
	{
		public delegate void Deactivated();
		public Deactivated DeactivatedDelegates;

		public string EffectorConfigName;
		public Collider2D[] Collisions = new Collider2D[50];
		public ModifierConfig ModifierConfig;
		public float Radius;
		public float DelayedStart = 0;
		public TargetValidator TargetValidator;
		public float HpPerSecond;
		public Player Player;
		public float Expiration;
		public EffectConfig EffectConfig;
		public Effect Effect;

		private float _elapsedTime;
		private float _currentAffectTime;
		private float _currentDmgReminder;

		public void Place(Player player, Vector2 position)
		{
			transform.position = position;
			Player = player;
			// Restarting cancels any run still in progress from a previous placement.
			StopAllCoroutines();
			StartCoroutine(StartAffecting());
		}

		public void Place(Player player, GameObject gameObject)
		{
			transform.SetParent(gameObject.transform, false);
			Player = player;
			StopAllCoroutines();
			StartCoroutine(StartAffecting());
		}

		public void Return()
		{
			EffectorPool.Default.ReturnEffector(this);
		}

		public void Deactivate()
		{
			StopAllCoroutines();
			gameObject.SetActive(false);
			if (Effect != null)
			{
				EffectPool.Default.ReturnEffect(Effect);
				Effect = null;
			}

			if (DeactivatedDelegates != null)
			{
				DeactivatedDelegates();
			}

			// Subscribers are cleared after firing, so each must register again for the next use.
			DeactivatedDelegates = null;
		}

		public void Activate()
		{
			_elapsedTime = 0;
			gameObject.SetActive(transform);
		}

		private IEnumerator StartAffecting()
		{
			if (DelayedStart > 0)
			{
				yield return new WaitForSeconds(DelayedStart);
			}


			if (EffectConfig != null)
			{
				Effect = EffectPool.Default.GetEffect(EffectConfig, transform.position);
				Effect.Play();
				Effect.Scale(new Vector2(Radius, Radius));
			}

			if (Expiration > 0)
			{
				while (_elapsedTime < Expiration)
				{
					if (Mathf.Abs(HpPerSecond) > 0)
					{
						_currentAffectTime += Time.deltaTime;
					}
					var hpRestore = _currentAffectTime * HpPerSecond;

					// Fractional health builds up across steps and only whole points are applied,
					// with the leftover carried forward. At 3 HP per second, 0.34 s gives 1.02, so
					// 1 is applied and 0.02 carried.
					if (Mathf.Abs(hpRestore + _currentDmgReminder) >= 1)
					{
						var hpValue = Mathf.FloorToInt(hpRestore + _currentDmgReminder);
						_currentDmgReminder = (hpRestore + _currentDmgReminder) - hpValue;
						DoDamage(hpValue);
						_currentAffectTime = 0;
					}

					// The modifier is applied each time elapsed time crosses a whole second, for
					// example from 0.99 to 1.01.
					if (ModifierConfig != null && (int) _elapsedTime != (int) (_elapsedTime + Time.deltaTime))
					{
						DoModifier(ModifierConfig);
					}

					_elapsedTime += Time.deltaTime;
					yield return new WaitForFixedUpdate();
				}
			}
			else
			{
				// Without an expiration, the per-second value is applied once as a rounded amount.
				DoDamage(Mathf.RoundToInt(HpPerSecond));
				if (ModifierConfig != null)
				{
					DoModifier(ModifierConfig);
				}
			}

			EffectorPool.Default.ReturnEffector(this);
		}

		private void DoDamage(int hpChange)
		{
			// Only the first 50 overlapping colliders fit the buffer; DoModifier uses the same
			// target filters.
			var numColliders = Physics2D.OverlapCircleNonAlloc(transform.position, Radius, Collisions);
			for (var index = 0; index < numColliders; index++)
			{
				var hit = GetHitSelectableEntity(Collisions[index]);
				if (hit == null)
				{
					continue;
				}

				if (TargetValidator != null && !TargetValidator.ValidateTarget(Player, hit, AttackType.Magic))
				{
					continue;
				}

				if (ModifierConfig != null && !ModifierConfig.ValidateTarget(Player, hit))
				{
					continue;
				}

				hit.ChangeHp(hpChange);
			}
		}

		private void DoModifier(ModifierConfig modifierConfig)
		{
			var numColliders = Physics2D.OverlapCircleNonAlloc(transform.position, Radius, Collisions);
			for (var index = 0; index < numColliders; index++)
			{
				var hit = GetHitSelectableEntity(Collisions[index]);
				if (hit == null)
				{
					continue;
				}

				if (TargetValidator != null && !TargetValidator.ValidateTarget(Player, hit, AttackType.Magic))
				{
					continue;
				}

				if (ModifierConfig != null && !ModifierConfig.ValidateTarget(Player, hit))
				{
					continue;
				}

				var modifiable = hit.GetComponent<Entities.Components.Modifiable>();
				if (modifiable != null)
				{
					modifiable.AddModifier(modifierConfig);
				}
			}
		}

		private static Entity GetHitSelectableEntity(Collider2D collider2D)
		{
			if (collider2D == null)
			{
				return null;
			}

			// Only colliders with a Select component map to an entity, through its Selectable.
			var select = collider2D.GetComponent<Entities.Elements.Select>();
			return select != null ? select.Selectable.GetEntity() : null;
		}
	}
}
