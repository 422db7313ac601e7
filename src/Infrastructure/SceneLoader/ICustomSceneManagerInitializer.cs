/*
 * Separate initialization interface for loading the scene manager's configs asynchronously.
 */
using Cysharp.Threading.Tasks;

namespace Code.Infrastructure.SceneLoader
{
    public interface ICustomSceneManagerInitializer
    {
        UniTask LoadConfigs();
    }
}
