/*
 * Trains a hero through the shared TrainRequest flow. It can remember the request that asked for
 * it, and it lets NeedDependants turn NeedRequirees on or off. A request counts as equal when its
 * bag matches this request's bag.
 */
using Configuration.Product;
using Entities.Units;

namespace AI.Bot.Packets.Requests
{
	public class TrainHeroRequest : TrainRequest
	{
		public Request RequestingRequest;
		/// <summary>
		/// Returned by NeedRequirees; it defaults to true.
		/// </summary>
		public bool NeedDependants = true;

		public TrainHeroRequest(Bot bot, Request requestingRequest, HeroProduct unitProduct, int priority = 0) : base(bot, unitProduct, priority)
		{
			RequestingRequest = requestingRequest;
		}

		public TrainHeroRequest(Bot bot, UnitProduct unitProduct, int priority = 0) : base(bot, unitProduct, priority)
		{
		}

		public override bool NeedRequirees()
		{
			return NeedDependants;
		}

		public override bool Compare(Request request)
		{
			// Compares by the other request's bag through the bag overload of Compare.
			return Compare(request.GetRequestBag());
		}
	}
}
