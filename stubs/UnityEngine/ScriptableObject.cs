// Stand-in for the Unity engine: UnityEngine.ScriptableObject, data assets made by CreateInstance.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        // Every ScriptableObject made through CreateInstance or Instantiate and not yet destroyed.
        internal static readonly List<ScriptableObject> Live = new List<ScriptableObject>();

        public static ScriptableObject CreateInstance(string className)
        {
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                foreach (var type in assembly.GetTypes())
                {
                    if ((type.Name == className || type.FullName == className) && typeof(ScriptableObject).IsAssignableFrom(type))
                    {
                        return CreateInstance(type);
                    }
                }
            }

            Debug.LogError("Instance of " + className + " couldn't be created because there is no script with that name.");
            return null;
        }

        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type)
        {
            if (type == null || !typeof(ScriptableObject).IsAssignableFrom(type) || type.IsAbstract)
            {
                Debug.LogError("Instance of " + type + " couldn't be created: it is not a concrete ScriptableObject.");
                return null;
            }

            var instance = (ScriptableObject)Activator.CreateInstance(type, true);
            FieldSerializer.FillNullSerialized(instance);
            instance.name = "";
            Register(instance);
            return instance;
        }

        internal static void Register(ScriptableObject instance)
        {
            Live.Add(instance);
            Messages.CallLifecycle(instance, "Awake");
            Messages.CallLifecycle(instance, "OnEnable");
        }

        internal override void DestroyInternal()
        {
            if (!IsDestroyed)
            {
                Messages.CallLifecycle(this, "OnDisable");
                Messages.CallLifecycle(this, "OnDestroy");
            }

            base.DestroyInternal();
            Live.Remove(this);
        }
    }
}
