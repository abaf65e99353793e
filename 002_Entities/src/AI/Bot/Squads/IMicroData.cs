/*
 * Pairs a micro info type with its micro data in one plain holder.
 */
namespace AI.Bot.Squads
{
    public class IMicroData
    {
        public MicroInfoType InfoType;
        public MicroData Data;
    }
}
