using Pathfinding.Agents;

namespace Entities.Units.Order
{
	/// <summary>
	/// Order unit that declares its own tank formation type.
	/// </summary>
	public class Warden : Unit
	{
		/// <summary>
		/// This overrides the base property, so a call through a Unit reference
		/// reaches it.
		/// </summary>
		public override FormationType FormationType
		{
			get { return FormationType.Tank; }
		}
	}
}
