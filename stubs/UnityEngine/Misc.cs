// Stand-in for UnityEngine's small services: Time, Debug (prints to the console), Cursor, Random,
// LayerMask (a layer name gets the next free index on first use), Resources (a registry the host
// fills), EntityId and the serialization attributes.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime { get; private set; }
        /// <summary>
        /// This is the same as deltaTime because there is no timeScale here, while in Unity the two
        /// differ when timeScale is not 1.
        /// </summary>
        public static float unscaledDeltaTime => deltaTime;
        /// <summary>
        /// This is fixed and read-only here, while Unity's fixedDeltaTime defaults to 0.02 but can
        /// be set.
        /// </summary>
        public static float fixedDeltaTime => 0.02f;
        internal static int frameCount { get; private set; }

        internal static void Advance(float delta)
        {
            deltaTime = delta;
            frameCount++;
        }

        internal static void Reset()
        {
            deltaTime = 0f;
            frameCount = 0;
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogError(object message) => Console.WriteLine($"Error: {message}");
        public static void LogException(Exception exception) => Console.WriteLine($"Exception: {exception}");
    }

    public enum CursorLockMode
    {
        None, Locked, Confined
    }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
    }

    public static class Random
    {
        private static readonly System.Random Generator = new();

        /// <summary>Integer range: max is exclusive, as in Unity.</summary>
        public static int Range(int minInclusive, int maxExclusive) => Generator.Next(minInclusive, maxExclusive);
    }

    public struct LayerMask
    {
        private static readonly List<string> Layers = new() { "Default" };

        public int value;

        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new() { value = value };

        public static int NameToLayer(string layerName)
        {
            // An unknown name is added and gets the next index here, while Unity returns -1 for a
            // layer name that is not defined.
            if (!Layers.Contains(layerName))
                Layers.Add(layerName);
            return Layers.IndexOf(layerName);
        }

        public static int GetMask(params string[] layerNames) =>
            layerNames.Aggregate(0, (mask, name) => mask | (1 << NameToLayer(name)));

        internal static void Reset() => Layers.RemoveRange(1, Layers.Count - 1);
    }

    public static class Resources
    {
        private static readonly Dictionary<string, Object> Registry = new();

        /// <summary>Host side: puts an asset where Resources.Load finds it.</summary>
        public static void Register(string path, Object asset) => Registry[path] = asset;

        public static T Load<T>(string path) where T : Object => Registry.GetValueOrDefault(path) as T;

        internal static void Reset() => Registry.Clear();
    }

    public readonly struct EntityId : IEquatable<EntityId>
    {
        private readonly int _id;

        public EntityId(int id) => _id = id;

        public bool Equals(EntityId other) => _id == other._id;
        public override bool Equals(object obj) => obj is EntityId other && Equals(other);
        public override int GetHashCode() => _id;
        public override string ToString() => _id.ToString();
    }

    public class Rigidbody : Component
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string fileName { get; set; }
        public string menuName { get; set; }
    }
}
