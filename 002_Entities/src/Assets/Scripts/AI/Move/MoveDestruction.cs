/*
 * Two choices, continue or dismiss, for move destruction.
 */
namespace Assets.Scripts.AI.Move
{
    public enum MoveDestruction
    {
        Continue, Dismiss
    }
}
