/*
 * Rule-level tests, several of which skip the game boot. A state machine built from two recording
 * states checks the order of exit and enter when switches overlap. A bare character checks
 * MovementController's velocity and rotation math at a 0.02 tick. In the booted game, particle
 * pool release keys, audio clip choice by listener distance, and hit box windows are checked.
 */
using System.Collections.Generic;
using System.Linq;
using Code.Game.Gameplay.Player;
using Code.Infrastructure.App;
using Code.Infrastructure.Audio;
using Code.Infrastructure.Particles;
using Code.Infrastructure.StateMachine;
using Code.OfficeGame.BattleMode.HitBoxes;
using Cysharp.Threading.Tasks;
using KinematicCharacterController;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests
{
    public class StateMachineRuleTests : EngineTest
    {
        /// <summary>
        /// Records each enter and exit together with the machine's CurrentState and NextState at
        /// that moment.
        /// </summary>
        private class Recorder : BaseState<AppStates, AppStateMachineContext>
        {
            private readonly AppStates _state;
            private readonly List<string> _events;
            private readonly Machine _machine;

            public Recorder(AppStates state, List<string> events, Machine machine) : base(new AppStateMachineContext()) =>
                (_state, _events, _machine) = (state, events, machine);

            public override AppStates MyState => _state;

            public override UniTask EnterState()
            {
                _events.Add($"enter {_state} (current {_machine.CurrentState}, next {_machine.NextState})");
                // Yield makes the enter take a frame, so the second SwitchState arrives while the
                // first switch is still in progress.
                return UniTask.Yield();
            }

            public override UniTask ExitState()
            {
                _events.Add($"exit {_state} (next {_machine.NextState})");
                return UniTask.CompletedTask;
            }
        }

        private class Machine : AbstractStateMachine<AppStates, AppStateMachineContext>
        {
            public Machine(List<string> events) : base(new AppStateMachineContext())
            {
                States.Add(AppStates.Testing, new Recorder(AppStates.Testing, events, this));
                States.Add(AppStates.BattleState, new Recorder(AppStates.BattleState, events, this));
            }
        }

        [Fact]
        public void SwitchExitsTheCurrentStateBeforeEnteringTheNextOneAtATime()
        {
            var events = new List<string>();
            var machine = new Machine(events);
            machine.SwitchState(AppStates.Testing).Forget();
            machine.SwitchState(AppStates.BattleState).Forget();
            EngineLoop.Run(5);

            // The second switch waits for Testing's enter to finish before exiting it.
            // CurrentState still reads Testing during BattleState's enter, so it changes only
            // after the enter.
            Assert.Equal(new[]
            {
                "enter Testing (current Testing, next Testing)",
                "exit Testing (next BattleState)",
                "enter BattleState (current Testing, next BattleState)",
            }, events);
            Assert.Equal(AppStates.BattleState, machine.CurrentState);
            // NextState returns to its default once no switch is pending.
            Assert.Equal(default, machine.NextState);
        }
    }

    public class MovementRuleTests : EngineTest
    {
        private const float Tick = 0.02f;
        private readonly MovementController _controller;
        private readonly KinematicCharacterMotor _motor;

        public MovementRuleTests()
        {
            var character = new GameObject("Character");
            // The object stays inactive while components are added, so Motor is assigned before
            // the object is activated.
            character.SetActive(false);
            _motor = character.AddComponent<KinematicCharacterMotor>();
            _controller = character.AddComponent<MovementController>();
            _controller.Motor = _motor;
            character.SetActive(true);
            // Stable on flat ground, so tests start in the grounded branch.
            _motor.GroundingStatus = new CharacterTransientGroundingReport { IsStableOnGround = true, GroundNormal = Vector3.up };
        }

        private Vector3 Velocity(Vector3 start)
        {
            _controller.UpdateVelocity(ref start, Tick);
            return start;
        }

        private void Input(float forward, float right, Quaternion camera)
        {
            var inputs = new PlayerCharacterInputs { MoveAxisForward = forward, MoveAxisRight = right, CameraRotation = camera };
            _controller.SetInputs(ref inputs);
        }

        [Fact]
        public void GroundVelocityEasesTowardsTheTargetAndDiagonalsAreClamped()
        {
            Input(1, 0, Quaternion.identity);
            Vector3 v = Velocity(Vector3.zero);
            // Ground speed eases exponentially toward 3 with sharpness 15: 3 * (1 - e^-0.3) is
            // about 0.778 after one tick.
            Assert.Equal(3f * (1f - Mathf.Exp(-15f * Tick)), v.z, 4);

            Input(1, 1, Quaternion.identity);
            // Diagonal input (1,1) is clamped to the same length as straight input.
            Assert.Equal(Velocity(Vector3.zero).magnitude, v.magnitude, 4);
        }

        [Fact]
        public void AirInputIsCappedOnThePlaneWhileGravityAndDragStillApply()
        {
            // Default grounding means airborne.
            _motor.GroundingStatus = default;
            Input(0, 1, Quaternion.identity);
            // Right input tops 14.9 up to the 15 cap, and drag 1 / (1 + 0.1 * 0.02) scales it to
            // about 14.97. Gravity of 30 gives -0.6 before drag, about -0.599 after.
            Vector3 v = Velocity(new Vector3(14.9f, 0, 0));
            float drag = 1f / (1f + 0.1f * Tick);
            Assert.Equal(15f * drag, v.x, 3);
            Assert.Equal(-30f * Tick * drag, v.y, 3);

            // Speed already above the cap is not reduced by input; only drag applies, giving about
            // 19.96.
            Vector3 over = Velocity(new Vector3(20f, 0, 0));
            Assert.Equal(20f * drag, over.x, 3);
        }

        [Fact]
        public void OrientationFollowsTheCameraOrTheMovementAndKeepsFacingWithoutInput()
        {
            // By default the character turns toward the camera's yaw, here 90 degrees, so forward
            // gains +x.
            Input(0, 0, Quaternion.Euler(0, 90, 0));
            Quaternion rotation = Quaternion.identity;
            _controller.UpdateRotation(ref rotation, Tick);
            Assert.True((rotation * Vector3.forward).x > 0.1f);

            _controller.OrientationMethod = OrientationMethod.TowardsMovement;
            // TowardsMovement with no input keeps the current facing.
            Input(0, 0, Quaternion.Euler(0, 90, 0));
            Quaternion kept = Quaternion.identity;
            _controller.UpdateRotation(ref kept, Tick);
            Assert.Equal(Quaternion.identity, kept);

            // Left input (right = -1) turns the character toward -x.
            Input(0, -1, Quaternion.identity);
            _controller.UpdateRotation(ref kept, Tick);
            Assert.True((kept * Vector3.forward).x < -0.1f);
        }
    }

    public class GameRuleTests : GameTest
    {
        [Fact]
        public void ReleasingAParticleSystemUnderAnUnknownIdLeavesThePoolAlone()
        {
            Await(Root.Resolve<IParticleLoader>().LoadParticleSystems(ParticlePartition.DestroyExplosions));
            var pools = Root.Resolve<IParticlePoolManagerForService>();
            ParticleSystem taken = pools.GetParticleSystem(ParticlePartition.DestroyExplosions, 1);
            // Released under id 7, the system does not go back to id 1's pool, so the next take is
            // a different one; released under 1, it comes back.
            pools.ReleaseParticleSystem(ParticlePartition.DestroyExplosions, 7, taken);
            Assert.NotSame(taken, pools.GetParticleSystem(ParticlePartition.DestroyExplosions, 1));

            pools.ReleaseParticleSystem(ParticlePartition.DestroyExplosions, 1, taken);
            Assert.Same(taken, pools.GetParticleSystem(ParticlePartition.DestroyExplosions, 1));
        }

        [Fact]
        public void AudioPicksTheLodClipByListenerDistanceAndSkipsAMissingClipId()
        {
            var audio = Root.Resolve<IAudioService>();
            Await(Root.Resolve<IAudioFactory>().LoadAudioClips(AudioPartition.SFX));
            // Clip id 99 does not exist, so no AudioSource is created.
            audio.PlayOneShot(AudioPartition.SFX, 99, AudioGroupType.SFX, Vector3.zero).Forget();
            Assert.Empty(Object.FindObjectsByType<AudioSource>());

            var heard = new List<string>();
            foreach (float distance in new[] { 3f, 10f, 30f, 100f })
            {
                // For each distance, the playing source's clip name shows the level chosen. The
                // music is then cancelled and two frames pass before the next distance.
                audio.PlayRepeatedly(AudioPartition.SFX, 2, AudioGroupType.SFX, Camera.position + new Vector3(distance, 0, 0), AudioSourceType.Full3D).Forget();
                heard.Add(Object.FindObjectsByType<AudioSource>().Single(s => s.isPlaying).resource.name);
                audio.CancelMusic(AudioPartition.SFX, 2);
                EngineLoop.Run(2);
            }

            Assert.Equal(new[] { "Step_interior", "Step_close", "Step_distant", "Step_far" }, heard);
        }

        [Fact]
        public void HitBoxesHitEachOtherTargetOncePerWindowAndSkipTheirOwnRoot()
        {
            // Same placement as the battle attack test, so the arm box reaches the other actor's
            // HurtBox.
            Testing.Resolve<KinematicCharacterMotor>().SetPositionAndRotation(new Vector3(0, 0, 2.8f), Quaternion.identity);
            var hitBoxes = Player.GetComponent<EntityHitBoxes>();
            var hits = new List<string>();

            hitBoxes.EnableHitbox(HitBoxPartType.Arm);
            hitBoxes.CheckHitsForCurrentFrame(c => hits.Add(c.name));
            // Enabling again within the same window does not hit the same target twice.
            hitBoxes.EnableHitbox(HitBoxPartType.Arm);
            hitBoxes.CheckHitsForCurrentFrame(c => hits.Add(c.name));
            Assert.Equal(new[] { "HurtBox" }, hits);

            // After DisableAllHitboxes, checking with no box enabled adds nothing; re-enabling
            // opens a new window that hits once more. The player's own boxes are never reported.
            hitBoxes.DisableAllHitboxes();
            hitBoxes.CheckHitsForCurrentFrame(c => hits.Add(c.name));
            hitBoxes.EnableHitbox(HitBoxPartType.Arm);
            hitBoxes.CheckHitsForCurrentFrame(c => hits.Add(c.name));
            Assert.Equal(new[] { "HurtBox", "HurtBox" }, hits);
        }
    }
}
