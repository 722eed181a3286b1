/*
 * Installs the default key and mouse bindings through cInput, decides whether mouse data should
 * come from an alternative source, and writes the current bindings out as script commands. Awake
 * fetches the sibling Console, resets the bindings to the defaults and checks the graphics device
 * for signs of a virtual machine. UseAlternativeMouseData combines that result with a user
 * override. The nested static Mouse class samples the cursor lazily, at most once per frame, so
 * every caller within a frame sees the same position and delta.
 */
using System;
using System.Text;
using UnityEngine;

namespace FactoryIO.Scripting
{
    public class Input : MonoBehaviour
    {
        public Console Console { get; private set; }
        public bool ForceAlternativeMouseData { get; set; }
        /// <summary>
        /// Either the user setting or the device check made once in Awake turns this on; the check
        /// is not repeated later.
        /// </summary>
        public bool UseAlternativeMouseData => ForceAlternativeMouseData || _vmDetected;

        private bool _vmDetected;

        private void Awake()
        {
            Console = GetComponent<Console>();
            // Bindings return to these defaults on every Awake. After that, the graphics device
            // name and vendor are compared, ignoring case, against the name prefixes of two
            // virtual-machine display adapters, and the name is also searched for a remote-GPU
            // product string; any match marks a virtual machine.
            SetDefaults();
            // https://forum.unity.com/threads/detect-if-webgl-is-running-under-vm-virtual-machine.1035664/#post-6984402
            if (SystemInfo.graphicsDeviceName.StartsWith("VirtualBox", StringComparison.CurrentCultureIgnoreCase) ||
                SystemInfo.graphicsDeviceVendor.StartsWith("VirtualBox", StringComparison.CurrentCultureIgnoreCase) ||
                SystemInfo.graphicsDeviceName.StartsWith("VMware", StringComparison.CurrentCultureIgnoreCase) ||
                SystemInfo.graphicsDeviceVendor.StartsWith("VMware", StringComparison.CurrentCultureIgnoreCase) ||
                SystemInfo.graphicsDeviceName.IndexOf("NVIDIA GRID", StringComparison.CurrentCultureIgnoreCase) >= 0)
                _vmDetected = true;
        }

        private void SetDefaults()
        {
            cInput.Clear();
            // Each first argument is the action name that lookups use; ToCommandLines queries
            // several of these names by the same strings, so a rename must be made in both places.
            cInput.SetKey("undo", "None", "Z");
            cInput.SetKey("redo", "None", "Y");
            cInput.SetKey("select_all", "None", "A");
            cInput.SetKey("copy", "None", "C");
            cInput.SetKey("paste", "None", "V");
            cInput.SetKey("new", "None", "N");
            cInput.SetKey("open", "None", "O");
            cInput.SetKey("save", "None", "S");
            cInput.SetKey("escape", "None", "Escape");
            cInput.SetKey("enter", "None", "Return");
            cInput.SetKey("keypad_enter", "None", "KeypadEnter");
            cInput.SetKey("group", "None", "G");
            cInput.SetKey("screenshot", "None", "F12");
            cInput.SetKey("driver_config", "None", "F4");
            cInput.SetKey("changeCameraPos+", "None", "PageUp");
            cInput.SetKey("changeCameraPos-", "None", "PageDown");
            cInput.SetKey("console", "Backslash");

            // Keyboard
            cInput.SetKey("duplicate", "LeftAlt");
            cInput.SetKey("delete", "Delete");
            cInput.SetKey("vertical_translation", "V");

            // hold this key to select multiple items
            cInput.SetKey("multi_select", "LeftControl");
            cInput.SetKey("camera_reset", "Backspace");
            cInput.SetKey("zoom", "Q");
            cInput.SetKey("jump", "Space");
            cInput.SetKey("yaw", "Y");
            cInput.SetKey("roll", "R");
            cInput.SetKey("pitch", "T");

            // toggle palette tags
            cInput.SetKey("toggle_sensor_tags", "I");
            cInput.SetKey("toggle_actuator_tags", "O");
            cInput.SetKey("toggle_palette", "P");
            cInput.SetKey("edit_run", "F5");
            cInput.SetKey("pause_scene", "Pause");
            cInput.SetKey("reset_scene", "F6");
            cInput.SetKey("apply_timescale", "B");

            // Keyboard: Movement
            cInput.SetKey("move_forward", "W", "UpArrow");
            cInput.SetKey("move_backward", "S", "DownArrow");
            cInput.SetKey("move_right", "D", "RightArrow");
            cInput.SetKey("move_left", "A", "LeftArrow");

            // Mouse
            cInput.SetKey("mouse_vertical+", "Mouse Up");
            cInput.SetKey("mouse_vertical-", "Mouse Down");
            cInput.SetKey("mouse_horizontal+", "Mouse Right");
            cInput.SetKey("mouse_horizontal-", "Mouse Left");
            cInput.SetKey("mouse_wheel+", "Mouse Wheel Up");
            cInput.SetKey("mouse_wheel-", "Mouse Wheel Down");

            // Each axis names its "-" action before its "+" action: vertical runs from
            // move_backward to move_forward, and mouse_y from mouse_vertical- to mouse_vertical+.
            // All of these refer to action names defined above.
            cInput.SetAxis("vertical", "move_backward", "move_forward");
            cInput.SetAxis("horizontal", "move_left", "move_right");
            cInput.SetAxis("mouse_y", "mouse_vertical-", "mouse_vertical+");
            cInput.SetAxis("mouse_x", "mouse_horizontal-", "mouse_horizontal+");
            cInput.SetAxis("mouse_wheel", "mouse_wheel-", "mouse_wheel+");
            // toggle_sensor_range is registered with "None" in both slots, so it starts unbound
            // yet still has an entry that ToCommandLines reads.
            cInput.SetKey("toggle_sensor_range", "None", "None");
        }

        public void Reset()
        {
            // This calls cInput.ResetInputs only and does not run SetDefaults again.
            cInput.ResetInputs();
        }

        /// <summary>
        /// Builds one script line per listed action, such as "input.bind_key('move_forward', 'W')",
        /// using the text cInput reports for that binding; the shortcut combinations are not
        /// exported.
        /// </summary>
        public string ToCommandLines()
        {
            StringBuilder sb = new StringBuilder();

            const string fmt = "input.bind_key('{0}', '{1}')";
            sb.AppendLine(string.Format(fmt, "move_forward", cInput.GetText("move_forward")));
            sb.AppendLine(string.Format(fmt, "move_backward", cInput.GetText("move_backward")));
            sb.AppendLine(string.Format(fmt, "move_right", cInput.GetText("move_right")));
            sb.AppendLine(string.Format(fmt, "move_left", cInput.GetText("move_left")));
            sb.AppendLine(string.Format(fmt, "vertical_translation", cInput.GetText("vertical_translation")));
            sb.AppendLine(string.Format(fmt, "edit_run", cInput.GetText("edit_run")));
            sb.AppendLine(string.Format(fmt, "camera_reset", cInput.GetText("camera_reset")));
            sb.AppendLine(string.Format(fmt, "zoom", cInput.GetText("zoom")));
            sb.AppendLine(string.Format(fmt, "jump", cInput.GetText("jump")));
            sb.AppendLine(string.Format(fmt, "yaw", cInput.GetText("yaw")));
            sb.AppendLine(string.Format(fmt, "roll", cInput.GetText("roll")));
            sb.AppendLine(string.Format(fmt, "pitch", cInput.GetText("pitch")));
            sb.AppendLine(string.Format(fmt, "console", cInput.GetText("console")));
            sb.AppendLine(string.Format(fmt, "toggle_sensor_tags", cInput.GetText("toggle_sensor_tags")));
            sb.AppendLine(string.Format(fmt, "toggle_actuator_tags", cInput.GetText("toggle_actuator_tags")));
            sb.AppendLine(string.Format(fmt, "toggle_palette", cInput.GetText("toggle_palette")));
            sb.AppendLine(string.Format(fmt, "toggle_sensor_range", cInput.GetText("toggle_sensor_range")));
            sb.AppendLine(string.Format(fmt, "apply_timescale", cInput.GetText("apply_timescale")));
            sb.AppendLine(string.Format(fmt, "pause_scene", cInput.GetText("pause_scene")));
            sb.AppendLine(string.Format(fmt, "reset_scene", cInput.GetText("reset_scene")));
            sb.AppendLine(string.Format(fmt, "console", cInput.GetText("console")));
            // bool.ToString yields "True" or "False" with a capital letter in this final line.
            sb.AppendLine($"input.force_alternative_mouse_data = {ForceAlternativeMouseData.ToString()}");

            return sb.ToString();
        }

        /// <summary>
        /// Cursor sampling shared by all callers; every getter goes through Update, so values are
        /// computed on first access in a frame rather than by a per-frame hook.
        /// </summary>
        public static class Mouse
        {
            public static Vector2 Position
            {
                get
                {
                    Update();
                    return _currentPos;
                }
            }

            public static Vector2 LastPosition
            {
                get
                {
                    Update();
                    return _lastPos;
                }
            }

            public static Vector2 RawDelta
            {
                get
                {
                    Update();
                    return _rawDelta;
                }
            }

            public static Vector2 Delta
            {
                get
                {
                    Update();
                    return _delta;
                }
            }

            public static bool VMDetected { get; set; }

            static Mouse()
            {
                // _lastFrame starts at -1 so the first Update never returns early, since
                // Time.frameCount is never negative.
                _lastFrame = -1;
                _unityScale = new Vector2(0.05f, 0.05f);
                _currentPos = UnityEngine.Input.mousePosition;
                // Update seeds _currentPos here; _lastFrame is then set back to -1 so the first
                // getter call runs Update again instead of reusing values from the frame in which
                // the class was initialised.
                Update();
                // Fool proof against weird cases
                _lastFrame = -1;
            }

            private static void Update()
            {
                // At most one sample per frame: later calls in the same frame return the stored
                // values, so reading Delta twice does not give zero the second time.
                if (_lastFrame >= Time.frameCount)
                    return;
                // If one or more frames passed with no reads, the stored position is stale;
                // refreshing it first makes the delta zero instead of one large jump. For example,
                // with the last read on frame 10 and the next on frame 15, 10 < 14, so the delta
                // comes out as (0, 0).
                if (_lastFrame < Time.frameCount - 1)
                    _currentPos = UnityEngine.Input.mousePosition;

                _lastFrame = Time.frameCount;
                _lastPos = _currentPos;
                _currentPos = UnityEngine.Input.mousePosition;

                _rawDelta = _currentPos - _lastPos;
                // Scaled by 0.05 on each axis, so a raw move of (20, -10) pixels gives a Delta of
                // (1, -0.5).
                _delta = Vector2.Scale(_rawDelta, _unityScale);
            }

            private static int _lastFrame;
            private static Vector2 _lastPos;
            private static Vector2 _currentPos;
            private static Vector2 _rawDelta;
            private static Vector2 _delta;
            private static readonly Vector2 _unityScale;
        }
    }
}
