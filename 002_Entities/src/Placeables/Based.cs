/*
 * A component holding a public reference to a Base footprint.
 */
namespace Placeables
{
    public class Based : UnityEngine.MonoBehaviour
    {
        public Base Base;
    }
} 
