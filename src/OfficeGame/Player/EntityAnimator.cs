/*
 * Feeds the entity's animator each frame with the motor's speed along its facing, as the
 * VelocityForward parameter that the animations (and HoloCop's snapshot) read.
 */
using KinematicCharacterController;
using UnityEngine;

namespace Code.OfficeGame.Player
{
    public class EntityAnimator : MonoBehaviour
    {
        private static readonly int VelocityForward = Animator.StringToHash("VelocityForward");

        public Animator Animator;

        [SerializeField] private KinematicCharacterMotor motor;

        private void Update()
        {
            Animator.SetFloat(VelocityForward, Vector3.Dot(motor.Velocity, motor.CharacterForward));
        }
    }
}
