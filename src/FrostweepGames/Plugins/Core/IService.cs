/*
 * Lifecycle contract for plugin services: set up, update repeatedly, then tear down.
 */
namespace FrostweepGames.Plugins.Core {
    public interface IService {
        void Init();
        void Update();
        void Dispose();
    }
}
