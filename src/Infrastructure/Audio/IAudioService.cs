/*
 * Playback and mixing contract for sounds addressed by partition and integer id. One-shot playback
 * and repeating playback each have two overloads, one taking a world position and one taking a
 * parent transform. They return UniTaskVoid, so callers start them without awaiting. Repeating
 * playback can take a CancellationTokenSource, and CancelMusic and ReleaseCancellationSource act
 * on a sound through the same partition and id pair. ApplyParameter and ChangeGroupVolume change a
 * named effect or a mixer group over a time span, with an optional callback and an optional
 * cancellation source.
 */
using System;
using System.Threading;
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace Code.Infrastructure.Audio
{
    public interface IAudioService
    {
        UniTaskVoid PlayOneShot(AudioPartition groupPartition, int id, AudioGroupType audioGroupType, Vector3 position = default, AudioSourceType sourceType = AudioSourceType.NoBlend,
            AudioSource audioSource = null, bool isLOD = false);

        UniTaskVoid PlayRepeatedly(AudioPartition groupPartition, int id, AudioGroupType audioGroupType, Vector3 position = default,
            AudioSourceType sourceType = AudioSourceType.NoBlend, AudioSource audioSource = null, CancellationTokenSource cancellationTokenSource = null);
        
        void CancelMusic(AudioPartition groupPartition, int id);
        void ReleaseCancellationSource(AudioPartition groupPartition, int id);
        
        UniTask ApplyParameter(string effectName, float value, float time, Action callback = null, CancellationTokenSource cts = null);
        UniTask ChangeGroupVolume(AudioGroupType groupType, float value, float time, Action callback = null, CancellationTokenSource cts = null);
        void SetAudioListener(AudioListener listener);
        UniTaskVoid PlayRepeatedly(AudioPartition groupPartition, int id, AudioGroupType audioGroupType, Transform parent, AudioSourceType sourceType = AudioSourceType.NoBlend, AudioSource audioSource = null, CancellationTokenSource cancellationTokenSource = null);
        UniTaskVoid PlayOneShot(AudioPartition groupPartition, int id, AudioGroupType audioGroupType, Transform parent, AudioSourceType sourceType = AudioSourceType.NoBlend, AudioSource audioSource = null);
    }
}
