/*
 * Plays pooled AudioSources through an AudioMixer loaded from Addressables, picking clips from the
 * audio factory's reference dictionary and, for Full3D sources, a distance-based LOD variant
 * relative to the current AudioListener. LoadMixerAsset must complete before any playback or
 * volume call, since every play path reads the mixer-group map it fills, and Full3D lookups need
 * SetAudioListener first. One-shots borrow a source, wait for it to stop and return it to the
 * pool; repeated playback re-arms itself after each pass until its CancellationTokenSource,
 * registered per partition/id pair, is cancelled. Mixer parameters and group volumes are tweened
 * with LitMotion, with one cancellable tween per group.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Code.Infrastructure.Configs;
using Cysharp.Threading.Tasks;
using LitMotion;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using LitMotion.Extensions;

namespace Code.Infrastructure.Audio
{
    public class AudioService : IAudioService, IAudioServiceInitializer
    {
        private IAudioFactory _audioFactory;
        private IAudioSourcePool _pool;
        private AudioMixer _mixer;
        private AudioListener _listener;

        /// <summary>
        /// Filled once by InitializeMixer; lookups by group type throw if the mixer was never
        /// loaded.
        /// </summary>
        private Dictionary<AudioGroupType, AudioMixerGroup> _audioMixerGroups = new Dictionary<AudioGroupType, AudioMixerGroup>();
        /// <summary>
        /// Cancellation sources of PlayRepeatedly loops that created their own source, keyed by
        /// partition and id; CancelMusic stops a loop through this map.
        /// </summary>
        private Dictionary<AudioPartitionIdPair, CancellationTokenSource> _cancellationTokenSources = new Dictionary<AudioPartitionIdPair, CancellationTokenSource>();

        /// <summary>
        /// The volume tween currently running per group, so a new ChangeGroupVolume call can cancel
        /// the previous one.
        /// </summary>
        private Dictionary<AudioGroupType, CancellationTokenSource> _volumeCancellationSources =
            new Dictionary<AudioGroupType, CancellationTokenSource>();

        private AssetReference _mixerConfig;
        
        public AudioService(IAudioFactory audioFactory, IAudioSourcePool pool, IConfigLocator configLocator)
        {
            _audioFactory = audioFactory;
            _pool = pool;
            // Only the asset reference is resolved here; the mixer itself is loaded later by
            // LoadMixerAsset.
            _mixerConfig = configLocator.TryGetConfigAssetReference<AudioMixerSettings>();

        }
        
        public void SetAudioListener(AudioListener listener)
        {
            // Disables the previously assigned listener so only the newest one is enabled; the
            // Unity object check also skips a listener that was destroyed.
            if (_listener)
                _listener.enabled = false;

            _listener = listener;
            _listener.enabled = true;
        }

        private void InitializeMixer()
        {
            // FindMatchingGroups takes a path pattern and the first match is used; Add throws on
            // an existing key, so a second LoadMixerAsset call on the same instance throws.
            _audioMixerGroups.Add(AudioGroupType.Master, _mixer.FindMatchingGroups("Master")[0]);
            _audioMixerGroups.Add(AudioGroupType.SFX, _mixer.FindMatchingGroups("SFX")[0]);
            _audioMixerGroups.Add(AudioGroupType.Music, _mixer.FindMatchingGroups("Music")[0]);
            _audioMixerGroups.Add(AudioGroupType.UIFX, _mixer.FindMatchingGroups("UIFX")[0]);
        }

        public async UniTask LoadMixerAsset()
        {
            // Awaiting the Addressables handle yields the loaded settings asset, whose mixerAsset
            // becomes the mixer used by all group routing and parameter calls.
            AudioMixerSettings settings = await Addressables.LoadAssetAsync<AudioMixerSettings>(_mixerConfig);
            _mixer = settings.mixerAsset;
            InitializeMixer();
        }
        
        /// <summary>
        /// Plays a clip once at a world position: unknown partition/id pairs are ignored, a pooled
        /// source is borrowed unless one is passed in, and the source is released back to the pool
        /// when playback ends, including a caller-supplied source.
        /// </summary>
        public async UniTaskVoid PlayOneShot(AudioPartition groupPartition, int id, AudioGroupType audioGroupType,
            Vector3 position = default, AudioSourceType sourceType = AudioSourceType.NoBlend,
            AudioSource audioSource = null, bool isLOD = false)
        {
            if (!CheckClip(groupPartition, id)) return;
            if (!audioSource)
                audioSource = _pool.GetSource(sourceType);

            audioSource.transform.position = position;
            audioSource.outputAudioMixerGroup = _audioMixerGroups[audioGroupType];

            // NoBlend plays the plain clip; Full3D plays the LOD variant for the listener distance
            // when isLOD is set, otherwise the plain clip.
            if (sourceType == AudioSourceType.NoBlend)
                audioSource.PlayOneShot(GetSingleClip(groupPartition, id));

            if (sourceType == AudioSourceType.Full3D)
            {
                audioSource.PlayOneShot(isLOD
                    ? GetLODClip(groupPartition, id, GetLODLevelOnPosition(position))
                    : GetSingleClip(groupPartition, id));
            }

            // The wait begins a frame after PlayOneShot, and WaitUntilValueChanged then resumes
            // once !isPlaying differs from the value it first sampled, which after a started clip
            // means the source has stopped.
            await UniTask.NextFrame();
            await UniTask.WaitUntilValueChanged(audioSource, c => !audioSource.isPlaying);
            _pool.ReleaseSource(audioSource);
        }

        /// <summary>
        /// Same as the position overload, but the source follows parent through
        /// AudioSourceFollower; Full3D always asks for a LOD clip chosen from the parent's position
        /// at start, which falls back to the plain clip for non-LOD references.
        /// </summary>
        public async UniTaskVoid PlayOneShot(AudioPartition groupPartition, int id, AudioGroupType audioGroupType,
            Transform parent, AudioSourceType sourceType = AudioSourceType.NoBlend,
            AudioSource audioSource = null)
        {
            if (!CheckClip(groupPartition, id)) return;
            if (!audioSource)
                audioSource = _pool.GetSource(sourceType);

            // Expects the pooled prefab to carry an AudioSourceFollower; the pool clears
            // FollowTarget on release.
            audioSource.GetComponent<AudioSourceFollower>().FollowTarget = parent;
            audioSource.outputAudioMixerGroup = _audioMixerGroups[audioGroupType];

            if (sourceType == AudioSourceType.NoBlend)
                audioSource.PlayOneShot(GetSingleClip(groupPartition, id));

            if (sourceType == AudioSourceType.Full3D)
            {
                audioSource.PlayOneShot(GetLODClip(groupPartition, id, GetLODLevelOnPosition(parent.position)));
            }

            await UniTask.NextFrame();
            await UniTask.WaitUntilValueChanged(audioSource, c => !audioSource.isPlaying);
            _pool.ReleaseSource(audioSource);
        }
        
        /// <summary>
        /// Cancelling wakes the awaiting PlayRepeatedly loop, which releases its AudioSource; the
        /// entry is removed here, so the loop's own removal check then finds nothing to remove.
        /// </summary>
        public void CancelMusic(AudioPartition groupPartition, int id)
        {
            AudioPartitionIdPair pair = new AudioPartitionIdPair(groupPartition, id);

            if (!_cancellationTokenSources.ContainsKey(pair)) return;

            _cancellationTokenSources[pair].Cancel();
            _cancellationTokenSources[pair].Dispose();
            _cancellationTokenSources.Remove(pair);
        }

        /// <summary>
        /// Removes the map entry without cancelling it; the loop calls this only while the entry
        /// still points at its own source.
        /// </summary>
        public void ReleaseCancellationSource(AudioPartition groupPartition, int id)
        {
            _cancellationTokenSources.Remove(new AudioPartitionIdPair(groupPartition, id));
        }

        /// <summary>
        /// Loops a clip at a fixed position by replaying on the same source after each pass ends.
        /// The first call creates and registers a CancellationTokenSource unless one is given, and
        /// each recursive call passes the same source and token along, so only that first call
        /// touches the map. A caller-supplied source is not registered, so CancelMusic cannot stop
        /// that loop.
        /// </summary>
        public async UniTaskVoid PlayRepeatedly(AudioPartition groupPartition, int id, AudioGroupType audioGroupType,
            Vector3 position = default, AudioSourceType sourceType = AudioSourceType.NoBlend,
            AudioSource audioSource = null, CancellationTokenSource cancellationTokenSource = null)
        {
            if (!CheckClip(groupPartition, id))
                return;

            if (cancellationTokenSource == null)
            {
                cancellationTokenSource = new CancellationTokenSource();
                // Indexer assignment overwrites an existing entry for the same pair, so
                // CancelMusic then reaches only the newest loop.
                _cancellationTokenSources[new AudioPartitionIdPair(groupPartition, id)] = cancellationTokenSource;
            }

            if (!audioSource)
                audioSource = _pool.GetSource(sourceType);

            // The clip is chosen only while the source is empty; later passes reuse it, and the
            // pool's release clears resource for the next borrower. For Full3D the LOD level is
            // fixed by the position at the first pass.
            if (!audioSource.resource)
            {
                if (sourceType == AudioSourceType.NoBlend)
                    audioSource.resource = GetSingleClip(groupPartition, id);

                if (sourceType == AudioSourceType.Full3D)
                    audioSource.resource =
                        GetLODClip(groupPartition, id, GetLODLevelOnPosition(position));
            }

            audioSource.outputAudioMixerGroup = _audioMixerGroups[audioGroupType];
            audioSource.Play();

            // SuppressCancellationThrow turns cancellation into a flag instead of an exception, so
            // the cleanup below runs.
            var (isCanceled, _) = await UniTask
                .WaitUntilValueChanged(audioSource, c => !audioSource.isPlaying, cancellationToken: cancellationTokenSource.Token)
                .SuppressCancellationThrow();

            if (isCanceled)
            {
                cancellationTokenSource.Dispose();
                _pool.ReleaseSource(audioSource);
                // Removes the map entry only if it still holds this loop's source, since a newer
                // PlayRepeatedly for the same pair may have replaced it or CancelMusic may already
                // have removed it.
                if (_cancellationTokenSources.GetValueOrDefault(new AudioPartitionIdPair(groupPartition, id)) == cancellationTokenSource)
                    ReleaseCancellationSource(groupPartition, id);
                return;
            }

            // Re-invokes itself fire-and-forget with the same source and token, so playback
            // restarts without borrowing a new pooled source.
            PlayRepeatedly(groupPartition, id, audioGroupType, 
                position, sourceType, audioSource, cancellationTokenSource).Forget();
        }
        
        /// <summary>
        /// Transform variant of the loop: a newly borrowed source is attached to parent once, and
        /// the Full3D LOD level comes from the parent's position when the clip is first assigned. A
        /// source passed in keeps whatever follow target it already has.
        /// </summary>
        public async UniTaskVoid PlayRepeatedly(AudioPartition groupPartition, int id, AudioGroupType audioGroupType,
            Transform parent, AudioSourceType sourceType = AudioSourceType.NoBlend,
            AudioSource audioSource = null, CancellationTokenSource cancellationTokenSource = null)
        {
            if (!CheckClip(groupPartition, id))
                return;

            if (cancellationTokenSource == null)
            {
                cancellationTokenSource = new CancellationTokenSource();
                _cancellationTokenSources[new AudioPartitionIdPair(groupPartition, id)] = cancellationTokenSource;
            }

            if (!audioSource)
            {
                audioSource = _pool.GetSource(sourceType);
                audioSource.GetComponent<AudioSourceFollower>().FollowTarget = parent;
            }

            if (!audioSource.resource)
            {
                if (sourceType == AudioSourceType.NoBlend)
                    audioSource.resource = GetSingleClip(groupPartition, id);

                if (sourceType == AudioSourceType.Full3D)
                    audioSource.resource =
                        GetLODClip(groupPartition, id, GetLODLevelOnPosition(parent.position));
            }

            audioSource.outputAudioMixerGroup = _audioMixerGroups[audioGroupType];
            audioSource.Play();

            var (isCanceled, _) = await UniTask
                .WaitUntilValueChanged(audioSource, c => !audioSource.isPlaying, cancellationToken: cancellationTokenSource.Token)
                .SuppressCancellationThrow();

            if (isCanceled)
            {
                cancellationTokenSource.Dispose();
                _pool.ReleaseSource(audioSource);
                if (_cancellationTokenSources.GetValueOrDefault(new AudioPartitionIdPair(groupPartition, id)) == cancellationTokenSource)
                    ReleaseCancellationSource(groupPartition, id);
                return;
            }

            PlayRepeatedly(groupPartition, id, audioGroupType, 
                parent, sourceType, audioSource, cancellationTokenSource).Forget();
        }
        
        /// <summary>
        /// Maps listener distance to LOD bands: below 5 is Interior, below 20 Close, below 50
        /// Distant, anything else Far; for example a source 12 units away is Close and one exactly
        /// 50 away is Far. Needs SetAudioListener to have been called.
        /// </summary>
        private AudioLODLevel GetLODLevelOnPosition(Vector3 position)
        {
            AudioLODLevel lodLevel;
            float distance = Vector3.Distance(position, _listener.transform.position);

            if (distance < 5)
                lodLevel = AudioLODLevel.Interior;
            else
            if (distance < 20)
                lodLevel = AudioLODLevel.Close;
            else
            if (distance < 50)
                lodLevel = AudioLODLevel.Distant;
            else
                lodLevel = AudioLODLevel.Far;

            return lodLevel;
        }

        /// <summary>
        /// Looks the reference up without checking; callers run CheckClip first, otherwise the
        /// dictionary indexer throws.
        /// </summary>
        public AudioClip GetSingleClip(AudioPartition groupPartition, int id)
        {
            AudioReference audioReference = _audioFactory.ReferenceDictionary[groupPartition][id];

            if (audioReference is AudioReferenceSingle audioReferenceSingle)
                return audioReferenceSingle.Clip;

            // Any reference that is not AudioReferenceSingle is cast to AudioReferenceRandom, and
            // the cast throws for any other kind.
            return ((AudioReferenceRandom)audioReference).Clip;
        }

        public AudioClip GetLODClip(AudioPartition groupPartition, int id, AudioLODLevel lodLevel)
        {
            // Non-LOD references fall back to GetSingleClip, so Full3D sources can also play plain
            // clips.
            if (_audioFactory.ReferenceDictionary[groupPartition][id] is not AudioReferenceLODed lodReference)
                return GetSingleClip(groupPartition, id);

            switch (lodLevel)
            {
                case AudioLODLevel.Interior:
                    return lodReference.Interior;
                case AudioLODLevel.Close:
                    return lodReference.Close;
                case AudioLODLevel.Distant:
                    return lodReference.Distant;
                case AudioLODLevel.Far:
                    return lodReference.Far;
            }

            // Reached only for an enum value outside the four bands, giving a null clip.
            return null;
        }

        /// <summary>
        /// Checks both dictionary levels so the play methods can return silently for unknown
        /// partitions or ids.
        /// </summary>
        public bool CheckClip(AudioPartition groupPartition, int id)
        {
            return _audioFactory.ReferenceDictionary.ContainsKey(groupPartition) &&
                   _audioFactory.ReferenceDictionary[groupPartition].ContainsKey(id);
        }

        /// <summary>
        /// Drives an exposed mixer parameter from its current value to value over time seconds. A
        /// time of exactly 0 sets it at once and calls callback synchronously; otherwise a
        /// LitMotion tween writes each step, and its cancel handler sets the target value so the
        /// parameter is not left midway.
        /// </summary>
        public async UniTask ApplyParameter(string effectName, float value, float time, Action callback = null,
            CancellationTokenSource cts = null)
        {
            _mixer.GetFloat(effectName, out float startValue);

            if (time == 0)
            {
                _mixer.SetFloat(effectName, value);
                callback?.Invoke();
            }
            else
            {
                // Only a supplied cts makes the tween cancellable from outside; both branches
                // otherwise build the same motion.
                if (cts != null)
                    await LMotion.Create(startValue, value, time)
                        .WithOnComplete(callback)
                        .WithOnCancel(() => _mixer.SetFloat(effectName, value))
                        .Bind(x => _mixer.SetFloat(effectName, x))
                        .ToUniTask(cts.Token);
                else
                    await LMotion.Create(startValue, value, time)
                        .WithOnComplete(callback)
                        .WithOnCancel(() => _mixer.SetFloat(effectName, value))
                        .Bind(x => _mixer.SetFloat(effectName, x))
                        .ToUniTask();
            }
        }

        /// <summary>
        /// Fades a mixer group's volume, with value as a linear gain converted to decibels by
        /// 20·log10: 1 gives 0 dB, 0.5 about -6 dB, and 0 is replaced by 0.001, giving -60 dB,
        /// because log10(0) is negative infinity.
        /// </summary>
        public async UniTask ChangeGroupVolume(AudioGroupType groupType, float value, float time,
            Action callback = null, CancellationTokenSource cts = null)
        {
            // Cancelling the running tween for this group triggers its cancel handler, which sets
            // that tween's own target value.
            if (_volumeCancellationSources.ContainsKey(groupType))
                _volumeCancellationSources[groupType].Cancel();
            
            // A caller's cts is stored in place of a new one, so a later call for the same group
            // can cancel it too.
            _volumeCancellationSources[groupType] = cts ?? new CancellationTokenSource();
            // The exposed parameter is looked up by the mixer group's name, so the mixer must
            // expose the group volume under that same name.
            await ApplyParameter(_audioMixerGroups[groupType].name, 
                Mathf.Log10(value == 0 ? 0.001f : value) * 20, time, 
                callback, _volumeCancellationSources[groupType]);
        }
    }
}
