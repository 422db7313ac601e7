/*
 * Loads a rendering volume by id asynchronously and removes a volume by id.
 */
using Cysharp.Threading.Tasks;

namespace Code.Infrastructure.Volume
{
    public interface IVolumeService
    {
        UniTask LoadVolume(VolumeId volumeId);
        void RemoveVolume(VolumeId volumeId);
    }
}
