/*
 * Reads commands from standard input one line at a time and drives a scene chosen by the first
 * argument. Pointer and key commands queue an input and then advance the engine so a frame sees
 * it; pause, resume and continue call the framework API and then advance one frame the same way.
 * Build creates the scene. For the game scene it also runs the first frame and hooks console
 * printouts to gameplay and score events. The basics and sequences scenes give no GameScene, only
 * the transforms that the second State overload prints. The loop ends on quit or at end of input,
 * and both paths unload the scene and return 0.
 */
using System;
using System.Globalization;
using DeviseDisplay;
using HFramework.API;
using UnityEngine;

namespace StackEyes.Example
{
    /// <summary>
    /// The Unity host's part: builds a scene, runs its frames and turns typed commands into taps, keys and
    /// framework events.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Printed once after the first build, and again for any unknown command or any command
        /// whose guard fails, such as "wait x".
        /// </summary>
        private const string Usage = "commands: tap | down | up | wait <frames> | key <KeyCode> | pause | resume | continue | speedstart | restart | state | quit";

        /// <summary>
        /// The exit code is 2 for an unknown scene name and 0 otherwise; an unknown name returns
        /// before any engine call.
        /// </summary>
        public static int Main(string[] args)
        {
            // With no argument the game scene is used; arguments after the first are ignored.
            var sceneName = args.Length > 0 ? args[0] : "game";
            if (sceneName != "game" && sceneName != "basics" && sceneName != "sequences")
            {
                Console.WriteLine("scenes: game (default), basics, sequences");
                return 2;
            }

            // The engine is reset before the first build; a later rebuild through restart follows
            // UnloadScene instead.
            Engine.Reset();
            var game = Build(sceneName, out var targets);
            Console.WriteLine($"Scene {sceneName} built. {Usage}");
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                // RemoveEmptyEntries drops the empty words that repeated spaces would make, so
                // "wait   3" still splits into two words.
                var words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0)
                {
                    continue;
                }

                // Command words must match exactly, so "Tap" falls to the default and prints
                // usage; only key names below are matched without regard to case.
                switch (words[0])
                {
                    case "quit":
                        Engine.UnloadScene();
                        return 0;
                    // The press and the release each get their own frame, so one tap advances two
                    // frames.
                    case "tap":
                        Engine.PointerDown();
                        Engine.Step();
                        Engine.PointerUp();
                        Engine.Step();
                        break;
                    case "down":
                        Engine.PointerDown();
                        Engine.Step();
                        break;
                    case "up":
                        Engine.PointerUp();
                        Engine.Step();
                        break;
                    // The guard needs exactly one argument that parses as an integer of 0 or more;
                    // "wait -1" or "wait" alone fails it and reaches the default.
                    case "wait" when words.Length == 2 && int.TryParse(words[1], out var frames) && frames >= 0:
                        Engine.Step(frames);
                        break;
                    // Enum.TryParse is called with ignoreCase true, so "key space" parses; it also
                    // accepts a numeric string such as "key 32".
                    case "key" when words.Length == 2 && Enum.TryParse<KeyCode>(words[1], true, out var key):
                        Engine.PressKey(key);
                        Engine.Step();
                        break;
                    case "pause":
                        HApi.Gameplay.Pause(true);
                        Engine.Step();
                        break;
                    case "resume":
                        HApi.Gameplay.Pause(false);
                        Engine.Step();
                        break;
                    case "continue":
                        HApi.Gameplay.Continue();
                        Engine.Step();
                        break;
                    // game is null for the basics and sequences scenes, so there this guard fails
                    // and the command prints usage.
                    case "speedstart" when game != null:
                        // activeInHierarchy is false if the button or any parent is inactive; in
                        // that case nothing is clicked and no frame advances.
                        if (game.SpeedStartButton.gameObject.activeInHierarchy)
                        {
                            game.SpeedStartButton.Click();
                            Engine.Step();
                        }
                        else
                        {
                            Console.WriteLine("The speed-start button is hidden.");
                        }

                        break;
                    // Rebuilds the same scene; for the game scene, Build runs its first frame
                    // again and subscribes the printouts on the new objects.
                    case "restart":
                        Engine.UnloadScene();
                        game = Build(sceneName, out targets);
                        Console.WriteLine($"Scene {sceneName} built again.");
                        break;
                    case "state":
                        // Exactly one of game and targets is non-null after Build, and that
                        // decides which overload prints.
                        Console.WriteLine(game != null ? State(game) : State(targets));
                        break;
                    default:
                        Console.WriteLine(Usage);
                        break;
                }
            }

            // Reached when ReadLine returns null, i.e. standard input is closed without a quit
            // command.
            Engine.UnloadScene();
            return 0;
        }

        /// <summary>
        /// Returns null with targets filled for basics and sequences, and the GameScene with
        /// targets left null for the game scene.
        /// </summary>
        private static GameScene Build(string sceneName, out Transform[] targets)
        {
            targets = null;
            switch (sceneName)
            {
                case "basics":
                    targets = SceneBuilder.BuildBasics();
                    return null;
                case "sequences":
                    targets = SceneBuilder.BuildSequences();
                    return null;
            }

            var game = SceneBuilder.BuildGame();
            // The first frame runs before any input, as in Unity.
            Engine.Step();
            // Each handler is a lambda that prints one line when its event is raised; the score
            // handler reads game.Score.Score at raise time, so it prints the updated value.
            var gameplay = game.Gameplay;
            gameplay.OnCorrectStackUp += () => Console.WriteLine("Event: stacked");
            gameplay.OnPerfectStackUp += () => Console.WriteLine("Event: perfect");
            gameplay.OnExtraStackUp += () => Console.WriteLine("Event: extra");
            gameplay.OnWrongStackUp += () => Console.WriteLine("Event: wrong");
            gameplay.OnObstacleHit += () => Console.WriteLine("Event: hit obstacle");
            gameplay.OnSpikyStoneHit += () => Console.WriteLine("Event: hit spiky stone");
            gameplay.OnBallHit += () => Console.WriteLine("Event: hit ball");
            gameplay.OnFragileCrash += () => Console.WriteLine("Event: crash");
            game.Score.OnScoreUpdated += () => Console.WriteLine($"Event: score {game.Score.Score}");
            return game;
        }

        /// <summary>
        /// Six lines: score and best, tower height and index, player, current stone ("none" when
        /// GetCurrentStone returns null), camera and zoom, then currency, time scale and scale
        /// factor.
        /// </summary>
        public static string State(GameScene game)
        {
            var player = game.Player.transform.position;
            var stone = game.Stack.GetCurrentStone();
            var stoneText = stone == null ? "none" : $"{V(stone.transform.position)} velocity {V(stone.Velocity)}";
            return string.Join(Environment.NewLine,
                $"score {game.Score.Score}, best {HApi.Gameplay.GetBestScore()}, multiplier {game.Score.Multiplier}",
                $"tower height {F(game.Height.Height)}, index {game.Stack.CurrentIndex}",
                $"player {V(player)}, jump {game.Jump.State}, {(game.Player.Dead ? "dead" : "alive")}",
                $"stone {stoneText}",
                $"camera y {F(game.Camera.transform.position.y)}, background {game.Camera.backgroundColor}, zoom {F(game.Camera.orthographicSize)} (index {game.Zoomer.ZoomIndex}, {game.Zoomer.ZoomMode})",
                $"soft currency {HApi.Economy.SoftCurrency}, time scale {F(Time.timeScale)}, scale factor {F(DeviceDisplay.ScaleFactor)}");
        }

        /// <summary>
        /// A time line, then one line per target with world position, Euler rotation and local
        /// scale.
        /// </summary>
        public static string State(Transform[] targets)
        {
            var lines = new string[targets.Length];
            for (var i = 0; i < targets.Length; i++)
            {
                var t = targets[i];
                lines[i] = $"{t.name}: position {V(t.position)}, rotation {V(t.eulerAngles)}, scale {V(t.localScale)}";
            }

            return $"time {F(Time.time)}" + Environment.NewLine + string.Join(Environment.NewLine, lines);
        }

        /// <summary>
        /// Two decimals with the invariant culture, so 2.5f prints "2.50" and the decimal point
        /// stays "." whatever the system locale.
        /// </summary>
        private static string F(float value) => value.ToString("0.00", CultureInfo.InvariantCulture);

        /// <summary>
        /// Formats a vector's three components with F, e.g. (0.00, -2.00, 0.00).
        /// </summary>
        private static string V(Vector3 v) => $"({F(v.x)}, {F(v.y)}, {F(v.z)})";
    }
}
