// Stand-in for Unity's Input System: an asset of maps and actions; performed/canceled are raised
// only while the action's map is enabled. The host drives actions with Hold, Release and Press,
// which are queued and raised at the start of the next frame.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.InputSystem
{
    public class InputActionAsset : ScriptableObject
    {
        private readonly List<InputActionMap> _maps = new();

        public IReadOnlyList<InputActionMap> actionMaps => _maps;

        /// <summary>Host side: adds a map with these actions, in this order.</summary>
        public InputActionMap AddActionMap(string name, params string[] actionNames)
        {
            var map = new InputActionMap(name, actionNames);
            _maps.Add(map);
            return map;
        }

        public InputAction FindAction(string actionNameOrId)
        {
            string[] parts = actionNameOrId.Split('/');
            return parts.Length != 2 ? null : _maps.FirstOrDefault(m => m.name == parts[0])?.actions.FirstOrDefault(a => a.name == parts[1]);
        }
    }

    public sealed class InputActionMap
    {
        internal InputActionMap(string name, IEnumerable<string> actionNames)
        {
            this.name = name;
            actions = actionNames.Select(a => new InputAction(a, this)).ToList();
        }

        public string name { get; }
        public IReadOnlyList<InputAction> actions { get; }
        public bool enabled { get; private set; }

        public void Enable() => enabled = true;
        public void Disable() => enabled = false;
    }

    public sealed class InputAction
    {
        private readonly InputActionMap _map;

        internal InputAction(string name, InputActionMap map)
        {
            this.name = name;
            _map = map;
        }

        public string name { get; }

        public event Action<CallbackContext> performed;
        public event Action<CallbackContext> canceled;

        /// <summary>Host side: the control is actuated with this value (1 for a button) and stays so.</summary>
        public void Hold(object value = null) => EngineLoop.QueueInput(() => Raise(performed, value ?? 1f));

        /// <summary>Host side: the control goes back to rest.</summary>
        public void Release() => EngineLoop.QueueInput(() => Raise(canceled, null));

        /// <summary>Host side: a button press and release.</summary>
        public void Press()
        {
            Hold();
            Release();
        }

        private void Raise(Action<CallbackContext> handlers, object value)
        {
            if (_map.enabled)
                handlers?.Invoke(new CallbackContext { value = value });
        }

        public struct CallbackContext
        {
            internal object value;

            public TValue ReadValue<TValue>() where TValue : struct => value is TValue v ? v : default;
        }
    }
}
