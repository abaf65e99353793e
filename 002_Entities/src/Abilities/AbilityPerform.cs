/*
 * Same three values as AbilityGroupable, here for how an ability performs.
 */
using System;

namespace Abilities
{
    public enum AbilityPerform {
        All, Group, Single
    }
}
