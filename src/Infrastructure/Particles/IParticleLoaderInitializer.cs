/*
 * Separate initialization interface for loading the particle loader's configs asynchronously.
 */
using Cysharp.Threading.Tasks;

namespace Code.Infrastructure.Particles
{
    public interface IParticleLoaderInitializer
    {
        UniTask LoadConfigs();
    }
}
