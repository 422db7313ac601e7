/*
 * Loads a rendering Volume by id, optionally under a transform, and releases a Volume that was
 * loaded earlier.
 */
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.Rendering;

namespace Code.Infrastructure.Volume
{
    public interface IVolumeFactory
    {
        UniTask<global::UnityEngine.Rendering.Volume> LoadVolume(VolumeId volumeId, Transform transform = null);
        void ReleaseVolume(global::UnityEngine.Rendering.Volume volume);
    }
}
