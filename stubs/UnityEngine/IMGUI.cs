// Stand-in for the game engine's immediate-mode GUI (GUI, GUILayout, GUIStyle, GUISkin, GUIContent, GUIUtility,
// TextEditor, Event). Nothing is drawn; the values are kept. EngineLoop calls OnGUI once per input event of the
// frame (each after a Layout pass) and once more for Repaint, with Event.current set, so scripts read the keys;
// the focused text field takes typed characters and editing keys, and a button at a rectangle reports a click.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum EventType
    {
        MouseDown = 0, MouseUp = 1, MouseMove = 2, MouseDrag = 3, KeyDown = 4, KeyUp = 5, ScrollWheel = 6,
        Repaint = 7, Layout = 8, Ignore = 11, Used = 12
    }

    [Flags]
    internal enum EventModifiers { None = 0, Shift = 1, Control = 2, Alt = 4, Command = 8, Numeric = 16, CapsLock = 32, FunctionKey = 64 }

    public sealed class Event
    {
        public static Event current { get; set; }

        public EventType type { get; set; }
        public KeyCode keyCode { get; set; }
        public char character { get; set; }
        internal EventModifiers Modifiers;
        public int button { get; set; }
        public Vector2 mousePosition { get; set; }

        public bool control => (Modifiers & EventModifiers.Control) != 0;
        public bool isKey => type == EventType.KeyDown || type == EventType.KeyUp;

        public void Use() => type = EventType.Used;

        internal Event CopyAs(EventType newType) => new Event
        {
            type = newType, keyCode = keyCode, character = character, Modifiers = Modifiers, button = button,
            mousePosition = mousePosition
        };
    }

    [Serializable]
    public class GUIContent
    {
        public GUIContent(string text) { this.text = text; }

        public string text { get; set; }
    }

    [Serializable]
    public class GUIStyleState
    {
        public Color textColor { get; set; } = Color.black;
    }

    [Serializable]
    public class GUIStyle
    {
        public GUIStyleState normal { get; set; } = new GUIStyleState();
        public GUIStyleState hover { get; set; } = new GUIStyleState();
        public bool richText { get; set; }

        /// <summary>No font is loaded here: the size is that of a monospaced text of the engine's default font size.</summary>
        public Vector2 CalcSize(GUIContent content)
        {
            string[] lines = (content?.text ?? "").Split('\n');
            int longest = 0;
            foreach (string line in lines) longest = Math.Max(longest, line.Length);
            const float size = 12f;
            return new Vector2(longest * size * 0.6f, lines.Length * size * 1.25f);
        }
    }

    public class GUISkin : ScriptableObject
    {
        public GUIStyle box { get; set; } = new GUIStyle();
    }

    public sealed class GUILayoutOption
    {
        internal readonly string Kind;
        internal readonly float Value;
        internal GUILayoutOption(string kind, float value) { Kind = kind; Value = value; }
    }

    public class TextEditor
    {
        public string text { get; set; } = "";
        public int cursorIndex { get; set; }
        public int selectIndex { get; set; }

        public void MoveTextEnd() => cursorIndex = selectIndex = text.Length;

        internal bool HasSelection => cursorIndex != selectIndex;

        internal void DeleteSelection()
        {
            int start = Math.Min(cursorIndex, selectIndex), end = Math.Max(cursorIndex, selectIndex);
            text = text.Remove(start, end - start);
            cursorIndex = selectIndex = start;
        }

        internal void Insert(string s)
        {
            if (HasSelection) DeleteSelection();
            text = text.Insert(cursorIndex, s);
            cursorIndex = selectIndex = cursorIndex + s.Length;
        }
    }

    public static class GUIUtility
    {
        static readonly Dictionary<(Type, int), object> _states = new Dictionary<(Type, int), object>();

        public static string systemCopyBuffer { get; set; } = "";
        static int _keyboardControl;

        /// <summary>The control holding keyboard focus; setting 0 takes the focus away.</summary>
        public static int keyboardControl
        {
            get => _keyboardControl;
            set
            {
                _keyboardControl = value;
                GUI.ForgetFocusName();
            }
        }
        internal static int HotControl;

        public static object GetStateObject(Type t, int controlID)
        {
            if (!_states.TryGetValue((t, controlID), out object state))
                _states[(t, controlID)] = state = Activator.CreateInstance(t);
            return state;
        }

        internal static void Reset()
        {
            _states.Clear();
            _keyboardControl = HotControl = 0;
            systemCopyBuffer = "";
        }
    }

    public static class GUI
    {
        public delegate void WindowFunction(int id);

        static GUISkin _skin, _defaultSkin;
        static string _nextControlName, _focusName;
        static int _idBase, _controlCounter;
        static Vector2 _origin;

        public static GUISkin skin
        {
            get => _skin ?? (_defaultSkin ??= ScriptableObject.CreateInstance<GUISkin>());
            set => _skin = value;
        }
        public static Color color { get; set; } = Color.white;

        public static void SetNextControlName(string name) => _nextControlName = name;
        public static string GetNameOfFocusedControl() => _focusName ?? "";
        public static void FocusControl(string name)
        {
            GUIUtility.keyboardControl = 0;
            _focusName = string.IsNullOrEmpty(name) ? null : name;
        }

        internal static void ForgetFocusName() => _focusName = null;

        public static void Label(Rect position, string text) => NextControl();
        public static void Label(Rect position, string text, GUIStyle style) => NextControl();
        public static void Box(Rect position, string text) => NextControl();
        public static void Box(Rect position, string text, GUIStyle style) => NextControl();
        public static void DrawTexture(Rect position, Texture image) => NextControl();

        /// <summary>True when the mouse button went down and came up again inside the rectangle.</summary>
        public static bool Button(Rect position, string text)
        {
            int id = NextControl();
            Event e = Event.current;
            if (e == null) return false;
            var local = new Rect(position.x + _origin.x, position.y + _origin.y, position.width, position.height);
            if (e.type == EventType.MouseDown && local.Contains(e.mousePosition))
            {
                GUIUtility.HotControl = id;
                e.Use();
            }
            else if (e.type == EventType.MouseUp && GUIUtility.HotControl == id)
            {
                GUIUtility.HotControl = 0;
                e.Use();
                return local.Contains(e.mousePosition);
            }
            return false;
        }

        public static Rect Window(int id, Rect clientRect, WindowFunction func, string text)
        {
            NextControl();
            Vector2 saved = _origin;
            _origin = new Vector2(saved.x + clientRect.x, saved.y + clientRect.y);
            try { func(id); }
            finally { _origin = saved; }
            return clientRect;
        }

        public static void DragWindow(Rect position) { }

        /// <summary>Called by EngineLoop before each OnGUI call: the engine's per-call GUI state is reset.</summary>
        internal static void BeginCall(Object owner)
        {
            _skin = null;
            color = Color.white;
            _nextControlName = null;
            _origin = Vector2.zero;
            _idBase = owner.GetInstanceID() << 12;
            _controlCounter = 0;
        }

        internal static void Reset()
        {
            _focusName = null;
            GUIUtility.Reset();
        }

        internal static int NextControl() => NextControl(out _);

        internal static int NextControl(out bool focused)
        {
            int id = _idBase + ++_controlCounter;
            string name = _nextControlName;
            _nextControlName = null;
            focused = false;
            if (name != null && name == _focusName)
            {
                GUIUtility.keyboardControl = id;
                _focusName = name;
                focused = true;
            }
            else if (GUIUtility.keyboardControl == id) focused = true;
            return id;
        }

        /// <summary>Edits the text of the focused field with the current KeyDown event, as the engine's text field does.</summary>
        internal static string DoTextField(string text, bool multiline)
        {
            text ??= "";
            string name = _nextControlName;
            int id = NextControl(out bool focused);
            Event e = Event.current;
            if (e != null && e.type == EventType.Repaint) EngineScreen.Show(name, text);
            if (!focused) return text;
            var editor = (TextEditor)GUIUtility.GetStateObject(typeof(TextEditor), id);
            if (editor.text != text)
            {
                editor.text = text;
                editor.cursorIndex = Mathf.Clamp(editor.cursorIndex, 0, text.Length);
                editor.selectIndex = Mathf.Clamp(editor.selectIndex, 0, text.Length);
            }
            if (e == null || e.type != EventType.KeyDown) return editor.text;
            bool used = true;
            switch (e.keyCode)
            {
                case KeyCode.Backspace:
                    if (editor.HasSelection) editor.DeleteSelection();
                    else if (editor.cursorIndex > 0)
                    {
                        editor.text = editor.text.Remove(editor.cursorIndex - 1, 1);
                        editor.cursorIndex = editor.selectIndex = editor.cursorIndex - 1;
                    }
                    break;
                case KeyCode.Delete:
                    if (editor.HasSelection) editor.DeleteSelection();
                    else if (editor.cursorIndex < editor.text.Length) editor.text = editor.text.Remove(editor.cursorIndex, 1);
                    break;
                case KeyCode.LeftArrow: editor.cursorIndex = editor.selectIndex = Math.Max(0, editor.cursorIndex - 1); break;
                case KeyCode.RightArrow: editor.cursorIndex = editor.selectIndex = Math.Min(editor.text.Length, editor.cursorIndex + 1); break;
                case KeyCode.Home: editor.cursorIndex = editor.selectIndex = 0; break;
                case KeyCode.End: editor.MoveTextEnd(); break;
                case KeyCode.V when e.control: editor.Insert(GUIUtility.systemCopyBuffer ?? ""); break;
                default:
                    char c = e.character;
                    if (c >= ' ' || (multiline && c == '\n')) editor.Insert(c.ToString());
                    else used = false;
                    break;
            }
            if (used) e.Use();
            return editor.text;
        }
    }

    public static class GUILayout
    {
        public static GUILayoutOption Height(float height) => new GUILayoutOption("Height", height);
        public static GUILayoutOption MaxWidth(float maxWidth) => new GUILayoutOption("MaxWidth", maxWidth);

        public static void Label(string text, params GUILayoutOption[] options) => GUI.NextControl();
        public static string TextField(string text, params GUILayoutOption[] options) => GUI.DoTextField(text, false);
        public static string TextArea(string text, params GUILayoutOption[] options) => GUI.DoTextField(text, true);
        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options)
        {
            GUI.NextControl();
            return scrollPosition;
        }
        public static void EndScrollView() { }
        public static void BeginHorizontal(params GUILayoutOption[] options) { }
        public static void EndHorizontal() { }
    }
}

namespace UnityEngine
{
    /// <summary>
    /// Not an engine class: what the screen would show. Each repaint raises TextShown for every text field and text
    /// area drawn, with its control name; the start prints the console's output from it.
    /// </summary>
    public static class EngineScreen
    {
        public static event System.Action<string, string> TextShown;

        internal static void Show(string controlName, string text) => TextShown?.Invoke(controlName, text);
    }
}
