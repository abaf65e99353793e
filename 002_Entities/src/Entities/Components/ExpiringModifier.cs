/*
 * Pairs a modifier with the identifier it was added under and its remaining seconds, which
 * Modifiable counts down only for timed entries.
 */
using System;
using Modifiers;

namespace Entities.Components
{
    [Serializable]
    public class ExpiringModifier
    {
        public readonly Modifier Modifier;
        public readonly string Identifier;
        public float ExpirationTime;

        public ExpiringModifier(Modifier modifier, string identifier, float expirationTime)
        {
            Modifier = modifier;
            ExpirationTime = expirationTime;
            Identifier = identifier;
        }
    }
}
