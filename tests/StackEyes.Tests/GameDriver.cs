using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using BravoVio.StackEyes.Gameconfig;
using BravoVio.StackEyes.Gameplay.Game.Player;
using BravoVio.StackEyes.Gameplay.Game.Stack.Containers;
using BravoVio.StackEyes.Gameplay.Game.Stack.Obstacles;
using HFramework.API;
using StackEyes.Example;
using UnityEngine;

namespace StackEyes.Tests
{
    /// <summary>
    /// Drives the game scene as the example host does: a fresh engine, save folder and data folder per test, the
    /// scene built by SceneBuilder with a fixed random seed and its first frame run, taps, frames and condition waits.
    /// Dispose resets the engine, restores the cached config and the screen's dpi and deletes the folders.
    /// </summary>
    public sealed class GameDriver : IDisposable
    {
        private static readonly JsonSerializerOptions CopyOptions = new JsonSerializerOptions { IncludeFields = true };
        private readonly string folder;
        private readonly string savedConfig;
        private readonly float dpi = DisplayMetricsAndroid.Dpi;

        private readonly Dictionary<Stone, float> starts = new Dictionary<Stone, float>();

        public GameDriver()
        {
            Engine.Reset();
            EffectProbe.Copies.Clear();
            folder = Directory.CreateTempSubdirectory("StackEyesTests").FullName;
            Application.persistentDataPath = Path.Combine(folder, "PersistentData");
            Application.dataPath = Path.Combine(folder, "Game", "Assets");
            Directory.CreateDirectory(Application.dataPath);
            savedConfig = JsonSerializer.Serialize(Config, CopyOptions);
        }

        /// <summary>The framework's cached config object: change it before Build, it is restored on Dispose.</summary>
        public static StackEyesCustomConfig Config => HApi.Utils.GetConfig<StackEyesCustomConfig>();

        public GameScene Game { get; private set; }

        public JumpController.StateEnum Jump => Game.Jump.State;

        public Stone Current => Game.Stack.GetCurrentStone();

        /// <summary>Builds the game scene and runs its first frame, as the example does.</summary>
        public GameScene Build()
        {
            Game = SceneBuilder.BuildGame();
            // The game seeds its random numbers from the clock in Awake; a fixed seed makes each test play the same.
            UnityEngine.Random.InitState(0);
            Engine.Step();
            // Where each stone starts is one end of its path.
            Game.Spawn.OnStoneCreated += stone => starts[stone] = Mathf.Abs(stone.transform.position.x);
            return Game;
        }

        /// <summary>The example's restart: unload, then build again.</summary>
        public GameScene Restart()
        {
            Engine.UnloadScene();
            return Build();
        }

        public static void Tap()
        {
            Engine.PointerDown();
            Engine.Step();
            Engine.PointerUp();
            Engine.Step();
        }

        public static void Down()
        {
            Engine.PointerDown();
            Engine.Step();
        }

        public static void Up()
        {
            Engine.PointerUp();
            Engine.Step();
        }

        /// <summary>Steps frames until the condition holds; false if it does not within maxFrames.</summary>
        public static bool StepUntil(Func<bool> condition, int maxFrames = 600)
        {
            for (var i = 0; i < maxFrames; i++)
            {
                if (condition())
                {
                    return true;
                }

                Engine.Step();
            }

            return condition();
        }

        public void StepUntilStanding()
        {
            if (!StepUntil(() => Jump == JumpController.StateEnum.Standing))
            {
                throw new InvalidOperationException("The player never stood again.");
            }
        }

        /// <summary>
        /// From standing, jumps so that the player comes down on the approaching stone where it is at atX (the
        /// tower's centre by default), give or take within. While easy stacking is on, the game marks the stone
        /// green and stops it at the centre, so any jump that lands after it gets there will do. Otherwise the
        /// stone is met where it will be: its path (between the bounds it started from) is planned ahead, with
        /// jumps to let it pass under first when it would hit the standing player before. Returns the stone once
        /// the player stands or dies.
        /// </summary>
        public Stone LandNextStone(float atX = 0f, float within = 0.5f)
        {
            StepUntilStanding();
            var stone = Current;
            if (stone == null || stone.StackedUp)
            {
                throw new InvalidOperationException("No stone approaches.");
            }

            var look = stone.GetComponent<SpriteRenderer>();
            StepUntil(() => look.color.b < 0.5f, 5);
            if (look.color.g > 0.9f && look.color.r < 0.1f)
            {
                StepUntil(() => FramesTo(stone) <= Flight || stone.Velocity.x == 0f, 1200);
            }
            else
            {
                var start = Engine.FrameCount;
                var plan = Plan(stone, atX, within);
                Console.WriteLine($"frame {start}: plan taps {string.Join(", ", plan)} for the stone at {stone.transform.position.x} moving {stone.Velocity.x} to land at {atX}");
                foreach (var dodge in plan.Take(plan.Count - 1))
                {
                    Engine.Step(dodge - (Engine.FrameCount - start));
                    Tap();
                    StepUntilStanding();
                }

                Engine.Step(plan[plan.Count - 1] - (Engine.FrameCount - start));
            }

            Tap();
            StepUntil(() => Jump == JumpController.StateEnum.Standing || Game.Player.Dead);
            Console.WriteLine($"frame {Engine.FrameCount}: came down with the stone at {stone.transform.position.x}");
            return stone;
        }

        /// <summary>Frames from a tap until the player comes down onto a stone on the tower top.</summary>
        private const float Flight = 86f;

        /// <summary>Frames from a tap until the player stands on the tower top again.</summary>
        private const int Hop = 91;

        /// <summary>
        /// Taps (frames from now): jumps that let the stone pass under the player, then the one that lands the
        /// player on the stone at atX. Searched from the earliest standing time on.
        /// </summary>
        private List<int> Plan(Stone stone, float atX, float within)
        {
            var x0 = stone.transform.position.x;
            var v = stone.Velocity.x;
            var bound = starts[stone];
            float X(float frames) => Ahead(x0, v, bound, frames / 60f * Time.timeScale);
            bool Clear(int from, int to) => Enumerable.Range(from, Math.Max(0, to - from + 1)).All(t => Mathf.Abs(X(t)) >= 1.35f);
            var paths = new SortedDictionary<int, List<int>> { [0] = new List<int>() };
            while (paths.Count > 0)
            {
                var (stand, dodges) = paths.First();
                paths.Remove(stand);
                for (var tap = stand; tap < stand + 600 && Clear(tap, tap + 6); tap++)
                {
                    // The best tap of the first run of taps that land within reach.
                    float Miss(int frame) => Mathf.Abs(X(frame + Flight) - atX);
                    if (Miss(tap) <= within)
                    {
                        while (Miss(tap + 1) < Miss(tap) && Clear(tap + 1, tap + 7))
                        {
                            tap++;
                        }

                        return dodges.Append(tap).ToList();
                    }

                    var landing = tap + Hop;
                    if (dodges.Count < 4 && Clear(tap + (int)Flight - 3, landing + 2) && !paths.ContainsKey(landing + 2))
                    {
                        paths[landing + 2] = dodges.Append(tap).ToList();
                    }
                }
            }

            throw new InvalidOperationException($"No jump meets the stone at {x0} moving {v} toward {atX}.");
        }

        /// <summary>
        /// Where a stone at x moving at v between -bound and bound is after the given seconds. At each end the
        /// stone turns on the physics step after it passes the end, half a step (0.01 s) late on average.
        /// </summary>
        private static float Ahead(float x, float v, float bound, float seconds)
        {
            var start = v > 0 ? x + bound : 3f * bound - x;
            var travel = Mathf.Abs(v) * seconds;
            var turns = (int)((start + travel) / (2f * bound)) - (int)(start / (2f * bound));
            var phase = (start + travel - turns * Mathf.Abs(v) * 0.01f) % (4f * bound);
            return phase <= 2f * bound ? phase - bound : 3f * bound - phase;
        }

        /// <summary>Frames until the moving stone reaches x, or null when it does not move toward x.</summary>
        public static float? FramesTo(Stone stone, float x = 0f)
        {
            var distance = x - stone.transform.position.x;
            var v = stone.Velocity.x;
            if (Mathf.Abs(v) < 0.01f || distance * v < 0)
            {
                return null;
            }

            return distance / v * 60f;
        }

        /// <summary>A loose stone of the scene's stone pool at (x, y), as the spawners hand them out.</summary>
        public Stone Stone(float x, float y)
        {
            var stone = Find<ListStoneContainer>("Stones").Create(0);
            stone.SetActive(true);
            stone.transform.position = new Vector3(x, y, 0);
            return stone.GetComponent<Stone>();
        }

        public T Find<T>(string name = null) where T : Component
        {
            return Game.Root.GetComponentsInChildren<T>(true).First(c => name == null || c.name == name);
        }

        /// <summary>Copies of an effect template made from now on (CFX_SpawnSystem copies are named after it).</summary>
        public List<GameObject> Watch(string effect)
        {
            var template = Game.Effects.First(e => e.name == effect);
            template.AddComponent<EffectProbe>().Effect = effect;
            return EffectProbe.Copies[effect] = new List<GameObject>();
        }

        public void Dispose()
        {
            Engine.Reset();
            DisplayMetricsAndroid.Dpi = dpi;
            var config = Config;
            var saved = JsonSerializer.Deserialize<StackEyesCustomConfig>(savedConfig, CopyOptions);
            foreach (var field in typeof(StackEyesCustomConfig).GetFields())
            {
                field.SetValue(config, field.GetValue(saved));
            }

            try
            {
                Directory.Delete(folder, true);
            }
            catch (IOException)
            {
            }
        }
    }

    /// <summary>Put on an effect template, its copies report themselves when they are enabled.</summary>
    public class EffectProbe : MonoBehaviour
    {
        public static readonly Dictionary<string, List<GameObject>> Copies = new Dictionary<string, List<GameObject>>();

        public string Effect;

        private void OnEnable()
        {
            if (Copies.TryGetValue(Effect, out var copies) && !copies.Contains(gameObject))
            {
                copies.Add(gameObject);
            }
        }
    }
}
