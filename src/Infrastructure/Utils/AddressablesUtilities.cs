/*
 * Extension that reports whether an Addressables label resolves to at least one resource location,
 * so callers can skip a bulk load when nothing is tagged.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceLocations;

namespace Code.Infrastructure.Utils
{
    public static class AddressablesUtilities
    {
        public static async UniTask<bool> CheckLabelExists(this string labelName)
        {
            // A null label returns false without querying Addressables.
            if (labelName == null)
                return false;
            
            AsyncOperationHandle<IList<IResourceLocation>> handle = Addressables.LoadResourceLocationsAsync(labelName);
            
            await handle;
            
            if (handle.Status == AsyncOperationStatus.Succeeded)
            {
                // A successful query with an empty list still counts as missing.
                if (handle.Result.Count > 0)
                {
                    Addressables.Release(handle);
                    return true;
                }
            }
            
            // The handle is released whether the query failed or found nothing.
            Addressables.Release(handle);
            return false;
        }
    }
}
