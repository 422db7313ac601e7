/*
 * Looks up config addresses by type: one Addressables asset reference for a single config, or a
 * string key for many.
 */
using Code.Infrastructure.Utils;
using UnityEngine.AddressableAssets;

namespace Code.Infrastructure.Configs
{
    public interface IConfigLocator
    {
        AssetReference TryGetConfigAssetReference<T>();
        string TryGetManyConfigAssetReferences<T>();
    }
}
