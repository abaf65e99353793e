using Assemblies.Common;
using System;
using System.Reflection;
using UnityEngine;

namespace Services
{
    /// <summary>
    /// Initializes Steam, when running in the Editor/Standalone
    /// </summary>
    [DisallowMultipleComponent]
    public class SteamManager : MonoBehaviour
    {
        /// <summary>
        /// The SteamApp Identifier of the game
        /// </summary>
        public static uint SteamAppIdentifier;

        /// <summary>
        /// Singleton instance
        /// </summary>
        private static SteamManager _default;

        /// <summary>
        /// Reference to the injected ISteamManager implementation
        /// </summary>
        private ISteamManager _steamManagerImpl;

        /// <summary>
        /// Gets the current instance of the SteamManager
        /// </summary>
        public static SteamManager Default
        {
            get
            {
                if (_default == null)
                {
                    _default = FindObjectOfType<SteamManager>();
                }

                return _default;
            }
        }

        /// <summary>
        /// True only when the SteamAssembly implementation was loaded and reports itself
        /// initialised.
        /// </summary>
        public static bool Initialized
        {
            get
            {
                return Default != null 
                    && Default._steamManagerImpl != null
                    && Default._steamManagerImpl.Initialized;
            }
        }

        private void Awake()
        {
            _default = this;

            if (_steamManagerImpl != null)
            {
                // Guards against a second initialisation on the same component instance.
                throw new Exception("Tried to Initialize the SteamAPI twice in one session!");
            }

            // Make Sure this game object doesn't get destroyed between level loads.
            DontDestroyOnLoad(gameObject);

            // Inject the SteamAssembly
            Assembly assembly = Assembly.Load("SteamAssembly");
            // The implementation is loaded by name at run time. A missing type leaves
            // _steamManagerImpl null, and every callback then does nothing. If the assembly itself
            // is missing, Assembly.Load throws.
            Type type = (assembly != null) ? assembly.GetType("Assemblies.Steam.SteamManagerImpl") : null;
            // The app identifier must be set before Awake runs, because it is passed to the
            // implementation's constructor.
            object result = (type != null) ? Activator.CreateInstance(type, SteamAppIdentifier) : null;
            _steamManagerImpl = result as ISteamManager;
        }

        private void OnEnable()
        {
            if (_steamManagerImpl != null)
            {
                _steamManagerImpl.OnEnable();
            }
        }

        private void OnDestroy()
        {
            // Clears the singleton so Default searches the scene again after this object is
            // destroyed.
            _default = null;

            if (_steamManagerImpl != null)
            {
                _steamManagerImpl.OnDestroy();
            }
        }

        // Update is called once per frame
        private void Update()
        {
            if (_steamManagerImpl != null)
            {
                _steamManagerImpl.OnUpdate();
            }
        }
    }
}
