// Stand-in for Unity's built-in components: Animator (state hash and normalized time, one-second
// states, float parameters), AnimationClip, audio (a source plays a clip for its length; the mixer has
// named groups and exposed floats), ParticleSystem (particles live a fixed time), Camera, Canvas, the
// UI components, URP's camera data, Rendering.Volume and Pool.ObjectPool (a real pool).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Audio;
using UnityEngine.Events;

namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        public int shortNameHash;
        public float normalizedTime;
    }

    public class AnimationClip : Object
    {
    }

    public class Animator : Behaviour
    {
        private const float StateLength = 1f;

        [NonSerialized] private int _stateHash;
        [NonSerialized] private float _normalizedTime;
        private readonly Dictionary<int, float> _floats = new();

        public bool applyRootMotion;

        /// <summary>Stable across runs (FNV-1a), unlike string.GetHashCode.</summary>
        public static int StringToHash(string name)
        {
            unchecked
            {
                int hash = (int)2166136261;
                foreach (char c in name)
                    hash = (hash ^ c) * 16777619;
                return hash;
            }
        }

        public void Play(int stateNameHash, int layer, float normalizedTime)
        {
            _stateHash = stateNameHash;
            _normalizedTime = normalizedTime;
        }

        public void Update(float deltaTime) => _normalizedTime += deltaTime / StateLength;

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) =>
            new() { shortNameHash = _stateHash, normalizedTime = _normalizedTime };

        public float GetFloat(int id) => _floats.GetValueOrDefault(id);
        public void SetFloat(int id, float value) => _floats[id] = value;
    }

    public class AudioResource : Object
    {
    }

    public class AudioClip : AudioResource
    {
        public float length { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new() { name = name, length = (float)lengthSamples / frequency };
    }

    public class AudioSource : Behaviour
    {
        [NonSerialized] private float _remaining;

        public AudioResource resource;
        public AudioMixerGroup outputAudioMixerGroup;
        public float spatialBlend;

        public bool isPlaying => _remaining > 0f;

        public void Play() => _remaining = (resource as AudioClip)?.length ?? 0f;

        public void PlayOneShot(AudioClip clip)
        {
            if (clip)
                _remaining = Mathf.Max(_remaining, clip.length);
        }

        public void Stop() => _remaining = 0f;

        internal void Advance(float deltaTime) => _remaining = Mathf.Max(0f, _remaining - deltaTime);
    }

    public class AudioListener : Behaviour
    {
    }

    public class ParticleSystem : Component
    {
        private const float Lifetime = 1f;
        private const float EmissionRate = 10f;

        private readonly List<float> _ages = new();
        [NonSerialized] private bool _playing;
        [NonSerialized] private float _toEmit;

        public int particleCount => _ages.Count;

        public void Emit(int count)
        {
            for (int i = 0; i < count; i++)
                _ages.Add(0f);
        }

        public void Play() => _playing = true;
        public void Stop() => _playing = false;

        internal void Advance(float deltaTime)
        {
            for (int i = 0; i < _ages.Count; i++)
                _ages[i] += deltaTime;
            _ages.RemoveAll(age => age >= Lifetime);
            if (!_playing)
                return;
            _toEmit += EmissionRate * deltaTime;
            Emit((int)_toEmit);
            _toEmit -= (int)_toEmit;
        }
    }

    public enum CameraType
    {
        Game
    }

    public enum CameraClearFlags
    {
        Skybox
    }

    public class Camera : Behaviour
    {
        public CameraType cameraType;
        public bool orthographic;
        public float orthographicSize;
        public float fieldOfView;
        public float nearClipPlane;
        public float farClipPlane;
        public CameraClearFlags clearFlags;
        public Color backgroundColor;
    }

    public enum RenderMode
    {
        ScreenSpaceCamera
    }

    public class Canvas : Behaviour
    {
        public RenderMode renderMode;
        public int sortingOrder;
        public float planeDistance = 100f;
        public Camera worldCamera;
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object
    {
    }

    public class AudioMixer : Object
    {
        private readonly List<AudioMixerGroup> _groups;
        private readonly Dictionary<string, float> _exposed = new();

        /// <summary>Host side: a mixer with these groups, each group's volume exposed under its name at 0 dB.</summary>
        public AudioMixer(params string[] groupNames)
        {
            _groups = groupNames.Select(n => new AudioMixerGroup { name = n }).ToList();
            foreach (string groupName in groupNames)
                _exposed[groupName] = 0f;
        }

        public AudioMixerGroup[] FindMatchingGroups(string subPath) => _groups.Where(g => g.name == subPath).ToArray();

        public bool GetFloat(string name, out float value) => _exposed.TryGetValue(name, out value);

        public bool SetFloat(string name, float value)
        {
            if (!_exposed.ContainsKey(name))
                return false;
            _exposed[name] = value;
            return true;
        }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    [Serializable]
    public class UnityEvent
    {
        [NonSerialized] private UnityAction _listeners;

        public void AddListener(UnityAction call) => _listeners += call;
        public void Invoke() => _listeners?.Invoke();
    }
}

namespace UnityEngine.UI
{
    public class CanvasScaler : Behaviour
    {
        public enum ScaleMode
        {
            ScaleWithScreenSize
        }

        public ScaleMode uiScaleMode;
        public Vector2 referenceResolution;
    }

    public class GraphicRaycaster : Behaviour
    {
    }

    public class Button : Behaviour
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick = new();
    }

    public class Text : Behaviour
    {
        public string text;
    }
}

namespace UnityEngine.Rendering
{
    public class Volume : Behaviour
    {
    }
}

namespace UnityEngine.Rendering.Universal
{
    public class UniversalAdditionalCameraData : Behaviour
    {
        public bool renderPostProcessing;
        public bool renderShadows;
    }

    public static class CameraExtensions
    {
        public static UniversalAdditionalCameraData GetUniversalAdditionalCameraData(this Camera camera) =>
            camera.GetComponent<UniversalAdditionalCameraData>() ?? camera.gameObject.AddComponent<UniversalAdditionalCameraData>();
    }
}

namespace UnityEngine.Pool
{
    public interface IObjectPool<T> where T : class
    {
        T Get();
        void Release(T element);
        void Clear();
    }

    /// <summary>A real pool: released items are kept up to maxSize and handed out again; the rest are destroyed.</summary>
    public class ObjectPool<T> : IObjectPool<T> where T : class
    {
        private readonly Stack<T> _inactive = new();
        private readonly Func<T> _create;
        private readonly Action<T> _onGet, _onRelease, _onDestroy;
        private readonly bool _collectionCheck;
        private readonly int _maxSize;

        public ObjectPool(Func<T> createFunc, Action<T> onGet = null, Action<T> onRelease = null,
            Action<T> onDestroy = null, bool collectionCheck = true, int defaultCapacity = 10, int maxSize = 10000)
        {
            _create = createFunc;
            _onGet = onGet;
            _onRelease = onRelease;
            _onDestroy = onDestroy;
            _collectionCheck = collectionCheck;
            _maxSize = maxSize;
        }

        public T Get()
        {
            T element = _inactive.Count > 0 ? _inactive.Pop() : _create();
            _onGet?.Invoke(element);
            return element;
        }

        public void Release(T element)
        {
            if (_collectionCheck && _inactive.Contains(element))
                throw new InvalidOperationException($"{element} is already back in the pool.");
            _onRelease?.Invoke(element);
            if (_inactive.Count < _maxSize)
                _inactive.Push(element);
            else
                _onDestroy?.Invoke(element);
        }

        public void Clear()
        {
            foreach (T element in _inactive)
                _onDestroy?.Invoke(element);
            _inactive.Clear();
        }
    }
}
