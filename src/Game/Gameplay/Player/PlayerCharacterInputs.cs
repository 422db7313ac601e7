/*
 * Player input for one update: forward and right move axes plus the camera rotation.
 */
using UnityEngine;

namespace Code.Game.Gameplay.Player
{
    public struct PlayerCharacterInputs
    {
        public float MoveAxisForward;
        public float MoveAxisRight;
        public Quaternion CameraRotation;
    }
}
