/*
 * Movement vector and look rotation passed as inputs to an AI-driven character.
 */
using UnityEngine;

namespace Code.Game.Gameplay.Player
{
    public struct AICharacterInputs
    {
        public Vector3 MoveVector;
        public Quaternion Look;
    }
}
