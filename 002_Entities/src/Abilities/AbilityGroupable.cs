/*
 * Enum of three scopes, All, Group and Single, for ability grouping.
 */
using System;

namespace Abilities
{
    public enum AbilityGroupable {
        All, Group, Single
    }
}
