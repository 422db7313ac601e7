// Stand-in for the Kinematic Character Controller asset's system: it keeps the enabled motors and
// movers, and simulates them each FixedUpdate while Settings.AutoSimulation is on, or when called.
using System.Collections.Generic;
using UnityEngine;

namespace KinematicCharacterController
{
    public class CharacterSystemSettings : ScriptableObject
    {
        public bool AutoSimulation = true;
        public bool Interpolate = true;
    }

    public class PhysicsMover : MonoBehaviour
    {
    }

    public class KinematicCharacterSystem : MonoBehaviour
    {
        private static KinematicCharacterSystem _instance;

        public static CharacterSystemSettings Settings { get; private set; }
        public static List<KinematicCharacterMotor> CharacterMotors { get; } = new();
        public static List<PhysicsMover> PhysicsMovers { get; } = new();

        public static void EnsureCreation()
        {
            if (_instance)
                return;
            var systemObject = new GameObject("KinematicCharacterSystem");
            DontDestroyOnLoad(systemObject);
            Settings = ScriptableObject.CreateInstance<CharacterSystemSettings>();
            _instance = systemObject.AddComponent<KinematicCharacterSystem>();
        }

        /// <summary>
        /// The movers argument is ignored here, while the asset's Simulate also moves each
        /// PhysicsMover.
        /// </summary>
        public static void Simulate(float deltaTime, List<KinematicCharacterMotor> motors, List<PhysicsMover> movers)
        {
            foreach (KinematicCharacterMotor motor in motors)
                motor.ProbeGround(deltaTime);
            foreach (KinematicCharacterMotor motor in motors)
            {
                motor.Move(deltaTime);
                motor.transform.SetPositionAndRotation(motor.TransientPosition, motor.TransientRotation);
            }
        }

        private void FixedUpdate()
        {
            // Interpolate is never read here; the asset interpolates poses between steps when it
            // is on.
            if (Settings.AutoSimulation)
                Simulate(Time.fixedDeltaTime, CharacterMotors, PhysicsMovers);
        }
    }
}
