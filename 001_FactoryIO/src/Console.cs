/*
 * Draws an in-game console window with Unity's immediate-mode GUI that can be resized and dragged,
 * shows a capped scrolling log and takes typed command lines. OnGUI runs on each GUI event: it
 * handles resizing and clipboard clean-up, then draws the window, and DoConsole lays out the
 * window's contents (output area, input field, resize handle and close button). Entered lines go
 * into ConsoleHistory for arrow-key recall and are raised to subscribers through
 * CommandLineInserted, while Tab raises AutocompleteCommand and takes back a completion. Text from
 * Write, its variants and HandleLog flows through SendToOutput, which keeps the _lines queue and
 * the _data builder in step. A static instance, set in Awake and cleared in OnDestroy, backs
 * IsMouseHover.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using Input = UnityEngine.Input;
using FactoryIO.Scripting;

[ExecuteInEditMode]
public class Console : MonoBehaviour
{
    private const int MinLineCount = 10;
    /// <summary>
    /// Upper bound for MaxLines; the setter clamps any value into MinLineCount..MaxLineCount.
    /// </summary>
    private const int MaxLineCount = 500;
    private const int MaximumHistoryLines = 64;
    /// <summary>
    /// Character cap on the text handed to the output TextArea: 16 * 1024 = 16384 characters.
    /// </summary>
    private const int MaxChars = 16 * 1024;
    
    public int inputOffset = 100;
    public Vector2 closeButtonOffset = Vector2.zero;
    public Vector2 closeButtonSize = new Vector2(16, 16);
    public Vector2 resizeHandlerOffset = Vector2.zero;
    public int dragWindowHeight = 30;
    public string inputColor = "#C4C4C4";
    public string outputColor = "#FFFFFF";
    public string errorColor = "#FF2323";
    public string warningColor = "#EFBC51";
    public int windowDragHeight = 32;
    public int windowDragCut = 64;

    private readonly ConsoleHistory _history = new ConsoleHistory(MaximumHistoryLines);
    private StringBuilder _data = new StringBuilder();
    /// <summary>
    /// Holds each output line separately so SendToOutput knows how many characters to cut from the
    /// front of _data when it drops the oldest line.
    /// </summary>
    private Queue<string> _lines = new Queue<string>();
    private string _outputText = string.Empty;
    private string _inputText = string.Empty;
    private string _titleText = "CONSOLE";
    /// <summary>
    /// Text the user had typed before the first Tab; later Tabs resend it rather than the completed
    /// text.
    /// </summary>
    private string _acTextToComplete = string.Empty;
    private string _acCompletedText = string.Empty;

    // Public directives
    public GUISkin skin;
    public Texture2D resizeHandler;
    public int windowDragTop = 0;
    
    public event CommandLineEventHandler CommandLineInserted;
    public event AutoCompleteCommandEventHander AutocompleteCommand;
    
    private CursorManager _cursorManager;
    private static Console instance;

    // Console window 
    private Rect _windowRect, _resizeRect;
    private Vector2 _scrollPosition = new Vector2();
    private int _maxLines;
    private bool _dragging = false;
    private bool _resizing = false;
    private Vector2 _prevMousePosition;
    private bool _moveCursorToEnd = false;
    private float _scrollBottom = 0f;
    private bool _onCaption = false;
    private bool _onResize = false;
    /// <summary>
    /// Counts successful completions of the same prefix, so each further Tab asks
    /// AutocompleteCommand for a later match.
    /// </summary>
    private int _acSkip = 0;
    private bool _visible = false;

    // Unity functions

    void Awake()
    {
        instance = this;
        // Requires an object tagged "Scripting" that carries a CursorManager; the resize and drag
        // code uses it to switch the cursor.
        _cursorManager = GameObject.FindWithTag("Scripting").GetComponent<CursorManager>();
        // Starts at (10, 60), at most 800 wide and 100 pixels shorter than the screen; for
        // example, a 1920x1080 screen gives 800x980.
        _windowRect = new Rect(10, 60, Mathf.Min(Screen.width - 20, 800), Screen.height - 100);        
        MaxLines = 200;
        Opacity = 0.9f;
        Visible = false;
    }
    void OnGUI()
    {
        // Only visible
        if (!Visible) return;

        // Skin 
        GUI.skin = skin;

        // Events
        var e = Event.current;

        // Fix copying from output (remove markup)
        if (CopyingFromOutput(e))
            GUIUtility.systemCopyBuffer =
                RemoveMarkups(GUIUtility.systemCopyBuffer);

        // Strips a pasted ">>> " prompt and any line breaks, then trims the input to 256
        // characters.
        if (PastingIntoInput(e))
        {
            _inputText = _inputText.Replace(">>> ", String.Empty);
            _inputText = _inputText.Replace("\n", String.Empty);
            if (_inputText.Length > 256)
                _inputText = _inputText.Substring(0, 256);
        }

        // Display console (update resize rect during mouse click - avoid freeze)
        if (!_resizing)
        {
            // _resizeRect is in window-local coordinates, so hover is tested against the window
            // offset; the flag only flips on entering or leaving, which keeps it steady while the
            // mouse button is held.
            if (!_onResize && MouseHoverControl(e, _resizeRect, _windowRect) && !_resizing)
                _onResize = true;
            else if (_onResize && !MouseHoverControl(e, _resizeRect, _windowRect) && !_resizing)
                _onResize = false;

            // Start resizing window
            if (_onResize && Input.GetMouseButtonDown(0))
            {
                _prevMousePosition = e.mousePosition;
                _resizing = true;
                _cursorManager.SetCursor(CursorManager.Cursors.Drag, true);
            }
        }
        else
        {
            // The mouse delta since the last event is subtracted from the size, so moving the
            // mouse 10 pixels right and down grows the window by 10 in each direction, clamped to
            // 256..2048 wide and 136..2048 tall.
            var diff = _prevMousePosition - e.mousePosition;
            _windowRect.width = Mathf.Clamp(_windowRect.width - diff.x, 256, 2048);
            _windowRect.height = Mathf.Clamp(_windowRect.height - diff.y, 136, 2048);

            // Stop resizing
            if (Input.GetMouseButtonUp(0) && _resizing)
            {
                _onResize = false;
                _resizing = false;
                _cursorManager.ReleaseCursor();
            }

            // Stored on every event so the next delta is measured from here and not from where the
            // drag began.
            _prevMousePosition = e.mousePosition;
        }

        // Draw console window
        GUI.SetNextControlName("console_window");
        var previousColor = GUI.color;
        // Applies Opacity as alpha to everything drawn in the window, then puts the previous color
        // back so other GUI is unaffected.
        GUI.color = new Color(previousColor.r, previousColor.g, previousColor.b, Opacity);
        _windowRect = GUI.Window(0, _windowRect, DoConsole, _titleText);
        GUI.color = previousColor;
        // Runs after GUI.Window so that both resizing and dragging are pulled back inside the
        // screen on the same event.
        _windowRect = FitConsoleOnScreen(_windowRect);
        
        // End GUI
        GUI.skin = null;
    }
    private void OnDestroy()
    {
        instance = null;
    }

    // Methods
    private Rect FitConsoleOnScreen(Rect windRect)
    {
        windRect.width = Mathf.Clamp(windRect.width, 0, Screen.width);
        windRect.height = Mathf.Clamp(windRect.height, 0, Screen.height);

        // Example: on a 1920-wide screen, a window 800 wide at x = 1500 has xMax 2300, so x
        // becomes 1120 and its right edge sits on the screen edge.
        if (windRect.x <= 0) windRect.x = 0;
        if (windRect.y <= 0) windRect.y = 0;
        if (windRect.xMax >= Screen.width)
            windRect.x = Screen.width - windRect.width;
        if (windRect.yMax >= Screen.height)
            windRect.y = Screen.height - windRect.height;

        return windRect;
    }
    private bool MouseHoverControl(Event e, Rect controlRect, Rect windRect)
    {
        return controlRect.Contains(e.mousePosition - new Vector2(windRect.x, windRect.y));
    }
    private bool CopyingFromOutput(Event e)
    {
        // Matches Ctrl+C only while the output TextArea has focus; OnGUI then strips rich-text
        // tags from the clipboard.
        return e.control && e.type == EventType.KeyDown && e.keyCode == KeyCode.C && GUI.GetNameOfFocusedControl() == "console_output";
    }
    private bool PastingIntoInput(Event e)
    {
        return e.control && e.keyCode == KeyCode.V && GUI.GetNameOfFocusedControl() == "console_input";
    }
    private string RemoveMarkups(string text)
    {
        // Removes anything between '<' and '>', such as color tags, leaving only the text between
        // them.
        return Regex.Replace(text, @"<[^>]*>", String.Empty);
    }
    private void DoConsole(int windowID)
    {
        // Events
        var e = Event.current;

        // History
        if (e.type == EventType.KeyDown && e.isKey)
        {
            // Up and Down replace the input with a history entry and ask for the caret to move to
            // its end later in this pass.
            if (e.keyCode == KeyCode.UpArrow)
            {
                _inputText = _history.SearchUp();
                _moveCursorToEnd = true;
            }
            else if (e.keyCode == KeyCode.DownArrow)
            {
                _inputText = _history.SearchDown();
                _moveCursorToEnd = true;
            }

            // Enter, Tab and Escape do nothing while the input is empty.
            if (_inputText != string.Empty)
            {
                // Hit enter
                if (e.keyCode == KeyCode.Return)
                {
                    _inputText = CleanText(_inputText);
                    _history.Insert(_inputText);
                    WriteInput(">>> " + _inputText);
                    if (CommandLineInserted != null)
                        CommandLineInserted(this, new CommandLineEventArgs(_inputText));
                    _inputText = string.Empty;
                }

                // Autocomplete
                if (e.keyCode == KeyCode.Tab)
                {
                    // If the user edited the field after the last completion, the cycle starts
                    // over from what is typed now.
                    if (_inputText != _acCompletedText)
                    {
                        _acSkip = 0;
                        _acCompletedText = string.Empty;
                        _acTextToComplete = _inputText;
                    }

                    var autoCompleteArgs = new AutocompleteCommandEventArgs(_acTextToComplete, _acSkip);

                    if (AutocompleteCommand != null)
                        AutocompleteCommand(this, autoCompleteArgs);

                    if (autoCompleteArgs.Matched)
                    {
                        _acCompletedText = autoCompleteArgs.CompletedCommand;
                        _inputText = _acCompletedText;
                        _moveCursorToEnd = true;
                        // Only advances after a match, so the next Tab asks for the following
                        // candidate of the same prefix.
                        _acSkip++;
                    }
                }

                // Consume the tab character
                if (e.character == '\t') e.Use();

                // Clear text
                if (e.keyCode == KeyCode.Escape) _inputText = string.Empty;
            }
        }

        // Output area (6666 ~ Infinity)
        _scrollPosition = GUILayout.BeginScrollView(_scrollPosition, GUILayout.Height(_windowRect.height - inputOffset));
        // SendToOutput sets _scrollBottom; adding it here pushes the view toward the newest line
        // once, then it is reset so the user can scroll freely.
        _scrollPosition.y += _scrollBottom;
        _scrollBottom = 0;
        GUI.SetNextControlName("console_output");
        GUILayout.TextArea(_outputText);
        GUILayout.EndScrollView();

        // Input area
        GUILayout.BeginHorizontal();
        GUILayout.Label(">>>", GUILayout.MaxWidth(32));
        GUI.SetNextControlName("console_input");
        _inputText = GUILayout.TextField(_inputText);
        GUILayout.EndHorizontal();

        // Resize Handler
        _resizeRect = new Rect(_windowRect.width - resizeHandler.width + resizeHandlerOffset.x,
            _windowRect.height - resizeHandler.height + resizeHandlerOffset.y,
            resizeHandler.width, resizeHandler.height);

        GUI.SetNextControlName("console_resize_handler");
        GUI.DrawTexture(_resizeRect, resizeHandler);

        // Close button
        if (GUI.Button(new Rect(WindowRect.width - closeButtonOffset.x, closeButtonOffset.y,
            closeButtonSize.x, closeButtonSize.y), string.Empty))
            Hide();

        // Ensure that the cursor reaches the end of the text field
        if (_moveCursorToEnd)
        {
            // The editor state belongs to the control that has keyboard focus, normally the input
            // field, so the caret lands after recalled or completed text.
            var te = (TextEditor)GUIUtility.GetStateObject(typeof(TextEditor), GUIUtility.keyboardControl);
            if (te != null) te.MoveTextEnd();
            _moveCursorToEnd = false;
        }

        // Focus input
        if (FocusInput)
        {
            // Set by Show; the input is cleared and focused on the first draw after the console
            // opens.
            FocusInput = false;
            _inputText = String.Empty;
            GUI.FocusControl("console_input");
        }

        // Window drag
        var windowDrag = new Rect(0, windowDragTop, _windowRect.width - windowDragCut, windowDragHeight);
        // The _onCaption and _dragging flags only drive the drag cursor; GUI.DragWindow below
        // moves the window itself.
        if (!_onCaption && windowDrag.Contains(e.mousePosition) && !_dragging)
            _onCaption = true;
        else if (_onCaption && !windowDrag.Contains(e.mousePosition) && !_dragging)
            _onCaption = false;

        if (_onCaption && e.button == 0 && e.type == EventType.MouseDown)
        {
            _dragging = true;
            _cursorManager.SetCursor(CursorManager.Cursors.Drag, true);
        }

        // The flags are reset on mouse-up only if a drag began, and the cursor is released once.
        if (e.button == 0 && e.type == EventType.MouseUp && _dragging)
        {
            _onCaption = false;
            _dragging = false;
            _cursorManager.ReleaseCursor();
        }

        // Unity moves the window when a drag starts in this top strip of dragWindowHeight pixels.
        GUI.DragWindow(new Rect(0, 0, _windowRect.width, dragWindowHeight));
    }
    private void SendToOutput(string text)
    {
        // _lines and _data must hold the same lines in the same order, because trimming removes
        // each dequeued line's length plus one newline from the start of _data.
        _lines.Enqueue(text);
        _data.AppendLine(text);

        // Reduce lines if full
        while (_lines.Count > MaxLines)
        {
            var line = _lines.Dequeue();
            _data.Remove(0, line.Length + Environment.NewLine.Length);
        }

        // Update output
        _outputText = _data.ToString();

        // Avoid textarea buffer overflow (http://forum.unity3d.com/threads/need-help-with-a-gui-console-u4-overwrited-unitygui-tooltip-support-for-windows-with-excessive-text.214754/)
        if (_outputText.Length > MaxChars)
            _outputText = _outputText.Substring(_outputText.Length - MaxChars, MaxChars);
        
        _scrollBottom = 6666;
    }
    private string CleanText(string text)
    {
        // Flattens the text to a single line before tags are stripped, so one Write adds one entry
        // to _lines.
        text = text.Replace("\n", string.Empty);
        return RemoveMarkups(text);
    }
    private string ColorText(string text, string color)
    {
        return "<color=" + color + ">" + text + "</color>";
    }

    public void Write(string text, string color)
    {
        text = CleanText(text);
        SendToOutput(text);
    }
    public void Write(string text)
    {
        Write(text, outputColor);
    }
    public void WriteInput(string text)
    {
        Write(text, inputColor);
    }
    public void WriteError(string text)
    {
        Write(text, errorColor);
    }
    public void WriteWarning(string text)
    {
        Write(text, warningColor);
    }
    public void Show()
    {
        // FocusInput makes the next DoConsole clear and focus the input field.
        Visible = true;
        FocusInput = true;
    }
    public void Hide()
    {
        Visible = false;
        // Moves keyboard focus off the input field by naming a different control.
        GUI.FocusControl("console_resize_handler");
    }
    public void Clear()
    {
        _lines.Clear();
        // A new builder together with an emptied queue keeps the two in step, as SendToOutput's
        // trimming requires.
        _data = new StringBuilder();
        _outputText = string.Empty;
    }
    /// <summary>
    /// The parameters match Unity's log message callback; Error and Exception also write the stack
    /// trace, and any other type is ignored.
    /// </summary>
    public void HandleLog(string logString, string stackTrace, LogType type)
    {
        switch (type)
        {
            case LogType.Assert:        // Assert message
                Write(logString);
                break;
            case LogType.Error:         // Error message
                WriteError(logString);
                WriteError(stackTrace);
                break;
            case LogType.Exception:     // Error + Exception message
                WriteError(logString);
                WriteError(stackTrace);
                break;
            case LogType.Log:           // Normal message
                Write(logString);
                break;
            case LogType.Warning:       // Warning message
                WriteWarning(logString);
                break;
            default:
                break;
        }
    }
    public string ToCommandLines()
    {
        var data = new StringBuilder();
        // Builds script lines that restore opacity and window bounds. The invariant culture keeps
        // '.' as decimal separator, for example "console.opacity = 0.9".
        data.AppendLine(string.Format(CultureInfo.InvariantCulture, "console.opacity = {0}", Opacity));
        // The window line is only emitted when the window has a positive size.
        if (_windowRect.width > 0 && _windowRect.height > 0)
            data.AppendLine(string.Format(CultureInfo.InvariantCulture, "console.set_window({0}, {1}, {2}, {3})",
                _windowRect.xMin, _windowRect.yMin, _windowRect.width, _windowRect.height));
        return data.ToString();
    }

    // Properties
    public int MaxLines
    {
        get
        {
            return _maxLines;
        }
        set
        {
            _maxLines = Mathf.Clamp(value, MinLineCount, MaxLineCount);
        }
    }
    public bool Visible
    {
        get
        {
            return _visible;
        }
        set
        {
            _visible = value;
            // The flag is tied to visibility; the GUILayout calls only run while the console is
            // shown.
            useGUILayout = _visible;
        }
    }
    /// <summary>
    /// Returns a reference, so callers can read or change _windowRect directly without copying it.
    /// </summary>
    public ref Rect WindowRect
    { 
        get { return ref _windowRect; }
    }    
    public bool FocusInput { get; private set; }
    /// <summary>
    /// Input.mousePosition has its origin at the bottom-left while GUI rects start at the top-left,
    /// so y is flipped before the test; false when no console exists or it is hidden.
    /// </summary>
    public static bool IsMouseHover =>
        instance != null && instance.Visible &&
            instance.WindowRect.Contains(new Vector3(Input.mousePosition.x, Screen.height - Input.mousePosition.y, 0));
    public float Opacity { get; set; }
}
public class ConsoleHistory
{
    private readonly List<string> _list = new List<string>();
    private int _currentIndex;
    private int _maxLines;

    // Constructor
    public ConsoleHistory(int maxLines)
    {
        _currentIndex = 0;
        _maxLines = maxLines;
    }

    // Public methods
    public void Insert(string text)
    {
        // Drops the oldest entry only when the count already exceeds the limit, then appends.
        if (_list.Count > _maxLines)
            _list.Remove(_list[0]);

        _list.Add(text);
        // Points one past the newest entry, so the first SearchUp returns the latest line.
        _currentIndex = _list.Count;
    }
    public string SearchUp()
    {
        if (_list.Count == 0) return String.Empty;
        _currentIndex--;
        // Clamped at the oldest entry. Example: for [a, b, c] after an insert, Up gives c, then b,
        // then a, and further Ups keep giving a.
        if (_currentIndex < 0) _currentIndex = 0;
        return _list[_currentIndex];
    }
    public string SearchDown()
    {
        if (_list.Count == 0) return String.Empty;
        _currentIndex++;
        // Clamped at the newest entry, so Down never goes past it back to an empty line.
        if (_currentIndex > _list.Count - 1) _currentIndex = _list.Count - 1;
        return _list[_currentIndex];
    }
}
