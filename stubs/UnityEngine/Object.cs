// Stand-in for the Unity engine: UnityEngine.Object, the base of everything the engine owns.
namespace UnityEngine
{
    public class Object
    {
        public string name { get; set; }

        public override string ToString() => name + " (" + GetType().FullName + ")";
    }
}
