/*
 * Trains a worker with the soldier-training flow, except that NeedRequirees is always false.
 */
using Configuration.Product;
using Entities.Units;

namespace AI.Bot.Packets.Requests
{
	public class TrainWorkerRequest : TrainSoldierRequest
	{
		public TrainWorkerRequest(Bot bot, Request requestingRequest, UnitProduct unitProduct, int priority = 0) : base(bot, requestingRequest, unitProduct, priority)
		{
		}

		public TrainWorkerRequest(Bot bot, UnitProduct unitProduct, int priority = 0) : base(bot, unitProduct, priority)
		{
		}

		public override bool NeedRequirees()
		{
			// Overrides the inherited NeedDependants switch, so setting that field has no effect
			// here.
			return false;
		}
	}
}
