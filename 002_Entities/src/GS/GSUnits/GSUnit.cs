/*
 * Base unit component that holds an icon config and hit points, 30 by default.
 */
using Configuration;
using UnityEngine;

namespace GS.GSUnits
{
    public class GSUnit : MonoBehaviour {
        public IconConfig Icon;
        public int HP = 30;
    
        public void Start() {
    
        }    
    }
}
