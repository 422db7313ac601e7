// Stand-ins for the project's own assets, which engine files in its Assets folder would hold: the scenes
// (as content builders), ConfigReferences and every config it names, the prefabs, the audio clips and
// the input actions. Art is a blank placeholder. The host registers them once before it plays.
using System;
using System.Reflection;
using Code.Game;
using Code.Game.Cleaning.Player;
using Code.Game.Gameplay.Player;
using Code.Game.Gameplay.Player.Factory;
using Code.Game.OfficeGame.Entities;
using Code.Game.OfficeGame.Location;
using Code.Game.TestingLevel;
using Code.Infrastructure.Audio;
using Code.Infrastructure.Camera;
using Code.Infrastructure.Configs;
using Code.Infrastructure.Input;
using Code.Infrastructure.Particles;
using Code.Infrastructure.SceneLoader;
using Code.Infrastructure.UI;
using Code.Infrastructure.Volume;
using Code.OfficeGame.BattleMode.Actions;
using Code.OfficeGame.BattleMode.Actions.Attacks;
using Code.OfficeGame.BattleMode.Actions.Companions;
using Code.OfficeGame.BattleMode.Actions.HoloCopy;
using Code.OfficeGame.BattleMode.Actions.Player;
using Code.OfficeGame.BattleMode.HitBoxes;
using Code.OfficeGame.BattleMode.Souls;
using Code.OfficeGame.BattleMode.UI;
using Code.OfficeGame.Player;
using KinematicCharacterController;
using TinyGoose.Tremble;
using UnityEditor;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Audio;
using UnityEngine.InputSystem;
using UnityEngine.Rendering;

namespace Code
{
    public static class ProjectAssets
    {
        /// <summary>
        /// The Bootstrap scene is the only asset registered with AssetDatabase rather than
        /// Addressables; it is keyed by this path.
        /// </summary>
        public const string BootstrapPath = "Assets/Infrastructure/Bootstrap.unity";

        /// <summary>
        /// Stays null until Register has built the InputServiceConfig. Program reads it to resolve
        /// the actions named in hold, release and press commands.
        /// </summary>
        public static InputActionAsset Input { get; private set; }

        /// <summary>Puts every asset where the game looks for it: AssetDatabase, Resources and the Addressables catalog.</summary>
        public static void Register()
        {
            // A scene is registered as a builder, not as content. BuildBootstrap runs only when
            // the scene is loaded.
            AssetDatabase.Register(BootstrapPath, new SceneAsset("Bootstrap", BuildBootstrap));
            // These three keys are the ones the SceneInfo entries below point at. The two segments
            // differ only in location id and centre, at z = 8 and z = -8.
            Addressables.Register("Scenes/Testing", (Action)BuildTesting);
            Addressables.Register("Scenes/TestMiniOffice", (Action)(() => BuildSegment(LocationIDs.TestMiniOffice, new Vector3(0, 0, 8))));
            Addressables.Register("Scenes/TestOffice", (Action)(() => BuildSegment(LocationIDs.TestOffice, new Vector3(0, 0, -8))));

            // The multiple-config fields hold label strings, and each must equal the label passed
            // to Many below. For example, AudioInfoConfig = "AudioInfo" matches the three audio
            // configs registered with that label.
            var references = ScriptableObject.CreateInstance<ConfigReferences>();
            references.VolumeSettings = "VolumeSettings";
            references.UIPanelSettings = "UIPanelSettings";
            references.Soul = "Soul";
            references.SceneInfo = "SceneInfo";
            references.ParticleInfo = "ParticleInfo";
            references.BattleActionParameters = "BattleActionParameters";
            references.AudioSourceSettings = "AudioSourceSettings";
            references.AudioInfoConfig = "AudioInfo";
            // Single-instance configs are referenced through the AssetReference that Single
            // returns, keyed Configs/<type name>. This one points the player factory at the Player
            // prefab.
            references.PlayerFactorySettings = Single<PlayerFactorySettings>(c => c.Player = Prefab("Prefabs/Player", BuildPlayer));
            // The marker is built with EngineLoop.BuildAsset directly, not through Prefab. The
            // field therefore holds the built PlayerDecisionMarker component itself, with no
            // catalog key of its own.
            references.PlayerDecisionMarkerConfig = Single<PlayerDecisionMarkerConfig>(c =>
                c.PlayerDecisionMarkerPrefab = EngineLoop.BuildAsset(() => new GameObject("PlayerDecisionMarker").AddComponent<PlayerDecisionMarker>()));
            // Input is set inside the setup callback. Because Single runs that callback
            // immediately, Input is filled by the time Register returns.
            references.InputServiceConfig = Single<InputServiceConfig>(c => c.inputActionAsset = Input = BuildInput());
            references.GameCamera = Single<GameCamera>(c =>
            {
                c.FieldOfView = 60f;
                c.NearClip = 0.3f;
                c.FarClip = 1000f;
                c.PostProcessing = true;
                c.ClearFlags = CameraClearFlags.Skybox;
            });
            // The canvas scales with screen size against a 1920x1080 reference, at a plane
            // distance of 1 in front of the camera.
            references.CanvasSettings = Single<CanvasSettings>(c =>
            {
                c.RenderMode = RenderMode.ScreenSpaceCamera;
                c.OrderInLayer = 1;
                c.ScaleMode = UnityEngine.UI.CanvasScaler.ScaleMode.ScaleWithScreenSize;
                c.ReferenceResolutionX = 1920;
                c.ReferenceResolutionY = 1080;
                c.PlaneDistance = 1f;
            });
            references.AudioSourcePrefab = Single<AudioSourcePrefab>(c => c.sourcePrefab = Prefab("Audio/AudioSource", () =>
            {
                var source = new GameObject("AudioSource");
                source.AddComponent<AudioSource>();
                source.AddComponent<AudioSourceFollower>();
                return source;
            }));
            // The mixer's group names mirror the audio partitions used below (SFX, Music) plus
            // UIFX.
            references.AudioMixerSettings = Single<AudioMixerSettings>(c => c.mixerAsset = new AudioMixer("Master", "SFX", "Music", "UIFX"));
            // ConfigReferences is loaded from Resources under this name, while every config it
            // names lives in the Addressables catalog.
            Resources.Register("ConfigReferences", references);

            // Each panel type needs its own UIPanelSettings entry under the shared label; its
            // Prefab key is what gets instantiated for that panel.
            Many<UIPanelSettings>("UIPanelSettings", c =>
            {
                c.UIPanelType = UIPanelType.BattleActionDecision;
                c.Prefab = Prefab("UI/BattleActionDecisionPanel", () => new GameObject("BattleActionDecisionPanel", typeof(BattleActionDecisionPanel)));
            });
            Many<UIPanelSettings>("UIPanelSettings", c =>
            {
                c.UIPanelType = UIPanelType.BattleTimelinePanel;
                c.Prefab = Prefab("UI/BattleTimelinePanel", () => new GameObject("BattleTimelinePanel", typeof(BattleTimelinePanel)));
            });
            // Maps each SceneId to one of the scene keys registered at the top of Register,
            // through a tuple assignment.
            Many<SceneInfo>("SceneInfo", c => (c.SceneId, c.SceneAsset) = (SceneId.Testing, new AssetReference("Scenes/Testing")));
            Many<SceneInfo>("SceneInfo", c => (c.SceneId, c.SceneAsset) = (SceneId.FirstTestingSegment, new AssetReference("Scenes/TestMiniOffice")));
            Many<SceneInfo>("SceneInfo", c => (c.SceneId, c.SceneAsset) = (SceneId.SecondTestingSegment, new AssetReference("Scenes/TestOffice")));
            Many<VolumeSettings>("VolumeSettings", c =>
            {
                c.id = VolumeId.MenuRetro;
                c.doNotDestroyOnLoad = true;
                c.prefab = Prefab("Volumes/MenuRetro", () => new GameObject("MenuRetro", typeof(Volume)));
            });
            // One spark prefab is shared by every particle entry below.
            AssetReference spark = Prefab("Particles/Spark", () => new GameObject("Spark", typeof(ParticleSystem)));
            // Registers one ParticleInfo per ParticlePartition value, each with particle id 1 and
            // a pool of 2. The id repeats across entries, so only the partition tells them apart.
            foreach (ParticlePartition partition in Enum.GetValues<ParticlePartition>())
                Many<ParticleInfo>("ParticleInfo", c => (c.particlePartition, c.particleId, c.particleSystem, c.CountInPool) = (partition, 1, spark, 2));
            // A spatialBlend of 1 makes Unity play the source fully 3D and 0 makes it 2D, which
            // gives the two source types.
            Many<AudioSourceSettings>("AudioSourceSettings", c => (c.sourceType, c.spatialBlend) = (AudioSourceType.Full3D, 1f));
            Many<AudioSourceSettings>("AudioSourceSettings", c => (c.sourceType, c.spatialBlend) = (AudioSourceType.NoBlend, 0f));
            // All three AudioInfo configs share the "AudioInfo" label and have ids 1, 2 and 3.
            // Each reference's private clip fields are set by reflection, since they have no
            // public setter here.
            Many<AudioInfoSingleConfig>("AudioInfo", c =>
            {
                (c.GroupPartition, c.id, c.reference) = (AudioPartition.SFX, 1, new AudioReferenceSingle());
                SetField(c.reference, "clip", Clip("Click", 0.1f));
            });
            Many<AudioInfoLODedConfig>("AudioInfo", c =>
            {
                (c.GroupPartition, c.id, c.reference) = (AudioPartition.SFX, 2, new AudioReferenceLODed());
                // The LODed reference gets one clip per distance level, and each field is named
                // after its level.
                foreach (string level in new[] { "interior", "close", "distant", "far" })
                    SetField(c.reference, level, Clip($"Step_{level}", 0.2f));
            });
            Many<AudioInfoRandomConfig>("AudioInfo", c =>
            {
                (c.GroupPartition, c.id, c.reference) = (AudioPartition.Music, 3, new AudioReferenceRandom());
                SetField(c.reference, "clips", new[] { Clip("TuneA", 0.5f), Clip("TuneB", 0.5f) });
            });
            // An empty Soul is registered so the Soul label has at least one asset.
            // LoadAssetsAsync fails when a label matches nothing.
            Many<Soul>("Soul", _ => { });
            // Move takes 0 frames. Wait lasts 120 frames, which is 2 seconds at BattleTimeline's
            // 60 ticks a second, and Stugger lasts 30.
            Many<BattleActionParameters>("BattleActionParameters", c => Action(c, BattleActionType.Move, "Walk", 0));
            Many<BattleActionParameters>("BattleActionParameters", c => Action(c, BattleActionType.Wait, "Idle", 120));
            Many<BattleActionParameters>("BattleActionParameters", c => Action(c, BattleActionType.Stugger, "Stugger", 30));
            Many<AttackActionConfig>("BattleActionParameters", c =>
            {
                // The punch lasts 40 frames and its hit box is live from frame 10 to 20. It hits
                // with the Arm part, which BuildPlayer maps to the fist collider.
                Action(c, BattleActionType.PlayerAttackMMA, "PunchMMA", 40);
                (c.HitboxStartFrame, c.HitboxEndFrame, c.AttackingBodyPart, c.Damage) = (10, 20, HitBoxPartType.Arm, 10);
            });
        }

        /// <summary>
        /// Runs as the scene's builder, so the objects it creates make up the Bootstrap scene.
        /// </summary>
        private static void BuildBootstrap()
        {
            new GameObject("Canvas", typeof(Canvas));
            new GameObject("PapaInstaller", typeof(PapaInstaller));
        }

        /// <summary>The Testing level: spawn point, a floor on layer Environment and one more actor with a hurt box.</summary>
        private static void BuildTesting()
        {
            // The spawn point is passed to the scene installer through its private
            // testingLevelData field.
            var spawnPoint = new GameObject("PlayerSpawnPoint");
            spawnPoint.transform.position = new Vector3(0, 0, -2);
            SetField(new GameObject("SceneInstaller", typeof(TestingLevelSceneInstaller)).GetComponent<TestingLevelSceneInstaller>(),
                "testingLevelData", new TestingLevelData { playerSpawnPoint = spawnPoint.transform });
            // The floor is 40 by 40 and 1 thick, centred at y = -0.5, so its top surface is at y =
            // 0.
            Box("Floor", null, new Vector3(0, -0.5f, 0), new Vector3(40, 1, 40), "Environment", false);

            var opponent = new GameObject("Opponent");
            // Stands 6 units ahead of the spawn point (z 4 against z -2), turned 180 degrees to
            // face it.
            opponent.transform.SetPositionAndRotation(new Vector3(0, 0, 4), Quaternion.Euler(0, 180, 0));
            Child(opponent, "Model").AddComponent<Animator>();
            // A trigger 2 by 2 by 1 on layer HitBox, raised 1 unit so it spans the body height.
            Box("HurtBox", opponent, new Vector3(0, 1, 0), new Vector3(2, 2, 1), "HitBox", true);
            // The opponent can only wait or stagger; unlike the player, it has no move or attack
            // action.
            opponent.AddComponent<PlayerControlledTimelineActor>();
            opponent.AddComponent<BattleActionWait>();
            opponent.AddComponent<BattleActionStugger>();
        }

        /// <summary>A segment scene as an imported map: the LocationSegment world spawn and its entities.</summary>
        private static void BuildSegment(LocationIDs location, Vector3 center)
        {
            var root = new GameObject(location.ToString());
            root.AddComponent<LocationSegment>().locationID = location;
            // Every entity is added to the map before Import is called at the end.
            var map = new MapBsp(root);

            // The trigger sits 1 unit above the segment centre and spans 6 by 2 by 4. For
            // TestMiniOffice it is centred at (0, 1, 8).
            GameObject trigger = Box("func_LocationSegmentTrigger", root, center + new Vector3(0, 1, 0), new Vector3(6, 2, 4), null, true);
            trigger.AddComponent<LocationSegmentTrigger>();
            map.AddEntity("func_LocationSegmentTrigger", trigger, true);
            // A solid 1 by 2 by 6 wall, 10 units to the +x side of the centre.
            GameObject wall = Box("func_InvisibleWall", root, center + new Vector3(10, 1, 0), new Vector3(1, 2, 6), null, false);
            wall.AddComponent<InvisibleWall>();
            map.AddEntity("func_InvisibleWall", wall, true);
            map.AddEntity("DoNotThaShi", Child(root, "DoNotThaShi", typeof(DoNotThaShi)), false);
            map.AddEntity("OnMapCompanion", Child(root, "OnMapCompanion", typeof(OnMapCompanion)), false);
            map.AddEntity("TestInteractableEntity", Child(root, "TestInteractableEntity", typeof(TestInteractableEntity)), false);
            map.Import();
        }

        /// <summary>The player prefab, with the camera target, model, fist hit box and inactive holo copy as children.</summary>
        private static GameObject BuildPlayer()
        {
            var player = new GameObject("Player");
            // The capsule is centred 1 unit up and is shared with the motor, which the movement
            // controller and EntityAnimator both read.
            var capsule = player.AddComponent<CapsuleCollider>();
            capsule.center = new Vector3(0, 1, 0);
            var motor = player.AddComponent<KinematicCharacterMotor>();
            motor.Capsule = capsule;
            var movement = player.AddComponent<MovementController>();
            movement.Motor = motor;
            // PlayerControlsProvider's movement controller is a private serialized field, so it is
            // set by reflection.
            SetField(player.AddComponent<PlayerControlsProvider>(), "movementController", movement);

            var model = Child(player, "Model").AddComponent<Animator>();
            var entityAnimator = player.AddComponent<EntityAnimator>();
            entityAnimator.Animator = model;
            SetField(entityAnimator, "motor", motor);

            // The player has all four actions, matching the Move, Wait, Stugger and
            // PlayerAttackMMA parameters registered in Register.
            player.AddComponent<PlayerControlledTimelineActor>();
            player.AddComponent<BattleActionMove>();
            player.AddComponent<BattleActionWait>();
            var attack = player.AddComponent<BattleActionPlayerAttackMMA>();
            player.AddComponent<BattleActionStugger>();
            // The fist is a 0.5 cube trigger 0.8 ahead at chest height on layer HitBox.
            // EntityHitBoxes names it as the Arm part.
            var fist = Box("Fist", player, new Vector3(0, 1, 0.8f), new Vector3(0.5f, 0.5f, 0.5f), "HitBox", true).GetComponent<BoxCollider>();
            SetField(player.AddComponent<EntityHitBoxes>(), "bodyParts",
                new[] { new EntityHitBoxes.HitBoxPartCollider { PartType = HitBoxPartType.Arm, Collider = fist } });
            player.AddComponent<PlayerLocationChecker>();
            // The camera target sits at eye height, 1.6 units up.
            Child(player, "PlayerCameraTarget", typeof(PlayerCameraTarget)).transform.localPosition = new Vector3(0, 1.6f, 0);

            // The holo copy has its own motor, capsule, movement controller and animator, and is
            // also given the player's motor and model animator as its origin.
            GameObject holo = Child(player, "HoloCop");
            var holoMotor = holo.AddComponent<KinematicCharacterMotor>();
            holoMotor.Capsule = holo.AddComponent<CapsuleCollider>();
            var holoMovement = holo.AddComponent<MovementController>();
            holoMovement.Motor = holoMotor;
            var holoCop = holo.AddComponent<HoloCop>();
            SetField(holoCop, "movementController", holoMovement);
            SetField(holoCop, "motor", holoMotor);
            SetField(holoCop, "originMotor", motor);
            SetField(holoCop, "animator", Child(holo, "HoloModel").AddComponent<Animator>());
            SetField(holoCop, "originAnimator", model);
            // Deactivated so the copy starts hidden. The attack action holds the only reference to
            // it, plus the model animator.
            holo.SetActive(false);
            SetField(attack, "holoCop", holoCop);
            SetField(attack, "animator", model);
            return player;
        }

        /// <summary>
        /// Builds one action map per ActionMappings value, named after the enum value, with action
        /// names taken from the matching actions enum. Any other mapping gets an empty map.
        /// </summary>
        private static InputActionAsset BuildInput()
        {
            var asset = ScriptableObject.CreateInstance<InputActionAsset>();
            foreach (ActionMappings map in Enum.GetValues<ActionMappings>())
                asset.AddActionMap(map.ToString(), map switch
                {
                    ActionMappings.Debug => Enum.GetNames<DebugActions>(),
                    ActionMappings.OpenMovement => Enum.GetNames<OpenMovementActions>(),
                    ActionMappings.BattleMode => Enum.GetNames<BattleModeActions>(),
                    _ => Array.Empty<string>()
                });
            return asset;
        }

        private static void Action(BattleActionParameters parameters, BattleActionType type, string clip, int frames)
        {
            parameters.ActionType = type;
            // The clip is only a named placeholder; TotalFrames alone sets how long the action
            // lasts.
            parameters.AnimationClip = new AnimationClip { name = clip };
            parameters.TotalFrames = frames;
        }

        /// <summary>
        /// Registers the config under Configs/&lt;type name&gt;, so GameCamera goes to
        /// Configs/GameCamera. A second call for the same type would add a duplicate key, and
        /// lookups take the first match.
        /// </summary>
        private static AssetReference Single<T>(Action<T> setup) where T : ScriptableObject
        {
            var config = ScriptableObject.CreateInstance<T>();
            setup(config);
            Addressables.Register($"Configs/{typeof(T).Name}", config);
            return new AssetReference($"Configs/{typeof(T).Name}");
        }

        /// <summary>
        /// Each entry is keyed Configs/&lt;label&gt;/&lt;entity id&gt; and tagged with the label.
        /// Loading by the label returns every entry, such as all three SceneInfo configs.
        /// </summary>
        private static void Many<T>(string label, Action<T> setup) where T : ScriptableObject
        {
            var config = ScriptableObject.CreateInstance<T>();
            setup(config);
            Addressables.Register($"Configs/{label}/{config.GetEntityId()}", config, label);
        }

        /// <summary>
        /// The prefab is built once and stored in the catalog; instantiating the key clones that
        /// built object.
        /// </summary>
        private static AssetReference Prefab(string key, Func<GameObject> build)
        {
            Addressables.Register(key, EngineLoop.BuildAsset(build));
            return new AssetReference(key);
        }

        private static AssetReference Clip(string name, float seconds)
        {
            // Creates a silent 44.1 kHz mono clip with seconds * 44100 samples, truncated to an
            // int; 0.5 seconds gives 22050 samples.
            Addressables.Register($"Audio/{name}", AudioClip.Create(name, (int)(44100 * seconds), 1, 44100, false));
            return new AssetReference($"Audio/{name}");
        }

        private static GameObject Child(GameObject parent, string name, params Type[] components)
        {
            var child = new GameObject(name);
            foreach (Type component in components)
                child.AddComponent(component);
            // Components are added before parenting. Passing false to SetParent keeps the child at
            // its parent's origin.
            child.transform.SetParent(parent.transform, false);
            return child;
        }

        private static GameObject Box(string name, GameObject parent, Vector3 position, Vector3 size, string layer, bool trigger)
        {
            var box = new GameObject(name);
            if (parent != null)
                box.transform.SetParent(parent.transform, false);
            // The position is local to the parent, or world space when there is no parent. A null
            // layer keeps the default layer.
            box.transform.localPosition = position;
            if (layer != null)
                box.layer = LayerMask.NameToLayer(layer);
            var collider = box.AddComponent<BoxCollider>();
            collider.size = size;
            collider.isTrigger = trigger;
            return box;
        }

        /// <summary>Sets a serialized private field, as the editor's inspector does.</summary>
        private static void SetField(object target, string field, object value) =>
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)!.SetValue(target, value);
    }
}
