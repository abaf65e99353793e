using Assets.Scripts.AI.Move;

namespace Pathfinding.Agents
{
    /// <summary>
    /// Agent that can be configured for different purposes.
    /// </summary>
    public interface IConfigMovementAgent
    {
        /// <summary>
        /// Set up from a move config before activation.
        /// </summary>
        void Init(MoveConfig config);
    }
}
