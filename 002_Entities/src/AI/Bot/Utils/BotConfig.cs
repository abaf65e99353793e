/*
 * Empty ScriptableObject type that can be created as a bot configuration asset.
 */
using UnityEngine;

namespace AI.Bot.Utils
{
    public class BotConfig : ScriptableObject
    {
        public BotConfig()
        {
        }
    }
}
