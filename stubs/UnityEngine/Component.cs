// Stand-in for the Unity engine: components and behaviours.
namespace UnityEngine
{
    public class Component : Object
    {
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
    }
}
