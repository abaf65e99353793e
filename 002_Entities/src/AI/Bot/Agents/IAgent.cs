using AI.Bot.Packets;
using Entities.Components;

namespace AI.Bot.Agents
{
    /// <summary>
    /// Defines base data and methods of specialized agent for bot.
    /// </summary>
    public interface IAgent
    {
        /// <summary>
        /// Bot instance this agent is attached on.
        /// </summary>
        Bot Bot { get; }
        
        /// <summary>
        /// Player instance this agent is attached on.
        /// </summary>
        Player Player { get; }

        /// <summary>
        /// Requests agent to distribute given loyal.
        /// </summary>
        /// <param name="loyal"> Loyal to be distributed. </param>
        /// <returns> True if loyal is accepted, false otherwise. </returns>
        bool Distribute(Loyal loyal);

        /// <summary>
        /// Informs agent about finished request.
        /// </summary>
        /// <param name="request"> Finished request. </param>
        void RequestFinished(Request request);

        /// <summary>
        /// Requests agent to clear its state.
        /// </summary>
        void Clear();
        
        /// <summary>
        /// Requests agent to perform given request packet.
        /// </summary>
        /// <param name="request"> Request to be performed. </param>
        void Perform(Request request);
        
        /// <summary>
        /// Requests agent to handle optional update which is called periodically, every second.
        /// </summary>
        void ManagingUpdate();
        
        /// <summary>
        /// Requests agent to handle optional update which is called every frame.
        /// </summary>
        void RealtimeUpdate();
    }
}
