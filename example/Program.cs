// The host's part of the program, which Unity's editor and player would do: it acts as the editor
// (runs the [InitializeOnLoad] classes, then plays the play-mode start scene), runs the frame loop
// at 60 frames a second and reads commands, typed or piped, one a line.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Reflection.Emit;
using System.Threading;
using Code;
using Code.Game;
using Code.Game.Cleaning.Player;
using Code.Infrastructure.App;
using Code.Infrastructure.Camera;
using Code.OfficeGame.BattleMode.Actions.HoloCopy;
using Reflex.Core;
using UnityEditor;
using UnityEditor.SceneManagement;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Example
{
    /// <summary>
    /// Main is the process entry. Everything the game does runs inside EngineLoop.Step on this
    /// thread; only console reading happens elsewhere.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Returns 1 when Editor.Play finds no start scene to play. Otherwise it returns 0 once
        /// quit is typed, or once input ends with no wait pending.
        /// </summary>
        public static int Main()
        {
            ProjectAssets.Register(); // as the editor imports the project's Assets folder
            if (!Editor.Play())
                return 1;

            var lines = new BlockingCollection<string>();
            // Console.ReadLine blocks, so a background thread queues lines and the frame loop only
            // polls the queue. Frames keep running while nobody types. IsBackground lets the
            // process exit on return even though this thread is still blocked in ReadLine.
            new Thread(() =>
            {
                for (string line; (line = Console.ReadLine()) != null;)
                    lines.Add(line);
                // Marks the queue complete at end of input, such as the end of a pipe, so the loop
                // can finish once the last queued line has been taken.
                lines.CompleteAdding();
            }) { IsBackground = true }.Start();

            var clock = Stopwatch.StartNew();
            int waitFrames = 0;
            for (long frame = 1; ; frame++)
            {
                // Commands run back to back within one frame until one sets a wait. After "wait
                // 3", this frame and the next two are stepped while the counter goes 3, 2, 1, 0.
                // The following command is taken at the top of the fourth iteration.
                while (waitFrames == 0 && lines.TryTake(out string line))
                    if (!Execute(line.Trim(), ref waitFrames))
                        return 0;
                // Exits only when no wait is pending, so a trailing "wait N" still plays its N
                // frames before the program ends.
                if (waitFrames == 0 && lines.IsCompleted)
                    return 0;

                EngineLoop.Step();
                if (waitFrames > 0)
                    waitFrames--;
                // Paces against the clock rather than sleeping a fixed time. Frame n is due at
                // n*1000/60 ms, so frame 60 is due at 1000 ms. After a slow frame it skips
                // sleeping until the schedule is met again.
                long ahead = frame * 1000 / 60 - clock.ElapsedMilliseconds;
                if (ahead > 0)
                    Thread.Sleep((int)ahead);
            }
        }

        /// <summary>
        /// Returns false only for quit. A blank line is ignored without echo; any other line is
        /// echoed with a "&gt; " prefix so the output reads as a transcript.
        /// </summary>
        private static bool Execute(string line, ref int waitFrames)
        {
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
                return true;
            Console.WriteLine($"> {line}");
            // The second word is looked up as an input action for every command. For hold, release
            // and press, a null result falls through to the Unknown action case.
            InputAction action = words.Length > 1 ? ProjectAssets.Input.FindAction(words[1]) : null;
            switch (words[0])
            {
                case "quit":
                    return false;
                // Only a single integer argument matches. "wait" with no number or a non-integer
                // reaches the default and prints Unknown command.
                case "wait" when words.Length == 2 && int.TryParse(words[1], out int frames):
                    waitFrames = frames;
                    break;
                // Case order matters here. With two numbers, as in "hold Move 0 1", the action is
                // held with the value (0, 1); any other word count holds it without a value.
                case "hold" when action != null && words.Length == 4:
                    action.Hold(new Vector2(float.Parse(words[2]), float.Parse(words[3])));
                    break;
                case "hold" when action != null:
                    action.Hold();
                    break;
                case "release" when action != null:
                    action.Release();
                    break;
                case "press" when action != null:
                    action.Press();
                    break;
                case "hold" or "release" or "press":
                    Console.WriteLine($"Unknown action: {(words.Length > 1 ? words[1] : "(none)")}");
                    break;
                case "click" when words.Length == 2:
                    // Buttons are matched by GameObject name and the first match wins. "click"
                    // with other than exactly one argument falls to Unknown command.
                    Button button = Object.FindObjectsByType<Button>().FirstOrDefault(b => b.name == words[1]);
                    if (button)
                        button.onClick.Invoke();
                    else
                        Console.WriteLine($"No button named {words[1]}");
                    break;
                case "show":
                    Show();
                    break;
                default:
                    Console.WriteLine($"Unknown command: {line}");
                    break;
            }

            return true;
        }

        /// <summary>What the screen would show: app state, camera mode, player and camera pose, the visible UI.</summary>
        private static void Show()
        {
            Container root = Container.RootContainer;
            var camera = root.Resolve<CameraStateMachine>();
            // The player is optional and its line is skipped when no PlayerControlsProvider
            // exists. The camera state machine, by contrast, is always resolved from the root
            // container.
            Transform player = Object.FindAnyObjectByType<PlayerControlsProvider>()?.transform;
            Transform view = camera.Camera.transform;
            Console.WriteLine($"App: {root.Resolve<AppStateMachine>().CurrentState}, camera: {camera.CurrentState}");
            if (player != null)
                Console.WriteLine($"Player at {player.position}, yaw {player.rotation.eulerAngles.y:F0}");
            if (Object.FindAnyObjectByType<HoloCop>() is { } holo)
                Console.WriteLine($"Holo copy previewing at {holo.transform.position}");
            Console.WriteLine($"Camera at {view.position}, pitch {Signed(view.rotation.eulerAngles.x):F0}, yaw {view.rotation.eulerAngles.y:F0}");
            string buttons = string.Join(", ", Object.FindObjectsByType<Button>().Select(b => b.name));
            string rows = string.Join("; ", Object.FindObjectsByType<Text>().Select(t => t.text));
            // Prints the UI line only when some button or text exists. The texts include the
            // timeline panel's rows.
            if (buttons.Length + rows.Length > 0)
                Console.WriteLine($"UI: buttons [{buttons}] timeline [{rows}]");
        }

        /// <summary>
        /// Maps Unity's 0 to 360 Euler angle into the range -180 to 180, so 350 prints as -10.
        /// </summary>
        private static float Signed(float degrees) => degrees > 180f ? degrees - 360f : degrees;
    }

    /// <summary>The editor's part: the [InitializeOnLoad] classes, then play mode from the start scene.</summary>
    public static class Editor
    {
        public static bool Play()
        {
            // Only types in PapaInstaller's assembly that declare InitializeOnLoad themselves (not
            // through inheritance) are run, and they all run before the start scene is checked.
            foreach (Type type in typeof(PapaInstaller).Assembly.GetTypes().Where(t => t.IsDefined(typeof(InitializeOnLoadAttribute), false)))
                RunStaticConstructor(type);
            // Checked only after those constructors have run. Without a start scene nothing is
            // played and Main returns 1.
            if (EditorSceneManager.playModeStartScene == null)
            {
                Console.WriteLine("No play-mode start scene to play");
                return false;
            }

            EditorApplication.EnterPlaymode();
            return true;
        }

        /// <summary>The editor runs these on every domain reload; .NET runs a static constructor once, so it is called directly.</summary>
        private static void RunStaticConstructor(Type type)
        {
            // The emitted body just calls the type's static constructor and returns. Passing true
            // for skipVisibility lets it call that private member, and the ! assumes the marked
            // type has a static constructor.
            var call = new DynamicMethod("InitializeOnLoad", null, Type.EmptyTypes, type.Module, true);
            ILGenerator il = call.GetILGenerator();
            il.Emit(OpCodes.Call, type.TypeInitializer!);
            il.Emit(OpCodes.Ret);
            call.Invoke(null, null);
        }
    }
}
