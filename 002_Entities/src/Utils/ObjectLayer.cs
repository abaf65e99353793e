using JetBrains.Annotations;
using System;
using UnityEngine;

namespace Utils
{
    /// <summary>
    /// Object layers used to mark objects as part of a specific
    /// layer, each with its layer number.
    /// </summary>
    public enum ObjectLayer
    {
        /// <summary>
        /// Values must equal the Unity layer numbers set in the project; there is no layer 19.
        /// </summary>
        Water = 4, Ground = 8, GroundUnit = 9, Building = 10, 
        Fog = 11, Object = 12, Light = 13, Item = 14, Tree = 15, 
        Select = 16, Minimap = 17, GroundBlock = 18, AirBlock = 20, 
        Missile = 21, Mine = 22, AirUnit = 23, Wall = 24, 
        GroundSightBlock = 25, Interactive = 26, Corpse = 27
    }
}
