// Stand-in for the RPC library's message: a name and a set of typed values by key, which travels between the client
// and the helper program as bytes.
using System;
using System.Collections.Generic;
using System.IO;

namespace FastRPC
{
    public class Message
    {
        // The value types a message carries, in the order of their tags on the wire.
        static readonly Type[] Types = { typeof(string), typeof(bool), typeof(int), typeof(bool[]), typeof(float[]), typeof(int[]), typeof(string[]) };

        readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public Message(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public bool Contains(string key) => _values.ContainsKey(key);

        public void SetString(string key, string value) => _values[key] = value ?? string.Empty;
        public void SetBool(string key, bool value) => _values[key] = value;
        public void SetInt(string key, int value) => _values[key] = value;
        public void SetBoolArray(string key, bool[] value) => _values[key] = (bool[])value.Clone();
        public void SetFloatArray(string key, float[] value) => _values[key] = (float[])value.Clone();
        public void SetIntArray(string key, int[] value) => _values[key] = (int[])value.Clone();
        public void SetStringArray(string key, string[] value) => _values[key] = (string[])value.Clone();

        public string GetString(string key) => Get<string>(key);
        public bool GetBool(string key) => Get<bool>(key);
        public int GetInt(string key) => Get<int>(key);
        public bool[] GetBoolArray(string key) => Get<bool[]>(key);
        public float[] GetFloatArray(string key) => Get<float[]>(key);
        public int[] GetIntArray(string key) => Get<int[]>(key);
        public string[] GetStringArray(string key) => Get<string[]>(key);

        T Get<T>(string key)
        {
            if (!_values.TryGetValue(key, out object value))
                throw new KeyNotFoundException($"Message '{Name}' has no value '{key}'.");
            return (T)value;
        }

        /// <summary>The message as it is now: its name, then each value as key, type tag and value.</summary>
        internal byte[] ToBytes()
        {
            var stream = new MemoryStream();
            using (var writer = new BinaryWriter(stream))
            {
                writer.Write(Name);
                writer.Write(_values.Count);
                foreach (KeyValuePair<string, object> pair in _values)
                {
                    writer.Write(pair.Key);
                    writer.Write((byte)Array.IndexOf(Types, pair.Value.GetType()));
                    switch (pair.Value)
                    {
                        case string s: writer.Write(s); break;
                        case bool b: writer.Write(b); break;
                        case int i: writer.Write(i); break;
                        case bool[] bools: WriteArray(writer, bools, writer.Write); break;
                        case float[] floats: WriteArray(writer, floats, writer.Write); break;
                        case int[] ints: WriteArray(writer, ints, writer.Write); break;
                        case string[] strings: WriteArray(writer, strings, writer.Write); break;
                    }
                }
            }
            return stream.ToArray();
        }

        internal static Message FromBytes(byte[] bytes)
        {
            using (var reader = new BinaryReader(new MemoryStream(bytes)))
            {
                var message = new Message(reader.ReadString());
                for (int count = reader.ReadInt32(); count > 0; count--)
                {
                    string key = reader.ReadString();
                    switch (reader.ReadByte())
                    {
                        case 0: message._values[key] = reader.ReadString(); break;
                        case 1: message._values[key] = reader.ReadBoolean(); break;
                        case 2: message._values[key] = reader.ReadInt32(); break;
                        case 3: message._values[key] = ReadArray(reader, reader.ReadBoolean); break;
                        case 4: message._values[key] = ReadArray(reader, reader.ReadSingle); break;
                        case 5: message._values[key] = ReadArray(reader, reader.ReadInt32); break;
                        case 6: message._values[key] = ReadArray(reader, reader.ReadString); break;
                        default: throw new InvalidDataException($"Message '{message.Name}': unknown type of value '{key}'.");
                    }
                }
                return message;
            }
        }

        static void WriteArray<T>(BinaryWriter writer, T[] values, Action<T> write)
        {
            writer.Write(values.Length);
            foreach (T value in values)
                write(value);
        }

        static T[] ReadArray<T>(BinaryReader reader, Func<T> read)
        {
            var values = new T[reader.ReadInt32()];
            for (int i = 0; i < values.Length; i++)
                values[i] = read();
            return values;
        }
    }
}
