// Stand-in for the game's Steam assembly: the Steam client is not available, so the manager never initialises.
using Assemblies.Common;

namespace Assemblies.Steam
{
    public class SteamManagerImpl : ISteamManager
    {
        private readonly uint _appIdentifier;

        public SteamManagerImpl(uint appIdentifier)
        {
            _appIdentifier = appIdentifier;
        }

        public uint AppIdentifier
        {
            get { return _appIdentifier; }
        }

        /// <summary>
        /// Always false: there is no Steam client to connect to.
        /// </summary>
        public bool Initialized
        {
            get { return false; }
        }

        public void OnEnable()
        {
        }

        public void OnDestroy()
        {
        }

        public void OnUpdate()
        {
        }
    }
}
