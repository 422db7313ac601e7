/*
 * Plays pooled particle systems at a given place and returns them to their pool afterwards. Both
 * methods return UniTaskVoid, so callers start them and do not await them.
 */
using System.Threading;
using Cysharp.Threading.Tasks;
using Reflex.Attributes;
using UnityEngine;

namespace Code.Infrastructure.Particles
{
    public class ParticleService : IParticleService
    {
        [Inject] private IParticlePoolManagerForService _poolManagerForService;
        [Inject] private IParticleLoader _particleLoader;

        public async UniTaskVoid EmitOneShot(ParticlePartitionIDPair pair, int particleCount, Vector3 position, Quaternion rotation)
        {
            ParticleSystem particleSystem = _poolManagerForService.GetParticleSystem(pair.ParticlePartition, pair.ID);
            particleSystem.transform.position = position;
            particleSystem.transform.rotation = rotation;
            particleSystem.Emit(particleCount);
            // Checks every frame and returns the instance only after all of its emitted particles
            // have died.
            await UniTask.WaitWhile(()=>particleSystem.particleCount>0);
            
            _poolManagerForService.ReleaseParticleSystem(pair.ParticlePartition, pair.ID, particleSystem);
        }
        
        public async UniTaskVoid EmitTillCancelled(ParticlePartitionIDPair pair, CancellationToken token, Vector3 position, Quaternion rotation)
        {
            ParticleSystem particleSystem = _poolManagerForService.GetParticleSystem(pair.ParticlePartition, pair.ID);
            particleSystem.transform.position = position;
            particleSystem.transform.rotation = rotation;
            particleSystem.Play();
            // WaitUntilCanceled ends by throwing on cancellation. The empty catch swallows that,
            // so Stop and the release back to the pool still run.
            try
            {
                await UniTask.WaitUntilCanceled(token);
            }
            catch
            {
            }
            
            particleSystem.Stop();
            _poolManagerForService.ReleaseParticleSystem(pair.ParticlePartition, pair.ID, particleSystem);
        }
    }
}
