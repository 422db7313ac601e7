/*
 * Marker shown during move decisions: Toggle shows or hides it and clears locked, and MoveMarker
 * moves it unless locked is set.
 */
using UnityEngine;

namespace Code.OfficeGame.BattleMode.Actions.Player
{
    public class PlayerDecisionMarker : MonoBehaviour
    {
        public bool locked;
        
        public void Toggle(bool onOff)
        {
            locked = false;
            gameObject.SetActive(onOff);
        }
        
        public void MoveMarker(Vector3 position)
        {
            if (locked) return;
            
            transform.position = position;
        }
        
    }
}
