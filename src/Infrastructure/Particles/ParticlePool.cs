/*
 * Keeps reusable instances of one particle prefab in a Unity ObjectPool. New instances are created
 * from the prefab and survive scene loads. Released instances are stopped, and destroyed instances
 * have their GameObject removed.
 */
using UnityEngine;
using UnityEngine.Pool;

namespace Code.Infrastructure.Particles
{
    public class ParticlePool
    {
        public IObjectPool<ParticleSystem> Pool;
        private ParticleInfo _particleInfoConfig;
        private ParticleSystem _particleSystemPrefab;
        
        public ParticlePool(ParticleInfo particleInfoConfig, ParticleSystem particleSystemPrefab)
        {
            _particleSystemPrefab = particleSystemPrefab;
            _particleInfoConfig = particleInfoConfig;
            // The collection check makes the pool throw when the same instance is released twice.
            // It starts with CountInPool slots and keeps at most 20 idle instances; releases
            // beyond that pass the instance to OnDestroyItem.
            Pool = new ObjectPool<ParticleSystem>(CreateItem,null, OnRelease, OnDestroyItem, true, particleInfoConfig.CountInPool,20);
        }

        public ParticleSystem Get() 
            => Pool.Get();

        public void Release(ParticleSystem particleSystem) 
            => Pool.Release(particleSystem);

        private ParticleSystem CreateItem()
        {
            ParticleSystem item = Object.Instantiate(_particleSystemPrefab).GetComponent<ParticleSystem>();
            item.name = "PooledParticleSystem";
            // Keeps pooled instances alive when scenes change, so pools can span scene loads.
            Object.DontDestroyOnLoad(item);
            return item;
        }

        private void OnGet(ParticleSystem source)
        {
        }
        
        private void OnRelease(ParticleSystem particleSystem)
        {
            // Unity's bool conversion is false for a destroyed object, so stopping it is skipped.
            if (!particleSystem)
                return;

            particleSystem.Stop();
        }
        private void OnDestroyItem(ParticleSystem source)
        {
            Object.Destroy(source.gameObject);
        }
    }
}
