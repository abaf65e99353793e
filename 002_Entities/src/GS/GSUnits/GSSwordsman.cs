/*
 * Unit component that adds a Damage value, 10 by default, to GSUnit.
 */
using UnityEngine;

namespace GS.GSUnits
{
    public class GSSwordsman : GSUnit {
        public int Damage = 10;
    
        public void Start() {
    
        }
    }
}
