// Stand-in for HFramework's persistence (HFramework.Data): a small JSON file store under Application.persistentDataPath; not HFramework's code.
using System.IO;
using System.Text.Json;
using UnityEngine;

namespace HFramework.Data
{
    /// <summary>Keeps one JSON file per key in a folder under Application.persistentDataPath (read at each access).</summary>
    public static class DataStore
    {
        internal static readonly JsonSerializerOptions Options = new JsonSerializerOptions
        {
            IncludeFields = true,
            PropertyNameCaseInsensitive = true,
            WriteIndented = true
        };

        public static string Folder => Path.Combine(Application.persistentDataPath, "HFramework");

        public static string PathOf(string key)
        {
            return Path.Combine(Folder, key + ".json");
        }

        public static T Load<T>(string key, T fallback)
        {
            string path = PathOf(key);
            return File.Exists(path) ? JsonSerializer.Deserialize<T>(File.ReadAllText(path), Options) : fallback;
        }

        public static void Save<T>(string key, T value)
        {
            Directory.CreateDirectory(Folder);
            File.WriteAllText(PathOf(key), JsonSerializer.Serialize(value, Options));
        }
    }
}
