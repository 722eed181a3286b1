/*
 * Lets scripts rebind and inspect input through an Input instance and the cInput binding table.
 * bind_key maps "None" to an empty key, checks the key and then the action, takes the key away
 * from whatever action holds it, and then assigns it. A failed check returns early, writing to the
 * Input console only when logging is requested. print_inputs and force_alternative_mouse_data
 * forward to the same Input.
 */
using System;

namespace FactoryIO.Scripting
{
    public class InputProxy
    {
        private Input _input;

        internal InputProxy(Input input) => _input = input;

        /// <summary>
        /// Script-facing entry point, which always reports rejected keys or actions to the console.
        /// </summary>
        public void bind_key(string action, string primary_key) => int_bind_key(action, primary_key, true);

        internal void int_bind_key(string action, string primary_key, bool logToConsole)
        {
            // Turning "None" into an empty string lets it pass validate_key, so the action ends up
            // unbound.
            if (primary_key == "None")
                primary_key = string.Empty;

            if (!validate_key(primary_key, logToConsole))
                return;

            if (!validate_action(action, logToConsole))
                return;

            string actionOfKey;

            // If another action already holds this key, that action is set to KeyCode.None first.
            // This keeps one key from driving two actions; s_excludeActions is passed to the
            // lookup.
            if (cInput.KeyIsAssigned(primary_key, out actionOfKey, s_excludeActions))
                cInput.ChangeKey(actionOfKey, UnityEngine.KeyCode.None.ToString());

            cInput.ChangeKey(action, primary_key);
        }

        internal void reset() => _input.Reset();

        public void print_inputs()
        {
            foreach (string log in cInput.PrintInputs())
                _input.Console.Write(log);
        }

        internal bool validate_key(string key, bool logToConsole)
        {
            // A null or empty key counts as valid even though it converts to no KeyCode, since it
            // means clearing the binding.
            bool valid = cInput._ConvertString2Key(key) != UnityEngine.KeyCode.None || string.IsNullOrEmpty(key);

            if (!valid && logToConsole)
                _input.Console.Write(key + " is not a valid input");

            return valid;
        }
        internal bool validate_action(string action, bool logToConsole)
        {
            bool valid = cInput.IsKeyDefined(action);

            if (!valid && logToConsole)
                _input.Console.Write(action + " is not a valid action");

            return valid;
        }

        public bool force_alternative_mouse_data
        {
            get { return _input.ForceAlternativeMouseData; }
            set { _input.ForceAlternativeMouseData = value; }
        }

        /// <summary>
        /// Action names handed to KeyIsAssigned as its exclusion list when bind_key checks for an
        /// existing owner.
        /// </summary>
        private static readonly string[] s_excludeActions = {

            "undo",
            "redo",

            "new",
            "open",
            "save",

            "escape",
            "enter",
            "keypad_enter",

            "group",

            "screenshot",
            "driver_config",

            "changeCameraPos+",
            "changeCameraPos-",

            "duplicate",
            "delete",
            "multi_select",

            "mouse_vertical+",
            "mouse_vertical-",

            "mouse_horizontal+",
            "mouse_horizontal-",
        };

    }
}
