// Stand-in for UnityEngine.SceneManagement: scenes are built by running a content builder that the
// host supplies (no scene files); loading one builds its Reflex container and injects its objects;
// unloading it destroys its objects.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single, Additive
    }

    public readonly struct Scene : IEquatable<Scene>
    {
        private readonly SceneData _data;

        internal Scene(SceneData data) => _data = data;
        internal SceneData Data => _data;

        public string name => _data?.Name;
        public bool isLoaded => _data is { Loaded: true };
        public bool IsValid() => _data != null;

        internal GameObject[] GetRootGameObjects()
        {
            Scene self = this;
            return EngineLoop.LiveObjects.Where(go => go.transform.parent == null && go.scene == self).ToArray();
        }

        public bool Equals(Scene other) => ReferenceEquals(_data, other._data);
        public override bool Equals(object obj) => obj is Scene other && Equals(other);
        public override int GetHashCode() => _data?.GetHashCode() ?? 0;
        public static bool operator ==(Scene a, Scene b) => a.Equals(b);
        public static bool operator !=(Scene a, Scene b) => !a.Equals(b);

        internal sealed class SceneData
        {
            public string Name;
            public bool Loaded = true;
        }
    }

    public static class SceneManager
    {
        private static readonly List<Scene> Loaded = new();
        private static Scene _active;
        private static Scene _building;

        internal static Scene DontDestroyOnLoadScene { get; private set; } = NewScene("DontDestroyOnLoad");
        internal static Scene SceneForNewObjects => _building.IsValid() ? _building : _active;

        public static Scene GetActiveScene() => _active;

        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.isLoaded)
                return false;
            _active = scene;
            return true;
        }

        /// <summary>Loads a scene now: runs its builder, wakes its objects, builds its container and injects them.</summary>
        internal static Scene Load(string sceneName, Action build)
        {
            // Scenes load at once, inside this call, and are always added beside those already
            // loaded; Unity's SceneManager.LoadScene finishes on the next frame, and in Single
            // mode it closes the other scenes.
            Scene scene = NewScene(sceneName);
            Loaded.Add(scene);
            if (!_active.IsValid())
                _active = scene;
            Scene outer = _building;
            _building = scene;
            using (EngineLoop.DeferAwakeScope())
            {
                try { build(); }
                finally { _building = outer; }
            }

            Reflex.Core.ContainerScope.BuildSceneContainer(scene);
            return scene;
        }

        internal static void Unload(Scene scene)
        {
            foreach (GameObject root in scene.GetRootGameObjects())
                EngineLoop.DestroyNow(root);
            Loaded.Remove(scene);
            scene.Data.Loaded = false;
            if (_active == scene)
                _active = Loaded.FirstOrDefault();
        }

        internal static void UnloadAll()
        {
            foreach (Scene scene in Loaded.ToList())
                Unload(scene);
        }

        internal static void Reset()
        {
            Loaded.Clear();
            _active = _building = default;
            DontDestroyOnLoadScene = NewScene("DontDestroyOnLoad");
        }

        private static Scene NewScene(string sceneName) => new(new Scene.SceneData { Name = sceneName });
    }
}
