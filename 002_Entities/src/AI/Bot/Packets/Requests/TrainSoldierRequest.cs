/*
 * Trains a soldier through TrainRequest. It can remember the request that asked for it, and
 * NeedDependants switches NeedRequirees. Equality with another request is judged through that
 * request's bag.
 */
using Configuration.Product;
using Entities.Units;

namespace AI.Bot.Packets.Requests
{
	public class TrainSoldierRequest : TrainRequest
	{
		public Request RequestingRequest;
		/// <summary>
		/// Returned by NeedRequirees; it defaults to true.
		/// </summary>
		public bool NeedDependants = true;
		
		public TrainSoldierRequest(Bot bot, Request requestingRequest, UnitProduct unitProduct, int priority = 0) : base(bot, unitProduct, priority)
		{
			RequestingRequest = requestingRequest;
		}

		public TrainSoldierRequest(Bot bot, UnitProduct unitProduct, int priority = 0) : base(bot, unitProduct, priority)
		{
		}

		public override bool NeedRequirees()
		{
			return NeedDependants;
		}

		public override bool Compare(Request request)
		{
			// Delegates to the bag overload of Compare, using the other request's bag.
			return Compare(request.GetRequestBag());
		}
	}
}
