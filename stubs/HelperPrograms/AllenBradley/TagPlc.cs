// Stand-in for the PLCs behind the Allen-Bradley helper program: each address answers as a PLC whose tags are a
// table of values (bool, float or int) kept in this program, shared by every client of the program. A write creates
// its tag; reading a tag that does not exist fails for that tag only. Tags are named as the driver's panels show
// them: prefix + (offset + i); bits of the "mlc", "mlc1100" and "slc505" links are prefix + (offset + i / 16) + "/" +
// (i % 16).
using System;
using System.Collections.Generic;
using FastRPC;

/// <summary>A simulated PLC's tag table.</summary>
class TagPlc
{
    static readonly Dictionary<string, TagPlc> Plcs = new Dictionary<string, TagPlc>();

    readonly Dictionary<string, object> _tags = new Dictionary<string, object>();

    /// <summary>The PLC at that address.</summary>
    public static TagPlc At(string address)
    {
        lock (Plcs)
        {
            if (!Plcs.TryGetValue(address.Trim(), out TagPlc plc))
                Plcs[address.Trim()] = plc = new TagPlc();
            return plc;
        }
    }

    public void Set(string tag, object value)
    {
        lock (_tags)
            _tags[tag] = value;
    }

    /// <summary>The tag's value converted to T; false when the tag does not exist.</summary>
    public bool TryGet<T>(string tag, out T value)
    {
        lock (_tags)
        {
            if (_tags.TryGetValue(tag, out object stored))
            {
                value = (T)Convert.ChangeType(stored, typeof(T));
                return true;
            }
        }
        value = default;
        return false;
    }
}

/// <summary>One client's link: answers each request with a reply of the same name.</summary>
class TagPlcSession
{
    TagPlc _plc;
    string _driver;

    public Message Answer(Message request)
    {
        var reply = new Message(request.Name);
        switch (request.Name)
        {
            case "Connect":
                Connect(request, reply);
                break;
            case "Disconnect":
            case "Shutdown":
                _plc = null;
                reply.SetBool("ok", true);
                break;
            case "ReadWrite":
                ReadWrite(request, reply);
                break;
            default:
                Refuse(reply, "Unknown request " + request.Name);
                break;
        }
        return reply;
    }

    void Connect(Message request, Message reply)
    {
        if (_plc != null)
        {
            Refuse(reply, "Already connected");
            return;
        }

        string address = request.Contains("ip") ? request.GetString("ip") : string.Empty;
        if (string.IsNullOrWhiteSpace(address))
        {
            Refuse(reply, "No PLC address");
            return;
        }

        _plc = TagPlc.At(address);
        _driver = request.Contains("driver") ? request.GetString("driver") : string.Empty;
        reply.SetBool("ok", true);
    }

    void ReadWrite(Message request, Message reply)
    {
        if (_plc == null)
        {
            Refuse(reply, "Driver is disconnected");
            return;
        }

        Write(request, reply, "b", (m, k) => m.GetBoolArray(k));
        Write(request, reply, "r", (m, k) => m.GetFloatArray(k));
        Write(request, reply, "i", (m, k) => m.GetIntArray(k));
        Read<bool>(request, reply, "b", (m, k, v) => m.SetBoolArray(k, v));
        Read<float>(request, reply, "r", (m, k, v) => m.SetFloatArray(k, v));
        Read<int>(request, reply, "i", (m, k, v) => m.SetIntArray(k, v));
        reply.SetBool("ok", true);
    }

    void Write<T>(Message request, Message reply, string type, Func<Message, string, T[]> getValues)
    {
        string key = "w/" + type + "/";
        if (!request.Contains(key + "values"))
            return;

        T[] values = getValues(request, key + "values");
        string prefix = request.GetString(key + "prefix");
        int offset = request.GetInt(key + "offset");
        var results = new bool[values.Length];
        var infos = new string[values.Length];
        for (int i = 0; i < values.Length; i++)
        {
            _plc.Set(TagName(prefix, offset, i, type == "b"), values[i]);
            results[i] = true;
            infos[i] = string.Empty;
        }
        reply.SetBoolArray(key + "results", results);
        reply.SetStringArray(key + "infos", infos);
    }

    void Read<T>(Message request, Message reply, string type, Action<Message, string, T[]> setValues)
    {
        string key = "r/" + type + "/";
        if (!request.Contains(key + "count"))
            return;

        int count = request.GetInt(key + "count");
        string prefix = request.GetString(key + "prefix");
        int offset = request.GetInt(key + "offset");
        var values = new T[count];
        var results = new bool[count];
        var infos = new string[count];
        for (int i = 0; i < count; i++)
        {
            string tag = TagName(prefix, offset, i, type == "b");
            results[i] = _plc.TryGet(tag, out values[i]);
            infos[i] = results[i] ? string.Empty : "Unknown tag " + tag;
        }
        setValues(reply, key + "values", values);
        reply.SetBoolArray(key + "results", results);
        reply.SetStringArray(key + "infos", infos);
    }

    string TagName(string prefix, int offset, int index, bool bit)
    {
        bool wordBits = bit && (_driver == "mlc" || _driver == "mlc1100" || _driver == "slc505");
        return wordBits
            ? $"{prefix}{offset + index / 16}/{index % 16}"
            : $"{prefix}{offset + index}";
    }

    static void Refuse(Message reply, string error)
    {
        reply.SetBool("ok", false);
        reply.SetString("error", error);
    }
}
