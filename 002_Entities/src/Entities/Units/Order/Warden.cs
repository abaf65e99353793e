using Pathfinding.Agents;

namespace Entities.Units.Order
{
	/// <summary>
	/// Order unit that declares its own tank formation type.
	/// </summary>
	public class Warden : Unit
	{
		/// <summary>
		/// This is declared virtual, not override, so it hides the base property instead of
		/// overriding it; a call through a Unit reference never reaches it.
		/// </summary>
		public virtual FormationType FormationType
		{
			get { return FormationType.Tank; }
		}
	}
}
