// Stand-in of Silverlight's IsolatedStorageSettings: the app's settings, kept in a file of its isolated store.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace System.IO.IsolatedStorage
{
    public sealed class IsolatedStorageSettings
    {
        private const string FileName = "__ApplicationSettings";
        private static IsolatedStorageSettings applicationSettings;
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public static IsolatedStorageSettings ApplicationSettings
        {
            get { return applicationSettings ?? (applicationSettings = Load()); }
        }

        public object this[string key]
        {
            get { return values[key]; }
            set { values[key] = value; }
        }

        public bool TryGetValue<T>(string key, out T value)
        {
            bool found = values.TryGetValue(key, out object stored);
            value = found ? (T)stored : default(T);
            return found;
        }

        public void Save()
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            using (Stream stream = store.CreateFile(FileName))
            {
                JsonSerializer.Serialize(stream, values);
            }
        }

        /// <summary>Forgets what is in memory, as a new process of the app would.</summary>
        internal static void Reset() { applicationSettings = null; }

        private static IsolatedStorageSettings Load()
        {
            var settings = new IsolatedStorageSettings();
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (!store.FileExists(FileName)) { return settings; }
                using (Stream stream = store.OpenFile(FileName, FileMode.Open, FileAccess.Read))
                {
                    foreach (KeyValuePair<string, JsonElement> pair in JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(stream))
                    {
                        // After a reload only strings come back as themselves; any other value
                        // stays a JsonElement, so TryGetValue with its saved type throws
                        // InvalidCastException here, where the phone gives back the type that was
                        // saved.
                        settings.values[pair.Key] = pair.Value.ValueKind == JsonValueKind.String ? pair.Value.GetString() : (object)pair.Value;
                    }
                }
            }
            return settings;
        }
    }
}
