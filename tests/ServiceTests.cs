/*
 * Integration tests that resolve audio, particle, volume, scene, UI and player-location services
 * from the running game's Root container. They drive the engine with the inherited Await, RunUntil
 * and EngineLoop helpers and then check the resulting scene objects. Pooling is checked by
 * comparing object identity across calls. The tests assume a booted game in which both testing
 * segments are loaded, a Camera exists and a Player exists.
 */
using System.Linq;
using System.Threading;
using Code.Game.OfficeGame.Location;
using Code.Infrastructure.Audio;
using Code.Infrastructure.Particles;
using Code.Infrastructure.SceneLoader;
using Code.Infrastructure.UI;
using Code.Infrastructure.Utils;
using Code.Infrastructure.Volume;
using Cysharp.Threading.Tasks;
using KinematicCharacterController;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests
{
    public class ServiceTests : GameTest
    {
        /// <summary>
        /// Single throws unless exactly one AudioSource exists, so every use also asserts that the
        /// pool has created only one source so far.
        /// </summary>
        private static AudioSource PlayingSource => Object.FindObjectsByType<AudioSource>().Single();

        [Fact]
        public void AudioPlaysFromThePoolRepeatsUntilCancelledAndFadesAGroup()
        {
            var factory = Root.Resolve<IAudioFactory>();
            var audio = Root.Resolve<IAudioService>();
            Await(factory.LoadAudioClips(AudioPartition.SFX));

            audio.PlayOneShot(AudioPartition.SFX, 1, AudioGroupType.SFX, Vector3.one).Forget();
            AudioSource source = PlayingSource;
            Assert.True(source.isPlaying);
            Assert.Equal("SFX", source.outputAudioMixerGroup.name);
            RunUntil(() => !source.isPlaying);
            // Two extra frames let the finished one-shot return to the pool before the next play;
            // Assert.Same below depends on that reuse.
            EngineLoop.Run(2);

            audio.PlayRepeatedly(AudioPartition.SFX, 1, AudioGroupType.Music, Camera).Forget();
            Assert.Same(source, PlayingSource);
            EngineLoop.Run(20);
            Assert.True(source.isPlaying);
            // Cancelling and then replaying at once must not reuse the stopped source: the old one
            // is left stopped with its resource cleared, and a different source is the only one
            // playing.
            audio.CancelMusic(AudioPartition.SFX, 1);
            audio.PlayRepeatedly(AudioPartition.SFX, 1, AudioGroupType.Music, Camera).Forget();
            EngineLoop.Run(2);
            Assert.False(source.isPlaying);
            Assert.Null(source.resource);
            AudioSource again = Object.FindObjectsByType<AudioSource>().Single(s => s.isPlaying);
            audio.CancelMusic(AudioPartition.SFX, 1);
            EngineLoop.Run(2);
            Assert.False(again.isPlaying);

            var listener = new GameObject("Listener").AddComponent<AudioListener>();
            audio.SetAudioListener(listener);
            // Assigning a listener turns off the camera's own listener, so only one listener stays
            // enabled.
            Assert.False(Camera.GetComponent<AudioListener>().enabled);

            // With AudioSourceType.Full3D the source is given the camera transform instead of a
            // point, and the test waits until it finishes.
            audio.PlayOneShot(AudioPartition.SFX, 1, AudioGroupType.SFX, Camera, AudioSourceType.Full3D).Forget();
            AudioSource followed = Object.FindObjectsByType<AudioSource>().Single(s => s.isPlaying);
            RunUntil(() => !followed.isPlaying);

            var mixer = new SingleConfig<AudioMixerSettings>();
            float decibels = 0f;
            Await(mixer.LoadConfig());
            // A linear volume of 0.1 is read back as -20 dB, which matches 20 * log10(0.1); a
            // volume of 1 gives 0 dB below.
            Await(audio.ChangeGroupVolume(AudioGroupType.Music, 0.1f, 0.5f));
            mixer.Config.mixerAsset.GetFloat("Music", out decibels);
            Assert.Equal(-20f, decibels, 3);

            // A long fade toward 0.01 is started without awaiting, then a short fade to 1 is
            // awaited. The value must still read 0 dB sixty frames later, so the earlier fade must
            // not overwrite the later target.
            audio.ChangeGroupVolume(AudioGroupType.Music, 0.01f, 1f).Forget();
            Await(audio.ChangeGroupVolume(AudioGroupType.Music, 1f, 0.1f));
            EngineLoop.Run(60);
            mixer.Config.mixerAsset.GetFloat("Music", out decibels);
            Assert.Equal(0f, decibels, 3);

            bool applied = false;
            // Even with a zero duration, the completion callback must run before the await
            // returns.
            Await(audio.ApplyParameter("Music", -10f, 0f, () => applied = true));
            Assert.True(applied);

            factory.UnloadAudioClips(AudioPartition.SFX);
            // Unloading the partition clears the Clip on its reference entry for ID 1, reached
            // through a cast to AudioReferenceSingle.
            Assert.Null(((AudioReferenceSingle)factory.ReferenceDictionary[AudioPartition.SFX][1]).Clip);
        }

        [Fact]
        public void ParticlesEmitFromThePoolAndGoBackWhenDeadOrCancelled()
        {
            var loader = Root.Resolve<IParticleLoader>();
            var particles = Root.Resolve<IParticleService>();
            var pair = new ParticlePartitionIDPair(ParticlePartition.ProjectileExplosions, 1);
            Await(loader.LoadParticleSystems(pair.ParticlePartition));

            // Five particles are emitted at Vector3.one. After all particles die, two more frames
            // are run so the system can return to the pool before the reuse check.
            particles.EmitOneShot(pair, 5, Vector3.one, Quaternion.identity).Forget();
            ParticleSystem system = Object.FindObjectsByType<ParticleSystem>().Single();
            Assert.Equal(Vector3.one, system.transform.position);
            RunUntil(() => system.particleCount == 0);
            EngineLoop.Run(2);

            var cancel = new CancellationTokenSource();
            // A looping emission must take the same pooled system, and cancelling its token ends
            // it.
            particles.EmitTillCancelled(pair, cancel.Token, Vector3.zero, Quaternion.identity).Forget();
            Assert.Same(system, Object.FindObjectsByType<ParticleSystem>().Single());
            cancel.Cancel();
            EngineLoop.Run(2);

            // Releasing the partition removes the pooled systems; the check runs only after one
            // engine step.
            loader.ReleaseParticles(pair.ParticlePartition);
            EngineLoop.Step();
            Assert.Empty(Object.FindObjectsByType<ParticleSystem>());
        }

        [Fact]
        public void VolumeLoadsAndIsRemoved()
        {
            var volumes = Root.Resolve<IVolumeService>();
            Await(volumes.LoadVolume(VolumeId.MenuRetro));
            Assert.NotNull(Object.FindAnyObjectByType<UnityEngine.Rendering.Volume>());
            // Removal is checked only after one engine step.
            volumes.RemoveVolume(VolumeId.MenuRetro);
            EngineLoop.Step();
            Assert.Null(Object.FindAnyObjectByType<UnityEngine.Rendering.Volume>());
        }

        [Fact]
        public void ScenesUnloadLoadActivateAndSingleModeUnloadsTheOthers()
        {
            var loader = Root.Resolve<ISceneLoader>();
            // The first segment is loaded at boot, so unloading it must remove its LocationSegment
            // from the scene.
            Await(loader.UnloadSceneAsync(SceneId.FirstTestingSegment));
            Assert.DoesNotContain(Object.FindObjectsByType<LocationSegment>(), s => s.locationID == LocationIDs.TestMiniOffice);

            // The final true argument makes the reloaded scene the active scene.
            Await(loader.LoadSceneAsync(SceneId.FirstTestingSegment, LoadSceneMode.Additive, true));
            Assert.Equal(loader.GetScene(SceneId.FirstTestingSegment), SceneManager.GetActiveScene());
            Assert.Contains(Object.FindObjectsByType<LocationSegment>(), s => s.locationID == LocationIDs.TestMiniOffice);

            // Scene is captured before the Single-mode load, because that load must unload Testing
            // as well.
            Scene testing = loader.GetScene(SceneId.Testing);
            Await(loader.UnloadSceneAsync(SceneId.SecondTestingSegment));
            Await(loader.LoadSceneAsync(SceneId.SecondTestingSegment, LoadSceneMode.Single, false));
            EngineLoop.Run(2);
            Assert.False(testing.isLoaded);
            Assert.True(loader.GetScene(SceneId.SecondTestingSegment).isLoaded);

            // Loading an already loaded scene in Single mode replaces it with a new instance. The
            // captured handle then reports unloaded, while a fresh lookup reports loaded.
            Scene second = loader.GetScene(SceneId.SecondTestingSegment);
            Await(loader.LoadSceneAsync(SceneId.SecondTestingSegment, LoadSceneMode.Single, false));
            Assert.False(second.isLoaded);
            Assert.True(loader.GetScene(SceneId.SecondTestingSegment).isLoaded);
        }

        [Fact]
        public void PanelsLoadOntoTheGameplayCanvasTheMainCanvasOrAParent()
        {
            var ui = Root.Resolve<IUIFactory>();
            // The boolean chooses the gameplay canvas (true) or the main canvas (false) as parent;
            // an explicit parent transform overrides both.
            Assert.Same(ui.GameplayCanvas.transform, Await(ui.LoadPanel(UIPanelType.BattleTimelinePanel, true)).transform.parent);
            Assert.Same(ui.Canvas.transform, Await(ui.LoadPanel(UIPanelType.BattleTimelinePanel, false)).transform.parent);
            UIPanel panel = Await(ui.LoadPanel(UIPanelType.BattleActionDecision, true, Player.transform));
            Assert.Same(Player.transform, panel.transform.parent);
            Assert.Equal(UIPanelType.BattleActionDecision, panel.PanelType);
        }

        [Fact]
        public void PlayerLocationManagerLoadsTheLastLocationAndPlacesThePlayer()
        {
            var loader = Root.Resolve<ISceneLoader>();
            var motor = Testing.Resolve<KinematicCharacterMotor>();
            // The player is moved off the origin and the second segment unloaded. Constructing the
            // manager must at once reset the player to the origin, and within three frames it must
            // load the second segment again.
            motor.SetPositionAndRotation(new Vector3(3, 0, 3), Quaternion.identity);
            Await(loader.UnloadSceneAsync(SceneId.SecondTestingSegment));

            new PlayerLocationManager(loader, motor);
            Assert.Equal(Vector3.zero, Player.transform.position);
            EngineLoop.Run(3);
            Assert.True(loader.GetScene(SceneId.SecondTestingSegment).isLoaded);
        }
    }
}
