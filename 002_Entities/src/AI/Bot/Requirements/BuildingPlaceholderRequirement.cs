/*
 * Finds where a building will go. On Block it first reuses a placeholder the base agent already
 * holds for the product and reserves it. Otherwise it asks for a new placement node, declining
 * when none is found. GetPosition and FillBag report the chosen node, or the reserved
 * placeholder's confined node, and Unblock or Return release the reservation.
 */
using AI.Bot.Packets;
using AI.Bot.Packets.Bindings;
using Configuration.Product;
using Maps;
using UnityEngine;

namespace AI.Bot.Requirements
{
	public class BuildingPlaceholderRequirement : Requirement, IPositionRequirement
	{
		public BuildingProduct BuildingProduct;
		public BuildingPlaceholderResource Resource;
		/// <summary>
		/// Centre for the default placement search; it stays at the zero vector when the
		/// one-argument constructor is used.
		/// </summary>
		public Vector2 Around;
		
		/// <summary>
		/// Node chosen by a fresh placement search; when set it takes precedence over Resource for
		/// the position.
		/// </summary>
		protected Node Destination;
		private Node _position;
		
		public BuildingPlaceholderRequirement(BuildingProduct buildingProduct)
		{
			RequirementType = RequirementType.Placement;
			BuildingProduct = buildingProduct;
		}
		
		public BuildingPlaceholderRequirement(BuildingProduct buildingProduct, Vector2 around)
		{
			RequirementType = RequirementType.Placement;
			BuildingProduct = buildingProduct;
			Around = around;
		}

		public Vector2 GetPosition()
		{
			// Order of preference: the searched node, then the reserved placeholder's confined
			// node, then the zero vector when nothing is chosen yet.
			if(Destination != null)
			{
				return Destination.Position;
			}

			if (Resource != null)
			{
				return Map.Default.GetConfinedNode(Resource.GetValue().Placeholder.Placement, Resource.GetValue().Placeholder.Size).Position;
			}

			return Vector2.zero;
		}

		public override void FillBag(RequestBag bag)
		{
			// Unlike GetPosition there is no zero fallback, so this assumes Block has already set
			// either Destination or Resource.
			bag.Position = Destination != null ? Destination.Position : Map.Default.GetConfinedNode(Resource.GetValue().Placeholder.Placement, Resource.GetValue().Placeholder.Size).Position;
		}

		public override void Block(Bot bot, Request request)
		{
			if (_position != null)
			{
				Destination = _position;
				SetStatus(RequirementStatus.Satisfied);
			}
			
			// An existing placeholder for the same product is reused and reserved instead of
			// searching for a new spot.
			var currentPlaceholder = bot.GetBaseAgent().GetBuildingPlaceholder(BuildingProduct);

			if (currentPlaceholder == null)
			{
				// A null node means no spot was found, which declines the requirement.
				_position = GetPlacementPosition(bot);
				if (_position == null)
				{
					SetStatus(RequirementStatus.Declined);
				}
				else
				{
					Destination = _position;
					SetStatus(RequirementStatus.Satisfied);
				}
			}
			else
			{
				Resource = currentPlaceholder;
				Resource.Reserved = true;
				SetStatus(RequirementStatus.Satisfied);
			}
		}

		/// <summary>
		/// Overridden by the depository subclasses to search near a gold mine or for wood.
		/// </summary>
		protected virtual Node GetPlacementPosition(Bot bot)
		{
			return bot.GetBaseAgent().GetBuildingPosition(BuildingProduct, Around);
		}

		public override void Unblock(Bot bot, Request request)
		{
			// Releases only a reused placeholder; a searched node holds nothing to release.
			if (Resource != null)
			{
				Resource.Reserved = false;
			}
		}

		public override void Consume(Bot bot, Request request)
		{
		}

		public override void Use(Bot bot, Request request)
		{
		}

		public override void Return(Bot bot, Request request)
		{
			if (Resource != null)
			{
				Resource.Reserved = false;
			}
		}

		public override void Remove(Bot bot, Request request)
		{
		}

		public override bool Requires(Bot bot, Request request)
		{
			return false;
		}

		Vector2 IPositionRequirement.GetPosition()
		{
			return GetPosition();
		}
	}
}
