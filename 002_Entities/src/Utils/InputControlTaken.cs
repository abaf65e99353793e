/*
 * Which side has input control: UI, game, or any.
 */
namespace Utils
{
    public enum InputControlTaken
    {
        UI, Game, Any
    }
}
