// Stand-in for the game engine's Input, KeyCode and Cursor: there is no keyboard or mouse here, so Input reads
// the state that EngineInput (a stand-in-only class) lets the start and the tests set; key and button changes take
// effect at the start of the next frame, and GetKeyDown/GetKeyUp hold only in that frame, as in the engine.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
        Exclaim = 33, DoubleQuote = 34, Hash = 35, Dollar = 36, Percent = 37, Ampersand = 38, Quote = 39,
        LeftParen = 40, RightParen = 41, Asterisk = 42, Plus = 43, Comma = 44, Minus = 45, Period = 46, Slash = 47,
        Alpha0 = 48, Alpha1 = 49, Alpha2 = 50, Alpha3 = 51, Alpha4 = 52, Alpha5 = 53, Alpha6 = 54, Alpha7 = 55,
        Alpha8 = 56, Alpha9 = 57, Colon = 58, Semicolon = 59, Less = 60, Equals = 61, Greater = 62, Question = 63,
        At = 64, LeftBracket = 91, Backslash = 92, RightBracket = 93, Caret = 94, Underscore = 95, BackQuote = 96,
        A = 97, B = 98, C = 99, D = 100, E = 101, F = 102, G = 103, H = 104, I = 105, J = 106, K = 107, L = 108,
        M = 109, N = 110, O = 111, P = 112, Q = 113, R = 114, S = 115, T = 116, U = 117, V = 118, W = 119, X = 120,
        Y = 121, Z = 122, LeftCurlyBracket = 123, Pipe = 124, RightCurlyBracket = 125, Tilde = 126, Delete = 127,
        Keypad0 = 256, Keypad1 = 257, Keypad2 = 258, Keypad3 = 259, Keypad4 = 260, Keypad5 = 261, Keypad6 = 262,
        Keypad7 = 263, Keypad8 = 264, Keypad9 = 265, KeypadPeriod = 266, KeypadDivide = 267, KeypadMultiply = 268,
        KeypadMinus = 269, KeypadPlus = 270, KeypadEnter = 271, KeypadEquals = 272,
        UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276, Insert = 277, Home = 278, End = 279,
        PageUp = 280, PageDown = 281,
        F1 = 282, F2 = 283, F3 = 284, F4 = 285, F5 = 286, F6 = 287, F7 = 288, F8 = 289, F9 = 290, F10 = 291,
        F11 = 292, F12 = 293, F13 = 294, F14 = 295, F15 = 296,
        Numlock = 300, CapsLock = 301, ScrollLock = 302, RightShift = 303, LeftShift = 304, RightControl = 305,
        LeftControl = 306, RightAlt = 307, LeftAlt = 308, RightCommand = 309, RightApple = 309, LeftCommand = 310,
        LeftApple = 310, LeftWindows = 311, RightWindows = 312, AltGr = 313, Help = 315, Print = 316, SysReq = 317,
        Break = 318, Menu = 319,
        Mouse0 = 323, Mouse1 = 324, Mouse2 = 325, Mouse3 = 326, Mouse4 = 327, Mouse5 = 328, Mouse6 = 329
    }

    public static class Input
    {
        public static Vector3 mousePosition => EngineInput.MousePosition;

        public static bool GetKey(KeyCode key) => EngineInput.Held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => EngineInput.Down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => EngineInput.Up.Contains(key);
        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);

        /// <summary>The mouse axes of the engine's default input settings; no other axis is set up here.</summary>
        public static float GetAxis(string axisName)
        {
            switch (axisName)
            {
                case "Mouse X": return EngineInput.FrameMouseDelta.x * EngineInput.MouseSensitivity;
                case "Mouse Y": return EngineInput.FrameMouseDelta.y * EngineInput.MouseSensitivity;
                case "Mouse ScrollWheel": return EngineInput.FrameScroll.y * EngineInput.MouseSensitivity;
                default: throw new System.ArgumentException("Input Axis " + axisName + " is not setup.");
            }
        }
    }

    /// <summary>
    /// Not an engine class: the input the start and the tests give the stand-in. Calls made between frames
    /// take effect at the start of the next EngineLoop.Frame(); key and mouse-button presses are also delivered
    /// to OnGUI as KeyDown/KeyUp and MouseDown/MouseUp events of that frame, and typed text as one KeyDown event
    /// a character, which the focused GUI text field takes.
    /// </summary>
    public static class EngineInput
    {
        internal static readonly HashSet<KeyCode> Held = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> Down = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> Up = new HashSet<KeyCode>();
        static readonly List<(KeyCode key, bool down, bool tap, string text)> _pending = new List<(KeyCode, bool, bool, string)>();
        static readonly List<KeyCode> _releaseNextFrame = new List<KeyCode>();
        static Vector2 _pendingScroll;
        static Vector3 _mousePosition, _lastFrameMousePosition;

        internal static readonly List<Event> PendingEvents = new List<Event>();
        internal static Vector2 FrameScroll;
        internal static Vector2 FrameMouseDelta;
        internal const float MouseSensitivity = 0.1f;

        /// <summary>The mouse position in screen pixels (origin bottom left), as Input.mousePosition reports it.</summary>
        public static Vector3 MousePosition
        {
            get => _mousePosition;
            set => _mousePosition = new Vector3(value.x, value.y, 0f);
        }

        /// <summary>The key goes down at the start of the next frame and stays held until ReleaseKey.</summary>
        public static void PressKey(KeyCode key) => _pending.Add((key, true, false, null));
        /// <summary>The key goes up at the start of the next frame.</summary>
        public static void ReleaseKey(KeyCode key) => _pending.Add((key, false, false, null));
        /// <summary>The key goes down in the next frame and up in the frame after.</summary>
        public static void TapKey(KeyCode key) => _pending.Add((key, true, true, null));
        public static void PressMouseButton(int button) => PressKey(KeyCode.Mouse0 + button);
        public static void ReleaseMouseButton(int button) => ReleaseKey(KeyCode.Mouse0 + button);
        /// <summary>A click: the button goes down in the next frame and up in the frame after.</summary>
        public static void Click(int button) => TapKey(KeyCode.Mouse0 + button);
        /// <summary>Mouse wheel movement reported in the next frame (axis "Mouse ScrollWheel").</summary>
        public static void Scroll(Vector2 delta) => _pendingScroll += delta;

        /// <summary>
        /// Text typed in the next frame: one KeyDown event a character for OnGUI, in order with the keys pressed
        /// before and after it.
        /// </summary>
        public static void TypeText(string text) => _pending.Add((KeyCode.None, true, false, text ?? ""));

        /// <summary>Lets go of every key and button and forgets pending input.</summary>
        public static void Reset()
        {
            Held.Clear(); Down.Clear(); Up.Clear();
            _pending.Clear(); _releaseNextFrame.Clear(); PendingEvents.Clear();
            _pendingScroll = Vector2.zero;
            _mousePosition = _lastFrameMousePosition = Vector3.zero;
            FrameScroll = FrameMouseDelta = Vector2.zero;
        }

        internal static void BeginFrame()
        {
            Down.Clear();
            Up.Clear();
            PendingEvents.Clear();
            foreach (KeyCode key in _releaseNextFrame) Release(key);
            _releaseNextFrame.Clear();
            foreach (var (key, down, tap, text) in _pending)
            {
                if (text != null)
                {
                    foreach (char c in text)
                    {
                        Event e = MakeEvent(KeyForCharacter(c), true);
                        e.character = c;
                        PendingEvents.Add(e);
                    }
                    continue;
                }
                if (!down) { Release(key); continue; }
                if (Held.Add(key))
                {
                    Down.Add(key);
                    PendingEvents.Add(MakeEvent(key, true));
                }
                if (tap) _releaseNextFrame.Add(key);
            }
            _pending.Clear();
            FrameScroll = _pendingScroll;
            _pendingScroll = Vector2.zero;
            FrameMouseDelta = _mousePosition - _lastFrameMousePosition;
            _lastFrameMousePosition = _mousePosition;
        }

        static void Release(KeyCode key)
        {
            if (!Held.Remove(key)) return;
            Up.Add(key);
            PendingEvents.Add(MakeEvent(key, false));
        }

        static Event MakeEvent(KeyCode key, bool down)
        {
            var e = new Event();
            bool mouse = key >= KeyCode.Mouse0 && key <= KeyCode.Mouse6;
            if (mouse)
            {
                e.type = down ? EventType.MouseDown : EventType.MouseUp;
                e.button = key - KeyCode.Mouse0;
            }
            else
            {
                e.type = down ? EventType.KeyDown : EventType.KeyUp;
                e.keyCode = key;
                if (down) e.character = CharacterForKey(key);
            }
            EventModifiers modifiers = EventModifiers.None;
            if (Held.Contains(KeyCode.LeftShift) || Held.Contains(KeyCode.RightShift)) modifiers |= EventModifiers.Shift;
            if (Held.Contains(KeyCode.LeftControl) || Held.Contains(KeyCode.RightControl)) modifiers |= EventModifiers.Control;
            if (Held.Contains(KeyCode.LeftAlt) || Held.Contains(KeyCode.RightAlt)) modifiers |= EventModifiers.Alt;
            if (Held.Contains(KeyCode.LeftCommand) || Held.Contains(KeyCode.RightCommand)) modifiers |= EventModifiers.Command;
            e.Modifiers = modifiers;
            return e;
        }

        internal static Vector2 GuiMousePosition => new Vector2(_mousePosition.x, Screen.height - _mousePosition.y);

        static char CharacterForKey(KeyCode key)
        {
            switch (key)
            {
                case KeyCode.Return: case KeyCode.KeypadEnter: return '\n';
                case KeyCode.Tab: return '\t';
                default: return '\0';
            }
        }

        static KeyCode KeyForCharacter(char c)
        {
            if (c >= 'a' && c <= 'z') return KeyCode.A + (c - 'a');
            if (c >= 'A' && c <= 'Z') return KeyCode.A + (c - 'A');
            if (c >= '0' && c <= '9') return KeyCode.Alpha0 + (c - '0');
            switch (c)
            {
                case '\n': return KeyCode.Return;
                case '\t': return KeyCode.Tab;
                case '\b': return KeyCode.Backspace;
                default: return c >= ' ' && c < (char)127 && System.Enum.IsDefined(typeof(KeyCode), (int)c) ? (KeyCode)c : KeyCode.None;
            }
        }
    }

    public enum CursorLockMode { None, Locked, Confined }
    public enum CursorMode { Auto, ForceSoftware }

    /// <summary>Stand-in for the engine's Cursor: the values are kept, no cursor is shown.</summary>
    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        static Texture2D _texture;
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) => _texture = texture;
    }
}
