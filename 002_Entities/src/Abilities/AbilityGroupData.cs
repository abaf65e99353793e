using System;
using System.Collections.Generic;
using AI.Behaviors;

namespace Abilities
{
    /// <summary>
    /// Data shared by the owners of one ability group: the behaviour types its ability uses, each
    /// type once, and the behaviours of every owner, highest priority first.
    /// </summary>
    public class AbilityGroupData
    {
        public readonly List<ABehavior> Behaviors = new List<ABehavior>();
        public readonly List<Type> BehaviorTypes = new List<Type>();

        public void Clear()
        {
            Behaviors.Clear();
            BehaviorTypes.Clear();
        }
    }
}
