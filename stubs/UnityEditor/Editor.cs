// Stand-in for the Unity editor's parts that src/ uses: [InitializeOnLoad], SceneAsset, AssetDatabase
// (a registry the host fills, as the editor's asset files would) and the play-mode start scene.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace UnityEditor
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class InitializeOnLoadAttribute : Attribute
    {
    }

    /// <summary>A scene asset: the host supplies the builder that makes its content.</summary>
    public class SceneAsset : UnityEngine.Object
    {
        internal readonly Action Build;

        public SceneAsset(string name, Action build)
        {
            this.name = name;
            Build = build;
        }
    }

    public static class AssetDatabase
    {
        private static readonly Dictionary<string, UnityEngine.Object> Assets = new();

        /// <summary>Host side: puts an asset at a project path.</summary>
        public static void Register(string path, UnityEngine.Object asset) => Assets[path] = asset;

        public static T LoadAssetAtPath<T>(string assetPath) where T : UnityEngine.Object => Assets.GetValueOrDefault(assetPath) as T;

        internal static void Reset() => Assets.Clear();
    }

    public static class EditorApplication
    {
        /// <summary>Host side: enters play mode by loading the play-mode start scene.</summary>
        public static Scene EnterPlaymode()
        {
            SceneAsset start = SceneManagement.EditorSceneManager.playModeStartScene;
            return SceneManager.Load(start.name, start.Build);
        }
    }
}

namespace UnityEditor.SceneManagement
{
    public static class EditorSceneManager
    {
        public static SceneAsset playModeStartScene { get; set; }
    }
}
