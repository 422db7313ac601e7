/*
 * Loads UI panels by type onto the gameplay canvas or the main canvas, optionally under a parent
 * transform.
 */
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace Code.Infrastructure.UI
{
    public interface IUIFactory
    {
        Canvas GameplayCanvas { get; }
        Canvas Canvas { get; }
        UniTask<UIPanel> LoadPanel(UIPanelType panelType, bool gameplayCanvas, Transform parent = null);
    }
}
