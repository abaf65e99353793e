// Stand-in for the Unity engine: UnityEngine.RaycastHit, the result of a 3D ray cast (the game has no 3D physics: nothing fills it).
namespace UnityEngine
{
    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Transform transform => null;
    }
}
