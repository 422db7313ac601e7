/*
 * Config asset whose InputActionAsset InputService loads and then accesses by map and action
 * index.
 */
using Code.Infrastructure.Generators;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Code.Infrastructure.Input
{
    [CreateAssetMenu(fileName = "InputService", menuName = "Configs/InputService")]
    [Config("Configs/InputService")]
    public class InputServiceConfig : ScriptableObject
    {
        public InputActionAsset inputActionAsset;
    }
}
