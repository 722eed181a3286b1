/*
 * Runs an IronPython engine behind the in-game console. Each line the console submits runs as a
 * single Python statement in one shared scope, and tab-completion queries that same scope through
 * dir(). Start wires the console events, creates the engine and scope, sends engine and
 * System.Console output into an OutputStream that Update drains each frame, and binds proxy
 * objects and helper functions as Python globals. A failed assignment to an old driver parameter
 * path is retried under its newer path, and OnDestroy clears the bindings and shuts the runtime
 * down.
 */
using IronPython.Hosting;
using Microsoft.Scripting;
using Microsoft.Scripting.Hosting;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace FactoryIO.Scripting
{
    public class Scripting : MonoBehaviour
    {
        /// <summary>
        /// Bound to scripts as the plain string global `heroes`.
        /// </summary>
        public const string Heroes = "Alice Example (alpha), Bob Example (beta), Carol Example (gamma), Dan Example (delta), Eve Example (epsilon), Frank Example (zeta)";

        /// <summary>
        /// Maps old dotted parameter paths to current ones; ExecuteStatement reads it only after a
        /// statement has thrown, matching the whole trimmed left side of a single '='.
        /// </summary>
        public Dictionary<string, string> LegacyDic { get; private set; }

        public TextAsset helpText;

        /// <summary>
        /// Engine, scope and exception service are created once in Start and reused by every
        /// statement and autocomplete query, so variables defined by one command stay visible to
        /// later ones.
        /// </summary>
        private ScriptEngine _engine;
        private OutputStream _outputStream;
        private ScriptScope _scope;
        private ScriptSource _source;
        private ExceptionOperations _exceptionOperations;
        private Console _console;
        
        void Start()
        {
            _console = GetComponent<Console>();
            _console.CommandLineInserted += OnCommandLineInserted;
            _console.AutocompleteCommand += OnAutocompleteCommand;

            _engine = Python.CreateEngine();
            _engine.Runtime.IO.RedirectToConsole();
            _exceptionOperations = _engine.GetService<ExceptionOperations>();

            _scope = _engine.CreateScope();
            _outputStream = new OutputStream();
            // Pointing System.Console at the same stream puts .NET-side console writes in the
            // buffer that Python output also fills, so Update shows both the same way.
            System.Console.SetOut(_outputStream);
            _engine.Runtime.IO.SetOutput(_outputStream.Bytes, _outputStream);

            _console.Write("Welcome to the console. Type print_help() to print a list of available commands.");
            
            // Remove restricted methods
            ScriptScope builtin = Python.GetBuiltinModule(_engine);
            // Deleted from the builtin module so console statements cannot call these names.
            builtin.RemoveVariable("__import__");
            builtin.RemoveVariable("quit");
            builtin.RemoveVariable("exit");

            // Add scripting objects
            SetVariable("app", new AppProxy(GetComponent<App>()));
            // Each global is a proxy wrapping a component on this GameObject, so scripts reach the
            // proxy's members rather than the component itself.
            SetVariable("input", new InputProxy(GetComponent<Input>()));
            SetVariable("stats", new StatsProxy(GetComponent<Stats>()));
            SetVariable("audio", new AudioProxy(GetComponent<Audio>()));
            SetVariable("video", new VideoProxy(GetComponent<Video>(), _console));
            SetVariable("scene", new SceneProxy(GetComponent<Scene>()));
            SetVariable("license", new LicenseProxy(GetComponent<License>()));
            SetVariable("camera", new CameraProxy(GetComponent<CameraManager>()));
            SetVariable("console", new ConsoleProxy(GetComponent<Console>()));
            SetVariable("ui", new UIProxy(GetComponent<UI>()));
            SetVariable("instructor", new InstructorProxy(GetComponent<Instructor>()));
            SetVariable("localization", new LocalizationProxy(GetComponent<LocalizationManager>()));
            // Drivers come from the DriverManager singleton rather than from this GameObject.
            SetVariable("drivers", new DriversProxy(DriverManager.Instance));
            SetVariable("heroes", Heroes);
            SetVariable("physics", new PhysicsProxy());

            // Functions
            SetVariable("print_help", (ActionHandler)ShowHelp);
            // The ActionHandler cast hands the engine a delegate that Python calls as a
            // zero-argument function, such as `clear()`.
            SetVariable("clear", (ActionHandler)_console.Clear);

            // Legacy parameter names
            LegacyDic = new Dictionary<string, string>();
            PopulateLegacyDic();
        }

        void Update()
        {
            // Writes only when the buffer holds data, so an idle frame adds nothing to the
            // console.
            if (_outputStream.Length > 0) 
            {
                _console.Write(_outputStream.GetText());
            }
        }

        void OnDestroy()
        {
            // Start may not have run, leaving no engine to release.
            if (_engine == null)
            {
                return;
            }
            // Setting these globals to null drops the scope's references to the proxies before the
            // runtime shuts down.
            SetVariable("app", null);
            SetVariable("input", null);
            SetVariable("stats", null);
            SetVariable("video", null);
            SetVariable("scene", null);
            SetVariable("license", null);
            SetVariable("camera", null);
            SetVariable("console", null);
            SetVariable("ui", null);
            SetVariable("instructor", null);
            SetVariable("drivers", null);
            SetVariable("print_help", null);
            SetVariable("heroes", null);
            SetVariable("physics", null);
            _engine.Runtime.Shutdown();
        }

        private void PopulateLegacyDic()
        {
            // Key is the left side a script would write, value the replacement path;
            // Dictionary.Add throws on a repeated key.
            LegacyDic.Add("drivers.siemens_logo_0ba7_tcp.ip_address", "drivers.siemens_logo.ip_address");
            LegacyDic.Add("drivers.siemens_logo_0ba7_tcp.network_adapter", "drivers.siemens_logo.network_adapter");
            
            LegacyDic.Add("drivers.siemens_s7300_tcp.ip_address", "drivers.siemens_s7300_s7400.ip_address");
            LegacyDic.Add("drivers.siemens_s7300_tcp.network_adapter", "drivers.siemens_s7300_s7400.network_adapter");
            
            LegacyDic.Add("drivers.siemens_s71200_tcp.ip_address", "drivers.siemens_s71200_s71500.ip_address");
            LegacyDic.Add("drivers.siemens_s71200_tcp.network_adapter", "drivers.siemens_s71200_s71500.network_adapter");
        }

        void ShowHelp()
        {
            // Reloaded on every call; splitting on CRLF or LF gives one console line per text line
            // whichever ending the asset uses, and blank lines are kept.
            string[] lines = Resources.Load<TextAsset>("console_help").text.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            for (int i = 0; i < lines.Length; i++)
            {
                _console.Write(lines[i]);
            }
        }

        public void OnAutocompleteCommand(Console sender, AutocompleteCommandEventArgs args)
        {
            string completedCommand;
            // MatchesToSkip lets repeated requests cycle through the candidates for the same
            // prefix.
            args.Matched = AutoComplete(args.CommandToComplete, out completedCommand, args.MatchesToSkip);
            args.CompletedCommand = completedCommand;
        }

        public void OnCommandLineInserted(Console sender, CommandLineEventArgs args)
        {
            ExecuteStatement(args.CommandLine);
        }

        public void SetVariable(string name, object value)
        {
            if (_scope != null)
            {
                _scope.SetVariable(name, value);
            }
        }

        public void ExecuteStatement(string statement)
        {
            // The trimmed copy serves only the skip test; the untrimmed statement is what gets
            // compiled.
            string line = statement.Trim();

            // Skip comments and empty lines
            if (line == string.Empty || line.StartsWith("#"))
            {
                return;
            }

            try
            {
                _source = _engine.CreateScriptSourceFromString(statement, SourceCodeKind.SingleStatement);
                _source.Execute(_scope);
            }
            catch (Exception e)
            {
                // Substitute legacy parameters
                string[] g = statement.Split(new char[] { '=' });
                // A statement with "==" or a second '=' splits into more than two parts and skips
                // substitution, so only simple `path = value` assignments are rewritten.
                if (g.Length == 2)
                {
                    g[0] = g[0].Trim();
                    g[1] = g[1].Trim();

                    if (LegacyDic.ContainsKey(g[0]))
                    {
                        // The rewritten statement goes back through ExecuteStatement; replacement
                        // paths are not keys, so it recurses at most once, and a second failure
                        // reports the retry's error rather than the original.
                        ExecuteStatement($"{LegacyDic[g[0]]}={g[1]}");
                        return;
                    }
                }

                _console.WriteError(FormatException(e));
            }
        }

        private bool AutoComplete(string command, out string result, int matchesToSkip)
        {
            result = string.Empty;

            // Split command in to base name and remaining (non identifier characters)
            int index = FindLastNonIdentifierChar(command) + 1;
            string commandBase = index == 0 ? string.Empty : command.Substring(0, index);
            string commandRemaining = index == 0 ? command : command.Substring(index);

            // Split remaining in to base name and search string
            index = commandRemaining.LastIndexOf('.') + 1;
            string commandRemainingBase = index == 0 ? string.Empty : commandRemaining.Substring(0, index);
            string commandRemainingSearchString = index == 0 ? commandRemaining : commandRemaining.Substring(index);

            // Populate name list
            try
            {
                // For "app." the parent is "app", giving dir(app); with no dot the parent is empty
                // and dir() lists the scope's own names.
                var commandRemainingBaseParent = commandRemainingBase.Substring(0, Mathf.Max(0, commandRemainingBase.LastIndexOf('.')));
                // The names land in a scope variable that is read and removed right after, so it
                // does not linger as a user global.
                var runList = _engine.CreateScriptSourceFromString($"nameList = dir({commandRemainingBaseParent})", SourceCodeKind.SingleStatement);
                runList.Execute(_scope);
            }
            catch (Exception e)
            {
                _console.WriteError(FormatException(e));
            }

            if (!_scope.ContainsVariable("nameList"))
            {
                return false;
            }
            IList<object> nameList = _scope.GetVariable("nameList");
            _scope.RemoveVariable("nameList");

            // Search
            List<string> foundList = new List<string>();
            for (int i = 0; i < nameList.Count; i++)
            {
                // The cast assumes dir() returned strings.
                string name = (string)nameList[i];

                // Skip hidden names
                if (name.StartsWith("_"))
                {
                    continue;
                }

                if (name.StartsWith(commandRemainingSearchString))
                {
                    foundList.Add(name);
                }
            }

            // Add to result
            if (foundList.Count == 0)
            {
                return false;
            }
            // The modulo wraps the skip count: with 3 matches, a skip of 4 picks index 1.
            string name2 = foundList[matchesToSkip % foundList.Count];
            // For the example, this rebuilds "print(" + "app." + "scene".
            result = commandBase + commandRemainingBase + name2;
            return true;
        }

        private static int FindLastNonIdentifierChar(string s)
        {
            for (int i = s.Length - 1; i >= 0; i--)
            {
                // '.' counts as part of an identifier so dotted paths stay in one piece.
                if (!(char.IsLetterOrDigit(s[i]) || s[i] == '_' || s[i] == '.'))
                {
                    return i;
                }
            }
            // -1 means the whole string is identifier text; the caller adds 1 to get an empty
            // base.
            return -1;
        }

        public string FormatException(Exception e)
        {
            // Only the error text is returned; the warning text is discarded.
            _exceptionOperations.GetExceptionMessage(e, out string errorMessage, out string warningMessage);
            return errorMessage;
        }

        public delegate void ActionHandler();
    }
}
