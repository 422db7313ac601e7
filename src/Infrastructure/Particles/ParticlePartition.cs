/*
 * Partitions that group particle pools: projectile explosions and destroy explosions.
 */
namespace Code.Infrastructure.Particles
{
    public enum ParticlePartition
    {
        ProjectileExplosions,
        DestroyExplosions
    }
}
