// Stand-in for the HFramework publisher API (HFramework.API): a small working replacement written from its callers; not HFramework's code.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using HFramework.Data;
using UnityEngine;

namespace HFramework.API
{
    public class AnalyticsParamData
    {
        public string Name { get; }
        public object Value { get; }

        public AnalyticsParamData(string name, object value)
        {
            Name = name;
            Value = value;
        }
    }

    public static class HApi
    {
        public static class Gameplay
        {
            private const string BestScoreKey = "BestScore";

            public static event Action<bool> OnGamePause;
            public static event Action OnGameContinue;

            /// <summary>True between StartGame and LoseGame.</summary>
            public static bool RunStarted { get; private set; }
            public static int CurrentScore { get; private set; }
            /// <summary>The clip last passed to PlayMusic.</summary>
            public static AudioClip CurrentMusic { get; private set; }

            static Gameplay()
            {
                // The scene's subscribers are destroyed without OnDestroy on a reset, so they are forgotten here.
                Engine.OnReset += () =>
                {
                    OnGamePause = null;
                    OnGameContinue = null;
                    RunStarted = false;
                    CurrentScore = 0;
                    CurrentMusic = null;
                };
            }

            public static void StartGame()
            {
                if (!RunStarted)
                {
                    RunStarted = true;
                    CurrentScore = 0;
                }
                Debug.Log("StartGame");
            }

            public static void LoseGame()
            {
                int best = GetBestScore();
                if (CurrentScore > best)
                {
                    best = CurrentScore;
                    DataStore.Save(BestScoreKey, best);
                }
                RunStarted = false;
                Debug.Log($"LoseGame: score {CurrentScore}, best {best}");
            }

            public static void SetCurrentScore(int score)
            {
                CurrentScore = score;
            }

            public static int GetBestScore()
            {
                return DataStore.Load(BestScoreKey, 0);
            }

            public static T GetCustomSave<T>() where T : new()
            {
                return DataStore.Load(CustomSaveKey(typeof(T)), new T());
            }

            public static void SetCustomSave<T>(T save)
            {
                DataStore.Save(CustomSaveKey(typeof(T)), save);
            }

            public static void PlayMusic(AudioClip clip)
            {
                CurrentMusic = clip;
                Debug.Log("Music: " + (clip != null ? clip.name : "none"));
            }

            /// <summary>Host side: the platform pauses or unpauses the game.</summary>
            public static void Pause(bool paused)
            {
                OnGamePause?.Invoke(paused);
            }

            /// <summary>Host side: the player chose to continue after losing.</summary>
            public static void Continue()
            {
                OnGameContinue?.Invoke();
            }

            private static string CustomSaveKey(Type type)
            {
                return "CustomSave_" + type.Name;
            }
        }

        public static class Economy
        {
            private const string SoftCurrencyKey = "SoftCurrency";

            public static int SoftCurrency => DataStore.Load(SoftCurrencyKey, 0);

            public static void AddSoftCurrency(int amount)
            {
                DataStore.Save(SoftCurrencyKey, SoftCurrency + amount);
            }
        }

        public static class Utils
        {
            private static readonly Dictionary<Type, object> configs = new Dictionary<Type, object>();

            /// <summary>Reads `TypeName.json` next to the program once and keeps it.</summary>
            public static T GetConfig<T>() where T : class
            {
                if (!configs.TryGetValue(typeof(T), out var config))
                {
                    string path = Path.Combine(AppContext.BaseDirectory, typeof(T).Name + ".json");
                    if (!File.Exists(path))
                    {
                        throw new FileNotFoundException("HFramework stand-in: config file not found", path);
                    }
                    config = JsonSerializer.Deserialize<T>(File.ReadAllText(path), DataStore.Options);
                    configs[typeof(T)] = config;
                }
                return (T)config;
            }

            public static void SendAnalyticsEvent(string name, params AnalyticsParamData[] parameters)
            {
                string values = string.Concat(parameters.Select(p => " " + p.Name + "=" + Convert.ToString(p.Value, CultureInfo.InvariantCulture)));
                Debug.Log("Analytics: " + name + values);
            }

            public static bool IsCustomRewardAdReady()
            {
                return true;
            }

            /// <summary>The stand-in ad is watched to the end at once.</summary>
            public static void ShowCustomRewardAd(Action<bool> callback)
            {
                Debug.Log("RewardAd: shown, completed");
                callback?.Invoke(true);
            }
        }

        /// <summary>The framework's own canvases, made on first use and again after they are destroyed.</summary>
        public static class UI
        {
            private static Canvas gameplayCanvas;
            private static Canvas windowsCanvas;

            public static Canvas GameplayCanvas => Ensure(ref gameplayCanvas, "HFramework GameplayCanvas");
            public static Canvas WindowsCanvas => Ensure(ref windowsCanvas, "HFramework WindowsCanvas");

            private static Canvas Ensure(ref Canvas canvas, string name)
            {
                if (canvas == null)
                {
                    var root = new GameObject(name, typeof(RectTransform), typeof(Canvas));
                    canvas = root.GetComponent<Canvas>();
                }
                return canvas;
            }
        }
    }
}
