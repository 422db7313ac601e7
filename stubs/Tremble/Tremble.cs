// Stand-in for the TinyGoose Tremble map importer (an editor host that cannot be had here): the entity
// attributes, Worldspawn, MapProcessorBase, IOnImportFromMapEntity, MapBsp and BspEntity, and an
// import call that, for a map the host has built, runs every MapProcessorBase subclass (world spawn
// first, then each brush) and then OnImportFromMapEntity on each entity.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace TinyGoose.Tremble
{
    public enum BrushType
    {
        Solid, Trigger
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PrefabEntityAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PointEntityAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BrushEntityAttribute : Attribute
    {
        public BrushEntityAttribute(string name = null, string category = null, BrushType type = BrushType.Solid)
        {
        }
    }

    public class Worldspawn : MonoBehaviour
    {
    }

    public interface IOnImportFromMapEntity
    {
        void OnImportFromMapEntity(MapBsp mapBsp, BspEntity entity);
    }

    public class BspEntity
    {
        private readonly string _classname;

        public BspEntity(string classname, GameObject gameObject, bool isBrush)
        {
            _classname = classname;
            GameObject = gameObject;
            IsBrush = isBrush;
        }

        internal GameObject GameObject { get; }
        internal bool IsBrush { get; }

        public string GetClassname() => _classname;
    }

    /// <summary>A map as the host built it: the world spawn object and the entities placed in it.</summary>
    public class MapBsp
    {
        private readonly List<BspEntity> _entities = new();

        public MapBsp(GameObject worldspawn) => _entities.Add(new BspEntity("worldspawn", worldspawn, false));

        public void AddEntity(string classname, GameObject gameObject, bool isBrush) =>
            _entities.Add(new BspEntity(classname, gameObject, isBrush));

        public void Import()
        {
            BspEntity worldspawn = _entities[0];
            foreach (MapProcessorBase processor in AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => a.GetTypes())
                         .Where(t => t.IsSubclassOf(typeof(MapProcessorBase)) && !t.IsAbstract)
                         .Select(t => (MapProcessorBase)Activator.CreateInstance(t)))
            {
                processor.ProcessWorldSpawnProperties(this, worldspawn, worldspawn.GameObject);
                foreach (BspEntity brush in _entities.Where(e => e.IsBrush))
                    processor.ProcessBrushEntity(this, brush, brush.GameObject);
            }

            foreach (BspEntity entity in _entities)
                foreach (IOnImportFromMapEntity component in entity.GameObject.GetComponents<IOnImportFromMapEntity>())
                    component.OnImportFromMapEntity(this, entity);
        }
    }

    public abstract class MapProcessorBase
    {
        public virtual void ProcessWorldSpawnProperties(MapBsp mapBsp, BspEntity entity, GameObject rootGameObject)
        {
        }

        public virtual void ProcessBrushEntity(MapBsp mapBsp, BspEntity entity, GameObject brush)
        {
        }
    }
}
