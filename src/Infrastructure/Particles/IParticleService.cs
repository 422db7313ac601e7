/*
 * Emits the particles picked by a partition and id pair at a position and rotation. Emission runs
 * either once with a count or until the token is cancelled.
 */
using System.Threading;
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace Code.Infrastructure.Particles
{
    public interface IParticleService
    {
        UniTaskVoid EmitOneShot(ParticlePartitionIDPair pair, int particleCount, Vector3 position, Quaternion rotation);
        UniTaskVoid EmitTillCancelled(ParticlePartitionIDPair pair, CancellationToken token, Vector3 position, Quaternion rotation);
    }
}
