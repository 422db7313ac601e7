/*
 * Setup for the UI factory: loads its configs and assigns its canvas and that canvas's camera.
 */
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace Code.Infrastructure.UI
{
    public interface IUIFactoryInitializer
    {
        UniTask LoadConfigs();
        void SetCanvas(Canvas canvas);
        void SetCanvasCamera(UnityEngine.Camera camera);
    }
}
