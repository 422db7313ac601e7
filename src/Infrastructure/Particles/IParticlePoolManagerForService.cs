/*
 * Takes a particle system from the pool for a partition and id, and returns it to that pool.
 */
using UnityEngine;

namespace Code.Infrastructure.Particles
{
    public interface IParticlePoolManagerForService
    {
        ParticleSystem GetParticleSystem(ParticlePartition partition, int id);
        void ReleaseParticleSystem(ParticlePartition partition, int id, ParticleSystem particleSystem);
    }
}
