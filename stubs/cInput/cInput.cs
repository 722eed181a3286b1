// Stand-in for the cInput key-binding asset: named actions bound to a primary and a secondary input (a key
// name, or a mouse movement such as "Mouse Up" or "Mouse Wheel Down"), axes made of a negative and a
// positive action, read from the engine's Input. The default bindings are kept for ResetInputs. The "HT"
// (hit test) variants answer only while the pointer is not over the user interface.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class cInput
{
    class Binding
    {
        public string Primary, Secondary;
        public string DefaultPrimary, DefaultSecondary;
    }

    static readonly Dictionary<string, Binding> Bindings = new Dictionary<string, Binding>();
    static readonly List<string> Order = new List<string>();
    static readonly Dictionary<string, (string negative, string positive)> Axes = new Dictionary<string, (string, string)>();

    const string NoKey = "None";

    // Mouse movements: the engine axis and the sign that counts.
    static readonly Dictionary<string, (string axis, float sign)> MouseInputs = new Dictionary<string, (string, float)>
    {
        { "Mouse Up", ("Mouse Y", 1f) },
        { "Mouse Down", ("Mouse Y", -1f) },
        { "Mouse Right", ("Mouse X", 1f) },
        { "Mouse Left", ("Mouse X", -1f) },
        { "Mouse Wheel Up", ("Mouse ScrollWheel", 1f) },
        { "Mouse Wheel Down", ("Mouse ScrollWheel", -1f) },
    };

    public static void Clear()
    {
        Bindings.Clear();
        Order.Clear();
        Axes.Clear();
    }

    // Defines the action with its default inputs.
    public static void SetKey(string action, string primary) => SetKey(action, primary, NoKey);

    public static void SetKey(string action, string primary, string secondary)
    {
        if (!Bindings.TryGetValue(action, out Binding binding))
        {
            binding = new Binding();
            Bindings[action] = binding;
            Order.Add(action);
        }
        binding.Primary = binding.DefaultPrimary = Normalize(primary);
        binding.Secondary = binding.DefaultSecondary = Normalize(secondary);
    }

    public static void SetAxis(string axis, string negativeAction, string positiveAction)
    {
        Axes[axis] = (negativeAction, positiveAction);
    }

    // Every action back to the inputs it was defined with.
    public static void ResetInputs()
    {
        foreach (Binding binding in Bindings.Values)
        {
            binding.Primary = binding.DefaultPrimary;
            binding.Secondary = binding.DefaultSecondary;
        }
    }

    // Binds the action's primary input.
    public static void ChangeKey(string action, string primary)
    {
        if (Bindings.TryGetValue(action, out Binding binding)) binding.Primary = Normalize(primary);
        else Debug.LogError("cInput: the action '" + action + "' is not defined.");
    }

    public static bool IsKeyDefined(string action) => action != null && Bindings.ContainsKey(action);

    // Whether an action other than the excluded ones has the key as its primary input; gives that action.
    public static bool KeyIsAssigned(string key, out string action, string[] exclude)
    {
        action = null;
        string name = Normalize(key);
        if (name == NoKey) return false;
        foreach (string candidate in Order)
        {
            if (exclude != null && Array.IndexOf(exclude, candidate) >= 0) continue;
            if (Bindings[candidate].Primary == name)
            {
                action = candidate;
                return true;
            }
        }
        return false;
    }

    // The name of the action's primary input ("None" when unbound).
    public static string GetText(string action) => Bindings.TryGetValue(action, out Binding binding) ? binding.Primary : NoKey;

    // The name of the first input bound to the action, for labels ("None" when there is none).
    public static string GetKeyText(string action)
    {
        if (!Bindings.TryGetValue(action, out Binding binding)) return NoKey;
        return binding.Primary != NoKey ? binding.Primary : binding.Secondary;
    }

    public static string[] PrintInputs()
    {
        var lines = new List<string>();
        foreach (string action in Order)
            lines.Add(action + ": " + Bindings[action].Primary + ", " + Bindings[action].Secondary);
        foreach (KeyValuePair<string, (string negative, string positive)> axis in Axes)
            lines.Add(axis.Key + ": " + axis.Value.negative + " / " + axis.Value.positive);
        return lines.ToArray();
    }

    // The key code of a key name (any case); None for an empty or unknown name.
    public static KeyCode _ConvertString2Key(string name)
    {
        if (string.IsNullOrEmpty(name) || char.IsDigit(name[0]) || name[0] == '-') return KeyCode.None;
        return Enum.TryParse(name, true, out KeyCode code) && Enum.IsDefined(typeof(KeyCode), code) ? code : KeyCode.None;
    }

    // True while the pointer is over the user interface.
    public static bool HitTest() => UICamera.hoveredObject != null;

    public static bool GetKey(string action) => Read(action, Held);
    public static bool GetKeyDown(string action) => Read(action, Pressed);
    public static bool GetKeyUp(string action) => Read(action, Released);
    public static bool GetButtonDown(string action) => GetKeyDown(action);
    public static bool GetKeyHT(string action) => !HitTest() && GetKey(action);
    public static bool GetKeyDownHT(string action) => !HitTest() && GetKeyDown(action);

    public static bool GetMouseButton(int button) => Input.GetMouseButton(button);
    public static bool GetMouseButtonDown(int button) => Input.GetMouseButtonDown(button);
    public static bool GetMouseButtonUp(int button) => Input.GetMouseButtonUp(button);
    public static bool GetMouseButtonHT(int button) => !HitTest() && GetMouseButton(button);
    public static bool GetMouseButtonDownHT(int button) => !HitTest() && GetMouseButtonDown(button);
    public static bool GetMouseButtonUpHT(int button) => !HitTest() && GetMouseButtonUp(button);

    // The positive action's amount minus the negative one's: 1 for a held key, the movement for the mouse.
    public static float GetAxis(string axis)
    {
        if (!Axes.TryGetValue(axis, out (string negative, string positive) actions)) return 0f;
        return Amount(actions.positive) - Amount(actions.negative);
    }

    static float Amount(string action)
    {
        if (!Bindings.TryGetValue(action, out Binding binding)) return 0f;
        return Mathf.Max(InputAmount(binding.Primary), InputAmount(binding.Secondary));
    }

    static float InputAmount(string input)
    {
        if (MouseInputs.TryGetValue(input, out (string axis, float sign) mouse))
            return Mathf.Max(0f, Input.GetAxis(mouse.axis) * mouse.sign);
        KeyCode code = _ConvertString2Key(input);
        return code != KeyCode.None && Input.GetKey(code) ? 1f : 0f;
    }

    static bool Read(string action, Func<string, bool> test)
    {
        // An action that is not defined reads as not pressed.
        if (!Bindings.TryGetValue(action, out Binding binding)) return false;
        return test(binding.Primary) || test(binding.Secondary);
    }

    // A mouse movement counts as held while it goes on; it has no press or release.
    static bool Held(string input) => InputAmount(input) > 0f;

    static bool Pressed(string input)
    {
        KeyCode code = _ConvertString2Key(input);
        return code != KeyCode.None && Input.GetKeyDown(code);
    }

    static bool Released(string input)
    {
        KeyCode code = _ConvertString2Key(input);
        return code != KeyCode.None && Input.GetKeyUp(code);
    }

    // A key name as stored: the key code's own name, a mouse movement's name, or "None".
    static string Normalize(string input)
    {
        if (string.IsNullOrEmpty(input)) return NoKey;
        if (MouseInputs.ContainsKey(input)) return input;
        KeyCode code = _ConvertString2Key(input);
        return code.ToString();
    }
}
