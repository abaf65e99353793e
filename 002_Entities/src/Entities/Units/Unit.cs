/*
 * Base for units. When a unit dies, OnDie builds a corpse if the unit is animated, plays
 * DieEffect, sends a Died message and returns the unit to the entity pool. Subclasses can override
 * the corpse and effect steps. Equality compares hash codes, which mix the base hash with Uid.
 */
using Effects;
using JetBrains.Annotations;
using Services;
using Entities.Components;
using UnityEngine;

namespace Entities.Units
{
	public class Unit : Entity
	{
		private Effect _modifierEffect;
		[SerializeField]
		public EffectConfig CorpseEffect;

		[SerializeField]
		public EffectConfig DieEffect;

		[SerializeField]
		private bool _leaveCorpse = true;

		[SerializeField]
		public int Upkeep;

		public bool LeaveCorpse
		{
			get { return _leaveCorpse; }
		}

		protected override void OnDie()
		{
			CreateCorpse();
			OnCorpse();

			// DontRequireReceiver lets the message go out even when no component on the object
			// handles Died.
			gameObject.SendMessage("Died", SendMessageOptions.DontRequireReceiver);

			// The pool return comes last, so the corpse and effect are created while the unit
			// still has its position.
			EntityPool.Default.Return(this);
		}

		protected void OnDestroy()
		{
			if (_modifierEffect != null)
			{
				EffectPool.Default.ReturnEffect(_modifierEffect);
				_modifierEffect = null;
			}
		}

		protected virtual void OnCorpse()
		{
			if (DieEffect != null)
				EffectPool.Default.GetEffect(DieEffect, transform.position).Play();
		}

		protected virtual void CreateCorpse()
		{
			if (GetComponent<Animated>() != null)
			{
				// _leaveCorpse goes to the corpse pool, so calling NoCorpse before death changes
				// what the pool is asked for.
				var corpse = CorpsePool.Default.GetCorpse(this, _leaveCorpse);
				corpse.PlayAnimation();
			}
		}

		public override bool Equals(object other)
		{
			var o = Equals(other as Unit);
			return o;
		}

		protected bool Equals(Unit other)
		{
			if (other == null)
				return false;

			// Two units are equal only when their combined hash of base hash and Uid matches.
			return other.GetHashCode() == GetHashCode();
		}

		public override int GetHashCode()
		{
			var hashCode = base.GetHashCode();
			hashCode = (hashCode * 397) ^ Uid.GetHashCode();
			return hashCode;
		}

		public void NoCorpse()
		{
			_leaveCorpse = false;
		}
	}
}
