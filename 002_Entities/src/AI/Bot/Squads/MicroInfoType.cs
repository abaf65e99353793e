/*
 * Two-value enum telling an informational squad message apart from a request.
 */
namespace AI.Bot.Squads
{
    public enum MicroInfoType
    {
        Information, Request
    }
}
