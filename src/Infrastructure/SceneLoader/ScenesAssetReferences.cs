/*
 * Empty ScriptableObject with a create-menu entry. It holds no fields or behaviour.
 */
using Cysharp.Threading.Tasks;
using R3;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Code.Infrastructure.SceneLoader
{
    [CreateAssetMenu(fileName = "ScenesAssetReferences", menuName = "Configs/ScenesAssetReferences")]
    public class ScenesAssetReferences : ScriptableObject
    {
    }
}
