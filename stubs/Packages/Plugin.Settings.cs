// Stands in for Plugin.Settings: the app's settings, kept in settings.json in the phone's data
// folder (read at first use, written on every change) so that they survive a restart.
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.Settings.Abstractions;
using Stubs;

namespace Plugin.Settings.Abstractions
{
    public interface ISettings
    {
        bool AddOrUpdateValue(string key, bool value, string fileName = null);
        bool AddOrUpdateValue(string key, double value, string fileName = null);
        bool AddOrUpdateValue(string key, int value, string fileName = null);
        bool AddOrUpdateValue(string key, long value, string fileName = null);
        bool AddOrUpdateValue(string key, string value, string fileName = null);
        bool GetValueOrDefault(string key, bool defaultValue, string fileName = null);
        double GetValueOrDefault(string key, double defaultValue, string fileName = null);
        int GetValueOrDefault(string key, int defaultValue, string fileName = null);
        long GetValueOrDefault(string key, long defaultValue, string fileName = null);
        string GetValueOrDefault(string key, string defaultValue, string fileName = null);
    }
}

namespace Plugin.Settings
{
    public static class CrossSettings
    {
        public static ISettings Current { get; } = new FileSettings();
    }

    class FileSettings : ISettings
    {
        JObject values;
        string valuesPath;

        string FilePath => Path.Combine(Phone.DataFolder, "settings.json");

        // Read again when the data folder changes.
        JObject Values
        {
            get
            {
                if (values == null || valuesPath != FilePath)
                {
                    valuesPath = FilePath;
                    values = File.Exists(FilePath) ? JObject.Parse(File.ReadAllText(FilePath)) : new JObject();
                }
                return values;
            }
        }

        T Get<T>(string key, T defaultValue)
        {
            lock (this)
                return Values.TryGetValue(key, out var token) ? token.ToObject<T>() : defaultValue;
        }

        bool Set(string key, JToken value)
        {
            lock (this)
            {
                if (Values.TryGetValue(key, out var old) && JToken.DeepEquals(old, value))
                    return true;
                Values[key] = value;
                // Written whole and then moved in place, as a phone's settings store is never
                // seen half written.
                File.WriteAllText(FilePath + ".new", Values.ToString(Formatting.Indented));
                if (File.Exists(FilePath))
                    File.Replace(FilePath + ".new", FilePath, null);
                else
                    File.Move(FilePath + ".new", FilePath);
                return true;
            }
        }

        /// <summary>
        /// fileName is ignored by every overload here, so all keys share one settings.json, whereas
        /// the plugin keeps the values of a named settings file apart from the default ones.
        /// </summary>
        public bool AddOrUpdateValue(string key, bool value, string fileName = null) => Set(key, value);
        public bool AddOrUpdateValue(string key, double value, string fileName = null) => Set(key, value);
        public bool AddOrUpdateValue(string key, int value, string fileName = null) => Set(key, value);
        public bool AddOrUpdateValue(string key, long value, string fileName = null) => Set(key, value);
        public bool AddOrUpdateValue(string key, string value, string fileName = null) => Set(key, value);
        public bool GetValueOrDefault(string key, bool defaultValue, string fileName = null) => Get(key, defaultValue);
        public double GetValueOrDefault(string key, double defaultValue, string fileName = null) => Get(key, defaultValue);
        public int GetValueOrDefault(string key, int defaultValue, string fileName = null) => Get(key, defaultValue);
        public long GetValueOrDefault(string key, long defaultValue, string fileName = null) => Get(key, defaultValue);
        public string GetValueOrDefault(string key, string defaultValue, string fileName = null) => Get(key, defaultValue);
    }
}
