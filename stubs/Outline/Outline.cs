// Stand-in for the cakeslice outline effect: a component that keeps its settings and draws no outline.
using UnityEngine;

namespace cakeslice
{
    public class Outline : MonoBehaviour
    {
        /// <summary>Index of the outline colour.</summary>
        public int color;

        /// <summary>True hides the outline.</summary>
        public bool eraseRenderer;
    }
}
