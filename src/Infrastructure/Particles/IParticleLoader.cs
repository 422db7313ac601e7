/*
 * Loads and releases particle systems per partition, and provides a Dispose call.
 */
using Cysharp.Threading.Tasks;

namespace Code.Infrastructure.Particles
{
    public interface IParticleLoader
    {
        UniTask LoadParticleSystems(ParticlePartition partition);
        void ReleaseParticles(ParticlePartition partition);
        void Dispose();
    }
}
