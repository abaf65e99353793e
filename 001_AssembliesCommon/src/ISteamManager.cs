/*
 * Lifecycle contract for a Steam integration, exposing whether it initialized.
 */
namespace Assemblies.Common
{
    public interface ISteamManager
    {
        bool Initialized { get; }
        void OnEnable();
        void OnDestroy();
        void OnUpdate();
    }
}
