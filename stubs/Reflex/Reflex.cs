// Stand-in for the Reflex dependency injection library: container builder and container with
// singletons (eager or lazy), constructor injection and [Inject] fields, properties and methods.
// When a scene loads, a container is built for it (the root container as parent; the first scene's
// container becomes the root) and the scene's objects are injected from it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Reflex.Attributes;
using Reflex.Enums;
using Reflex.Injectors;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Reflex.Enums
{
    /// <summary>
    /// Only Singleton exists in this stub, so every registration is built at most once; Reflex's
    /// Lifetime also has Transient and Scoped.
    /// </summary>
    public enum Lifetime
    {
        Singleton
    }

    public enum Resolution
    {
        Lazy, Eager
    }
}

namespace Reflex.Attributes
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Method)]
    public sealed class InjectAttribute : Attribute
    {
    }
}

namespace Reflex.Core
{
    public interface IInstaller
    {
        void InstallBindings(ContainerBuilder containerBuilder);
    }

    internal sealed class Registration
    {
        public Type Concrete;
        public Type[] Contracts;
        public bool Eager;
        public object Instance;
    }

    public class ContainerBuilder
    {
        internal readonly List<Registration> Registrations = new();
        internal Container Parent;

        public event Action<Container> OnContainerBuilt;

        public ContainerBuilder RegisterType(Type type, Lifetime lifetime, Resolution resolution) =>
            RegisterType(type, new[] { type }, lifetime, resolution);

        public ContainerBuilder RegisterType(Type type, Type[] contracts, Lifetime lifetime, Resolution resolution)
        {
            Registrations.Add(new Registration { Concrete = type, Contracts = contracts, Eager = resolution == Resolution.Eager });
            return this;
        }

        public ContainerBuilder RegisterValue(object value) => RegisterValue(value, new[] { value.GetType() });

        public ContainerBuilder RegisterValue(object value, Type[] contracts)
        {
            Registrations.Add(new Registration { Concrete = value.GetType(), Contracts = contracts, Instance = value });
            return this;
        }

        /// <summary>
        /// Build is internal here, so only scene loading builds containers; Reflex's
        /// ContainerBuilder.Build is public.
        /// </summary>
        internal Container Build()
        {
            var container = new Container(Parent, Registrations);
            foreach (Registration registration in Registrations.Where(r => r.Eager))
                container.Resolve(registration.Contracts[0]);
            OnContainerBuilt?.Invoke(container);
            return container;
        }
    }

    /// <summary>
    /// This Container has no Dispose, unlike Reflex's Container, which implements IDisposable.
    /// </summary>
    public class Container
    {
        private readonly Container _parent;
        private readonly Dictionary<Type, Registration> _registrations = new();

        internal Container(Container parent, IEnumerable<Registration> registrations)
        {
            _parent = parent;
            RootContainer ??= this;
            foreach (Registration registration in registrations)
                foreach (Type contract in registration.Contracts)
                    _registrations[contract] = registration;
        }

        public static Container RootContainer { get; private set; }

        public T Resolve<T>() => (T)Resolve(typeof(T));

        public object Resolve(Type contract)
        {
            if (_registrations.TryGetValue(contract, out Registration registration))
                return registration.Instance ??= ConstructorInjector.Construct(registration.Concrete, this);
            return _parent != null
                ? _parent.Resolve(contract)
                : throw new InvalidOperationException($"Unknown contract: {contract.Name}");
        }

        internal static void Reset()
        {
            RootContainer = null;
            ContainerScope.Reset();
        }
    }

    public static class ContainerScope
    {
        public static event Action<Scene, ContainerBuilder> OnSceneContainerBuilding;

        internal static void BuildSceneContainer(Scene scene)
        {
            var builder = new ContainerBuilder { Parent = Container.RootContainer };
            OnSceneContainerBuilding?.Invoke(scene, builder);
            GameObject[] roots = scene.GetRootGameObjects();
            foreach (IInstaller installer in roots.SelectMany(r => r.Hierarchy()).SelectMany(go => go.GetComponents<IInstaller>()))
                installer.InstallBindings(builder);
            Container container = builder.Build();
            foreach (GameObject root in roots)
                GameObjectInjector.InjectRecursive(root, container);
        }

        internal static void Reset() => OnSceneContainerBuilding = null;
    }
}

namespace Reflex.Injectors
{
    using Reflex.Core;

    public static class GameObjectInjector
    {
        public static void InjectRecursive(GameObject gameObject, Container container)
        {
            foreach (MonoBehaviour behaviour in gameObject.Hierarchy().SelectMany(go => go.GetComponents<MonoBehaviour>()))
                AttributeInjector.Inject(behaviour, container);
        }

        public static void InjectRecursiveMany(List<GameObject> gameObjects, Container container) =>
            gameObjects.ForEach(go => InjectRecursive(go, container));
    }

    public static class ConstructorInjector
    {
        public static object Construct(Type concrete, Container container)
        {
            ConstructorInfo constructor = concrete.GetConstructors().OrderByDescending(c => c.GetParameters().Length).First();
            object instance = constructor.Invoke(constructor.GetParameters().Select(p => container.Resolve(p.ParameterType)).ToArray());
            AttributeInjector.Inject(instance, container);
            return instance;
        }
    }

    internal static class AttributeInjector
    {
        private const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        public static void Inject(object target, Container container)
        {
            for (Type type = target.GetType(); type != null && type != typeof(object); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(Members).Where(f => f.IsDefined(typeof(InjectAttribute))))
                    field.SetValue(target, container.Resolve(field.FieldType));
                foreach (PropertyInfo property in type.GetProperties(Members).Where(p => p.IsDefined(typeof(InjectAttribute))))
                    property.SetValue(target, container.Resolve(property.PropertyType));
                foreach (MethodInfo method in type.GetMethods(Members).Where(m => m.IsDefined(typeof(InjectAttribute))))
                    method.Invoke(target, method.GetParameters().Select(p => container.Resolve(p.ParameterType)).ToArray());
            }
        }
    }
}
