/*
 * Grants the configured Player permission to use a hero product, then ends at once. If either
 * reference is missing, the grant is skipped but the unit still completes.
 */
using Configuration.Product;
using UnityEngine.Serialization;
using Entities.Components;
using EventManagement.Data;
using UnityEngine;

namespace EventManagement.Flows.Management
{
	public class AddAllowedHeroFlowUnit : FlowUnit
	{
		public HeroProduct AllowedHero;

		public Player Player;

		protected override void OnExecute()
		{
			if (Player != null && AllowedHero != null)
			{
				Player.AddAllowedHero(AllowedHero);
			}

			Started();
			Ended();
		}

		public override void Cleanup()
		{
		}

		public override bool IsDone()
		{
			return State == FlowUnitState.Done;
		}

		public override bool IsValid()
		{
			return Player != null && AllowedHero != null;
		}
	}
}
