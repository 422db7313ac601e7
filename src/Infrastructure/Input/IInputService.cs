/*
 * Enables or disables whole action maps and adds or removes the performed and cancelled callbacks
 * of a single action. Maps and actions are passed as int ids, so callers cast their enums.
 * Unbinding is given the same handler that was bound, as TestingState does.
 */
using System;
using UnityEngine.InputSystem;

namespace Code.Infrastructure.Input
{
    public interface IInputService
    {
        void EnableMap(ActionMappings actionMap);
        void DisableMap(ActionMappings actionMap);
        void BindActionPerformed(int mapId, int actionId, Action<InputAction.CallbackContext> action);
        void BindActionCancelled(int mapId, int actionId, Action<InputAction.CallbackContext> action);
        void UnbindActionPerformed(int mapId, int actionId, Action<InputAction.CallbackContext> action);
        void UnbindActionCancelled(int mapId, int actionId, Action<InputAction.CallbackContext> action);
    }
}
