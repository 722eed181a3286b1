// Stand-in for the RPC library's message: a name and a set of typed values by key.
using System;
using System.Collections.Generic;

namespace FastRPC
{
    public class Message
    {
        readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public Message(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public bool Contains(string key) => _values.ContainsKey(key);

        public void SetString(string key, string value) => _values[key] = value;
        public void SetBool(string key, bool value) => _values[key] = value;
        public void SetInt(string key, int value) => _values[key] = value;
        public void SetBoolArray(string key, bool[] value) => _values[key] = (bool[])value?.Clone();
        public void SetFloatArray(string key, float[] value) => _values[key] = (float[])value?.Clone();
        public void SetIntArray(string key, int[] value) => _values[key] = (int[])value?.Clone();
        public void SetStringArray(string key, string[] value) => _values[key] = (string[])value?.Clone();

        public string GetString(string key) => Get<string>(key);
        public bool GetBool(string key) => Get<bool>(key);
        public int GetInt(string key) => Get<int>(key);
        public bool[] GetBoolArray(string key) => Get<bool[]>(key);
        public float[] GetFloatArray(string key) => Get<float[]>(key);
        public int[] GetIntArray(string key) => Get<int[]>(key);
        public string[] GetStringArray(string key) => Get<string[]>(key);

        /// <summary>A copy carrying the values as they are now, as sending one would.</summary>
        internal Message Snapshot()
        {
            var copy = new Message(Name);
            foreach (KeyValuePair<string, object> pair in _values)
                copy._values[pair.Key] = pair.Value is Array array ? array.Clone() : pair.Value;
            return copy;
        }

        T Get<T>(string key)
        {
            if (!_values.TryGetValue(key, out object value))
                throw new KeyNotFoundException($"Message '{Name}' has no value '{key}'.");
            return (T)value;
        }
    }
}
