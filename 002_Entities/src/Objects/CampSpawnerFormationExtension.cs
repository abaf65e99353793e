/*
 * Maps each CampSpawnerFormation value to a new Formation instance, building a fresh object on
 * every call so callers never share formation state.
 */
using System;
using Assemblies.Common;
using Pathfinding.Formation;
using Pathfinding.Formation.FormationComposition;

namespace Objects {
    public static class CampSpawnerFormationExtension {
        public static Formation GetFormation(this CampSpawnerFormation value) {
            switch (value) {
                case CampSpawnerFormation.Square:
                    return new SquareFormation();
                case CampSpawnerFormation.Circle:
                    return new CircleFormation();
                case CampSpawnerFormation.Random:
                    return new RandomFormation();
                default:
                    // Any value other than Square, Circle or Random throws.
                    throw new ArgumentOutOfRangeException(nameof(value), value, null);
            }
        }
    }
}
