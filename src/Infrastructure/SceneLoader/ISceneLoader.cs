/*
 * Loads a scene by id with a load mode and an activation flag. Optional callbacks can add
 * registrations or override the parent of the scene's container builder. Scenes can also be
 * fetched and unloaded by id.
 */
using System;
using Cysharp.Threading.Tasks;
using Reflex.Core;
using UnityEngine.SceneManagement;

namespace Code.Infrastructure.SceneLoader
{
    public interface ISceneLoader
    {
        UniTask LoadSceneAsync(SceneId id, LoadSceneMode loadMode, bool setActive, Action<Scene, ContainerBuilder> extraInstall = null, Action<Scene, ContainerBuilder> overrideParent = null);
        Scene GetScene(SceneId id);
        UniTask UnloadSceneAsync(SceneId id);
    }
}
