/*
 * Observable map from scene id to that scene's Reflex container; callers watch it for additions.
 */
using ObservableCollections;
using Reflex.Core;

namespace Code.Infrastructure.SceneLoader
{
    public interface ISceneContainerManager
    {
        ObservableDictionary<SceneId, Container> ScenesContainers { get; }
    }
}
