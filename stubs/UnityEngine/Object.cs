// Stand-in for UnityEngine's object model: Object (with Unity's fake null), GameObject, Component,
// Behaviour, MonoBehaviour (messages called by reflection from EngineLoop), ScriptableObject and
// Transform.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class Object
    {
        private static int _nextId;
        [NonSerialized] private readonly int _id = ++_nextId;
        [NonSerialized] internal bool destroyed;
        [NonSerialized] private string _name;

        public virtual string name { get => _name; set => _name = value; }

        public EntityId GetEntityId() => new(_id);

        public static implicit operator bool(Object o) => o is not null && !o.destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = !a, bNull = !b;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object obj) => obj is Object o && this == o;
        public override int GetHashCode() => _id;
        public override string ToString() => name;

        public static T Instantiate<T>(T original) where T : Object => Instantiate(original, null);

        /// <summary>Clones the GameObject hierarchy of original (a GameObject or a component of one).</summary>
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            // Only a GameObject or a component gets past this cast, while Unity's Instantiate also
            // clones a ScriptableObject, which throws InvalidCastException here.
            GameObject source = original as GameObject ?? ((Component)(Object)original).gameObject;
            var map = Cloner.Clone(source, parent);
            return (T)map[original];
        }

        public static void Destroy(Object obj) => EngineLoop.DestroyAtEndOfFrame(obj);

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? ((Component)target).gameObject;
            go.transform.root.gameObject.ownScene = SceneManager.DontDestroyOnLoadScene;
        }

        public static T FindAnyObjectByType<T>() where T : Object => FindObjectsByType<T>().FirstOrDefault();

        /// <summary>
        /// Only components are searched, so T = GameObject gives an empty array here, while Unity
        /// returns the GameObjects.
        /// </summary>
        public static T[] FindObjectsByType<T>() where T : Object =>
            EngineLoop.LiveObjects.Where(go => go.activeInHierarchy)
                .SelectMany(go => go.components.OfType<T>())
                .ToArray();
    }

    public class Component : Object
    {
        [NonSerialized] internal GameObject owner;
        [NonSerialized] internal bool awoken, started;

        public GameObject gameObject => owner;
        public Transform transform => owner.transform;
        public override string name { get => owner.name; set => owner.name = value; }

        public T GetComponent<T>() => owner.GetComponent<T>();
        public bool TryGetComponent<T>(out T component) => owner.TryGetComponent(out component);
        public T GetComponentInChildren<T>() => owner.GetComponentInChildren<T>();
        public T GetComponentInParent<T>() => owner.GetComponentInParent<T>();
        public T[] GetComponents<T>() => owner.GetComponents<T>();
    }

    public class Behaviour : Component
    {
        [SerializeField] private bool _enabled = true;

        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value)
                    return;
                _enabled = value;
                if (awoken && owner.activeInHierarchy)
                    EngineLoop.Send(this, value ? "OnEnable" : "OnDisable");
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            var instance = (T)Activator.CreateInstance(typeof(T), true);
            // This names the instance after its type and sends no Awake or OnEnable, while in
            // Unity a new instance's name is empty and Awake and OnEnable run during
            // CreateInstance.
            instance.name = typeof(T).Name;
            return instance;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new();
        internal Scene ownScene;
        internal bool isAsset;
        private bool _activeSelf = true;

        public int layer;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (Type component in components)
                AddComponent(component);
        }

        public GameObject(string name)
        {
            this.name = name;
            isAsset = EngineLoop.BuildingAssets;
            ownScene = isAsset ? default : SceneManager.SceneForNewObjects;
            transform = new Transform();
            AttachComponent(transform);
            if (!isAsset)
                EngineLoop.LiveObjects.Add(this);
        }

        public Transform transform { get; }
        public Scene scene => transform.root.gameObject.ownScene;
        public bool activeSelf => _activeSelf;
        public bool activeInHierarchy => _activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        internal bool IsLive => !isAsset && !destroyed;

        public void SetActive(bool value)
        {
            if (_activeSelf == value)
                return;
            List<GameObject> wereActive = IsLive ? Hierarchy().Where(g => g.activeInHierarchy).ToList() : null;
            _activeSelf = value;
            if (wereActive == null || EngineLoop.DeferAwake)
                return;
            if (value)
                foreach (GameObject go in Hierarchy().Where(g => g.activeInHierarchy))
                    EngineLoop.Activate(go);
            else
                foreach (GameObject go in wereActive)
                    foreach (Behaviour b in go.components.OfType<Behaviour>().Where(b => b.enabled))
                        EngineLoop.Send(b, "OnDisable");
        }

        internal IEnumerable<GameObject> Hierarchy()
        {
            yield return this;
            foreach (Transform child in transform.children.ToList())
                foreach (GameObject go in child.gameObject.Hierarchy())
                    yield return go;
        }

        internal void AttachComponent(Component component)
        {
            component.owner = this;
            components.Add(component);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type, true);
            AttachComponent(component);
            if (IsLive && !EngineLoop.DeferAwake && activeInHierarchy)
                EngineLoop.Awaken(component);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T[] GetComponents<T>() => components.OfType<T>().ToArray();

        public T GetComponentInChildren<T>() =>
            Hierarchy().Where(go => go.activeInHierarchy).SelectMany(go => go.components.OfType<T>()).FirstOrDefault();

        public T GetComponentInParent<T>()
        {
            // This walks every ancestor, active or not, while Unity's GetComponentInParent without
            // includeInactive skips inactive GameObjects.
            for (Transform t = transform; t != null; t = t.parent)
                if (t.gameObject.TryGetComponent(out T found))
                    return found;
            return default;
        }
    }

    public class Transform : Component
    {
        [NonSerialized] internal readonly List<Transform> children = new();
        [NonSerialized] private Transform _parent;

        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform parent => _parent;

        public Transform root => _parent == null ? this : _parent.root;

        public Vector3 position
        {
            get => _parent == null ? localPosition : _parent.TransformPoint(localPosition);
            set => localPosition = _parent == null ? value : _parent.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => _parent == null ? localRotation : _parent.rotation * localRotation;
            set => localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value;
        }

        public Vector3 lossyScale => _parent == null ? localScale : Vector3.Scale(_parent.lossyScale, localScale);
        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 right => rotation * Vector3.right;

        public Vector3 TransformPoint(Vector3 point) => position + rotation * Vector3.Scale(lossyScale, point);

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 local = Quaternion.Inverse(rotation) * (point - position);
            Vector3 s = lossyScale;
            return new Vector3(local.x / s.x, local.y / s.y, local.z / s.z);
        }

        public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
        {
            this.position = position;
            this.rotation = rotation;
        }

        public void SetParent(Transform newParent) => SetParent(newParent, true);

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            Scene formerScene = gameObject.scene;
            _parent?.children.Remove(this);
            _parent = newParent;
            _parent?.children.Add(this);
            if (_parent == null)
                gameObject.ownScene = formerScene;
            // Only position and rotation are kept here, while Unity with worldPositionStays also
            // adjusts localScale so the world scale stays the same.
            if (worldPositionStays)
                SetPositionAndRotation(worldPosition, worldRotation);
        }
    }

    /// <summary>Copies a GameObject hierarchy the way Instantiate does: serialized fields are copied and
    /// references into the copied hierarchy are pointed at the copies.</summary>
    internal static class Cloner
    {
        public static Dictionary<object, object> Clone(GameObject source, Transform parent)
        {
            var map = new Dictionary<object, object>();
            var pairs = new List<(Component from, Component to)>();
            GameObject clone;
            using (EngineLoop.DeferAwakeScope())
            {
                clone = CreateCopies(source, map, pairs);
                foreach (var (from, to) in pairs)
                    CopyFields(from, to, map);
                if (parent != null)
                    clone.transform.SetParent(parent, false);
            }

            return map;
        }

        private static GameObject CreateCopies(GameObject source, Dictionary<object, object> map,
            List<(Component, Component)> pairs)
        {
            // Every copy keeps its source's name here, while Unity appends "(Clone)" to the name
            // of the root it instantiates.
            var copy = new GameObject(source.name) { layer = source.layer };
            if (!source.activeSelf)
                copy.SetActive(false);
            map[source] = copy;
            map[source.transform] = copy.transform;
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.localRotation = source.transform.localRotation;
            copy.transform.localScale = source.transform.localScale;
            foreach (Component component in source.components.Where(c => c is not Transform))
            {
                var created = (Component)Activator.CreateInstance(component.GetType(), true);
                copy.AttachComponent(created);
                map[component] = created;
                pairs.Add((component, created));
            }

            foreach (Transform child in source.transform.children)
                CreateCopies(child.gameObject, map, pairs).transform.SetParent(copy.transform, false);
            return copy;
        }

        private static void CopyFields(object from, object to, Dictionary<object, object> map)
        {
            for (Type type = from.GetType(); type != null && type != typeof(Object); type = type.BaseType)
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public |
                                                          BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (IsSerialized(field))
                        field.SetValue(to, CopyValue(field.GetValue(from), map));
        }

        private static bool IsSerialized(FieldInfo field) =>
            !field.IsInitOnly && !field.IsNotSerialized &&
            (field.IsPublic || field.IsDefined(typeof(SerializeField)));

        private static object CopyValue(object value, Dictionary<object, object> map)
        {
            switch (value)
            {
                case null:
                    return null;
                case Object o:
                    return map.TryGetValue(o, out object copy) ? copy : o;
                case string or Delegate:
                    return value;
                case Array array:
                    var newArray = Array.CreateInstance(array.GetType().GetElementType()!, array.Length);
                    for (int i = 0; i < array.Length; i++)
                        newArray.SetValue(CopyValue(array.GetValue(i), map), i);
                    return newArray;
                case IList list when value.GetType().IsGenericType:
                    var newList = (IList)Activator.CreateInstance(value.GetType());
                    foreach (object item in list)
                        newList.Add(CopyValue(item, map));
                    return newList;
            }

            Type type = value.GetType();
            // Objects of classes without [Serializable] are shared with the source by reference
            // here, while Unity does not serialize such fields, so its clone keeps what the field
            // initializer gave.
            if (type.IsPrimitive || type.IsEnum || (!type.IsValueType && !type.IsDefined(typeof(SerializableAttribute))))
                return value;
            if (type.IsValueType)
                return CopyStruct(value, map);
            object result = Activator.CreateInstance(type, true);
            CopyFields(value, result, map);
            return result;
        }

        private static object CopyStruct(object boxed, Dictionary<object, object> map)
        {
            object copy = boxed;
            foreach (FieldInfo field in boxed.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                field.SetValue(copy, CopyValue(field.GetValue(boxed), map));
            return copy;
        }
    }
}
