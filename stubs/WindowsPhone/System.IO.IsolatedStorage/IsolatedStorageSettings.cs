// Stand-in for System.IO.IsolatedStorage.IsolatedStorageSettings: the phone's per-app key/value settings,
// kept as JSON (each value beside its type name) in the app's isolated store file __ApplicationSettings.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace System.IO.IsolatedStorage
{
    /// <summary>
    /// On the phone these settings are also saved when the app closes, and Keys, Values, Count and
    /// Clear exist. Here only Save writes the file, and those members are absent.
    /// </summary>
    public sealed class IsolatedStorageSettings
    {
        private const string FileName = "__ApplicationSettings";
        private static IsolatedStorageSettings _applicationSettings;
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        private IsolatedStorageSettings()
        {
            Reload();
        }

        public static IsolatedStorageSettings ApplicationSettings
        {
            get { return _applicationSettings ?? (_applicationSettings = new IsolatedStorageSettings()); }
        }

        public object this[string key]
        {
            get { return _values[key]; }
            set { _values[key] = value; }
        }

        public bool Contains(string key) { return _values.ContainsKey(key); }

        /// <summary>Throws ArgumentException when the key is already there, as the phone does.</summary>
        public void Add(string key, object value) { _values.Add(key, value); }

        public bool Remove(string key) { return _values.Remove(key); }

        public bool TryGetValue<T>(string key, out T value)
        {
            object stored;
            if (_values.TryGetValue(key, out stored) && stored is T)
            {
                value = (T)stored;
                return true;
            }
            value = default(T);
            return false;
        }

        public void Save()
        {
            var entries = _values.ToDictionary(p => p.Key, p => new Entry
            {
                Type = p.Value == null ? null : p.Value.GetType().AssemblyQualifiedName,
                Value = p.Value == null ? null : JsonSerializer.SerializeToElement(p.Value, p.Value.GetType())
            });
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            using (var stream = store.CreateFile(FileName))
            {
                JsonSerializer.Serialize(stream, entries, new JsonSerializerOptions { WriteIndented = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping });
            }
        }

        /// <summary>Reads the saved file into this instance.</summary>
        private void Reload()
        {
            _values.Clear();
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (!store.FileExists(FileName)) return;
                Dictionary<string, Entry> entries;
                using (var stream = store.OpenFile(FileName, FileMode.Open, FileAccess.Read))
                {
                    entries = JsonSerializer.Deserialize<Dictionary<string, Entry>>(stream);
                }
                foreach (var entry in entries)
                {
                    _values[entry.Key] = entry.Value.Type == null ? null
                        : entry.Value.Value.Value.Deserialize(ResolveType(entry.Value.Type));
                }
            }
        }

        private static Type ResolveType(string name)
        {
            var type = Type.GetType(name, false);
            if (type != null) return type;
            // The app may be loaded from its build folder rather than by name: look among the loaded assemblies.
            string fullName = name.Split(',')[0].Trim();
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                type = assembly.GetType(fullName, false);
                if (type != null) return type;
            }
            throw new InvalidDataException("Unknown type in application settings: " + name);
        }

        private sealed class Entry
        {
            public string Type { get; set; }
            public JsonElement? Value { get; set; }
        }
    }
}
