/*
 * Measures frame rate and process CPU use and draws them, with a low-performance warning, through
 * Unity's immediate-mode GUI. Update counts frames, and once more than one second of unscaled time
 * has built up it turns the count into the current FPS, folds that into the average, minimum and
 * maximum, and samples CPU time against wall-clock time. OnGUI only reads those fields, rebuilds
 * its text at most every 0.2 s, and draws each label twice for a one-pixel shadow. Start must run
 * before Reset, because Reset reads the process it captures.
 */
using System;
using System.Linq;
using System.Text;
using UnityEngine;

namespace FactoryIO.Scripting
{
    public class Stats : MonoBehaviour
    {
        /// <summary>
        /// The size of the stats label; height also sets how far above the bottom edge the label
        /// sits.
        /// </summary>
        public int width = 357;
        public int height = 210;
        public int spacing;
        public int warningTop = 52;
        public int warningWidth;
        public int warningRight = 10;
        public int warningHeight = 150;
        /// <summary>
        /// The warning shows while the average FPS is below this value, which is also the length of
        /// _warningStringCache.
        /// </summary>
        public int warningThreshold = 20;
        /// <summary>
        /// Indexed by the floored average FPS, so each warning text is built once and reused.
        /// </summary>
        private string[] _warningStringCache;
        public GUIStyle style;
        public GUIStyle warningStyle;
        private const float MeasuringInterval = 1f;
        private float _elapsedInterval;

        /// <summary>
        /// Starting high makes the first Mathf.Min take the first measured FPS.
        /// </summary>
        private float _lowestFPS = 9999f;
        private float _averageFPS = 60f;
        private long _frameCount;
        private long _simulationFrameCount;
        private float _currentFPS;
        private float _highestFPS;

        private TimeSpan _previousProcessorTime;
        private DateTime _previousMonitorTime;
        private System.Diagnostics.Process _process;
        private float _cpuUsage;

        private bool _showWarning = true;
        private UI _ui;
        private Scene _scene;
        private RunContext _runContext;

        private string _statsTextColor = string.Empty;
        private string _statsTextShadow = string.Empty;
        private float _fpsTextUpdateElapsed = 0f;
        private const float FPSTextUpdateInterval = 0.2f;
        private int _emptySceneObjects = 0;
        private string _fpsColor;
        private string _avgColor;
        private string _minColor;
        private string _maxColor;
        private string _avgFps;
        private string _minFps;
        private string _maxFps;

        private void Start()
        {
            _process = System.Diagnostics.Process.GetCurrentProcess();
            _previousProcessorTime = _process.TotalProcessorTime;
            _previousMonitorTime = DateTime.UtcNow;
            _ui = GetComponent<UI>();
            _scene = GetComponent<Scene>();
            _runContext = GetComponent<RunContext>();
            style.richText = true;
            useGUILayout = false;
            // Objects that already exist at start are recorded so that OnGUI can leave them out of
            // the object count.
            _emptySceneObjects = VoxelObject.Counter;
        }

        private void Update()
        {
            // _simulationFrameCount is never cleared, not even by Reset, while _frameCount counts
            // only the current interval.
            _frameCount++;
            _simulationFrameCount++;
            _elapsedInterval += Time.unscaledDeltaTime;

            if (_elapsedInterval > MeasuringInterval)
            {
                // For example, 62 frames over 1.03 s gives about 60.2 FPS.
                _currentFPS = _frameCount / _elapsedInterval;
                // The new value counts for half: an average of 60 with a reading of 40 gives 50,
                // and a next reading of 20 gives 35. Zero, as after Reset, means the reading is
                // taken as is.
                _averageFPS = (_averageFPS == 0) ? _currentFPS : (_averageFPS + _currentFPS) / 2;
                // A minimum below 1 FPS floors to 0 and is replaced by the next reading instead of
                // being kept.
                _lowestFPS = Math.Floor(_lowestFPS) == 0 ? _currentFPS : Mathf.Min(_lowestFPS, _currentFPS);
                _highestFPS = Mathf.Max(_highestFPS, _currentFPS);

                TimeSpan cpuTime = _process.TotalProcessorTime;
                float usedTime = (float)(cpuTime - _previousProcessorTime).TotalSeconds;
                _previousProcessorTime = cpuTime;
                // CPU seconds are divided by wall seconds times core count: 2 s of CPU over 1 s on
                // 4 cores gives 0.5, shown as 50.00 % by the P2 format.
                _cpuUsage = usedTime / (Environment.ProcessorCount * (float)DateTime.UtcNow.Subtract(_previousMonitorTime).TotalSeconds);
                _previousMonitorTime = DateTime.UtcNow;

                // Subtracting one second keeps the overshoot for the next interval, so 1.03 s
                // leaves 0.03 s.
                _elapsedInterval--;
                _frameCount = 0;
            }
        }

        private string GetFPSColor(float value)
        {
            // Three colour codes are used: one below 15, one from 15 to under 30, and one from 30
            // up.
            return value < 15 ? "#D3212D" : value < 30 ? "#FDEE00" : "#8DB600";
        }

        private void OnGUI()
        {
            // Nothing is drawn while a UI window is open, not even the warning.
            if (_ui.WindowOpened)
                return;
            if (Visible)
            {
                _fpsTextUpdateElapsed += Time.unscaledDeltaTime;

                if (_fpsTextUpdateElapsed > FPSTextUpdateInterval)
                {
                    _fpsColor = GetFPSColor(CurrentFPS);
                    _avgColor = GetFPSColor(AverageFPS);
                    _minColor = GetFPSColor(WorstFPS);
                    _maxColor = GetFPSColor(BestFPS);
                    // Each value is padded to seven characters so the three numbers line up under
                    // the "avg    min    max" header.
                    _avgFps = $"{AverageFPS:0}".PadRight(7);
                    _minFps = $"{WorstFPS:0}".PadRight(7);
                    _maxFps = $"{BestFPS:0}".PadRight(7);
                    // For example, a Counter of 150 with 20 objects at start and 30 items shows
                    // "100 + 30".
                    int biCount = VoxelObject.Counter - _emptySceneObjects - _scene.CurrentItemCount;
                    float percent = (float)_scene.CurrentItemCount / (float)_scene.MaxItemCount;
                    // The item count changes colour at 75 % and again at 90 % of MaxItemCount.
                    string itemColor = percent < 0.75f ? "#FFFFFF" : percent < 0.9f ? "#FDEE00" : "#D3212D";
                    _statsTextColor = $"<size=20><color={_fpsColor}>{CurrentFPS:0}</color> FPS</size>\n" +
                    $"avg    min    max\n<color={_avgColor}>{_avgFps}</color><color={_minColor}>{_minFps}</color><color={_maxColor}>{_maxFps}</color>\n" +
                    $"Physics:      {BtDiscreteDynamicsWorld.Instance.LastElapsedTime} ms\n" +
                    $"Time scale:   {BtDiscreteDynamicsWorld.Instance.EffectiveTimeScale:0.00} / {Time.timeScale:0.##}\n" +
                    $"Time elapsed: {_runContext.ElapsedTime:0.00} s\n" +
                    $"Frame:        {SimulationFrameCount}\n" +
                    $"CPU:          {_cpuUsage:P2}\n" +
                    $"Objects:      {biCount} + <color={itemColor}>{_scene.CurrentItemCount}</color>";
                    // A copy with no colour tags, drawn as the shadow in the hover colour.
                    _statsTextShadow = $"<size=20>{CurrentFPS:0} FPS</size>\n" +
                    $"avg    min    max\n{_avgFps}{_minFps}{_maxFps}\n" +
                    $"Physics:      {BtDiscreteDynamicsWorld.Instance.LastElapsedTime} ms\n" +
                    $"Time scale:   {BtDiscreteDynamicsWorld.Instance.EffectiveTimeScale:0.00} / {Time.timeScale:0.##}\n" +
                    $"Time elapsed: {_runContext.ElapsedTime:0.00} s\n" +
                    $"Frame:        {SimulationFrameCount}\n" +
                    $"CPU:          {_cpuUsage:P2}\n" +
                    $"Objects:      {biCount} + {_scene.CurrentItemCount}";
                    _fpsTextUpdateElapsed -= FPSTextUpdateInterval;
                }

                float fontSize = 32;
                float x = spacing;
                // An extra 32 pixels is taken from the bottom on top of height and spacing.
                float y = Screen.height - height - spacing - fontSize;
                Color defaultColor = style.normal.textColor;
                // The normal colour is swapped for the hover colour only while the shadow is drawn
                // one pixel down and right. It is then restored, so the coloured text lands on
                // top.
                style.normal.textColor = style.hover.textColor;
                GUI.Label(new Rect(x + 1, y + 1, width, height), _statsTextShadow, style);
                style.normal.textColor = defaultColor;
                GUI.Label(new Rect(x, y, width, height), _statsTextColor, style);
            }

            if (ShowWarning && _averageFPS < warningThreshold)
            {
                // The cache is reallocated when the threshold changes, so the index stays in
                // range. Because the average is below the threshold, its floor runs from 0 to
                // threshold − 1.
                if (_warningStringCache?.Length != warningThreshold)
                    _warningStringCache = new string[warningThreshold];
                int warningNumber = Mathf.FloorToInt(_averageFPS);
                string warning = _warningStringCache[warningNumber];

                if (warning is null)
                    _warningStringCache[warningNumber] = warning = $"Low performance: {warningNumber + 1} FPS";

                Color defaultColor = warningStyle.normal.textColor;
                warningStyle.normal.textColor = warningStyle.hover.textColor;
                // The x and y values are measured back from the right and bottom edges by
                // warningRight and warningTop.
                GUI.Label(new Rect(Screen.width - warningRight + 1, Screen.height - warningTop + 1, warningWidth, warningHeight), warning, warningStyle);
                warningStyle.normal.textColor = defaultColor;
                GUI.Label(new Rect(Screen.width - warningRight, Screen.height - warningTop, warningWidth, warningHeight), warning, warningStyle);
            }
        }

        /// <summary>
        /// Clears the measurements and restarts the CPU baseline from now. Setting the average to 0
        /// lets the next reading replace it, and the simulation frame count is left alone.
        /// </summary>
        public void Reset()
        {
            _currentFPS = 0;
            _highestFPS = 0;
            _lowestFPS = 9999;
            _averageFPS = 0;
            _elapsedInterval = 0;
            _frameCount = 0;
            _frameCount = 0;
            _cpuUsage = 0;
            _previousProcessorTime = _process.TotalProcessorTime;
            _previousMonitorTime = DateTime.UtcNow;
        }

        public string ToCommandLines()
        {
            StringBuilder s = new StringBuilder();
            // bool.ToString writes "True" or "False", giving a line such as "stats.visible =
            // True".
            s.AppendLine($"stats.visible = {Visible.ToString()}");
            return s.ToString();
        }

        public float CurrentFPS
        {
            get { return _currentFPS; }
        }

        public float BestFPS
        {
            get { return _highestFPS; }
        }

        public float WorstFPS
        {
            get { return _lowestFPS; }
        }

        public float AverageFPS
        {
            get { return _averageFPS; }
        }

        /// <summary>
        /// This is the count for the current measuring interval, set back to 0 each second;
        /// SimulationFrameCount is the running total.
        /// </summary>
        public long FrameCount
        {
            get { return _frameCount; }
        }

        public long SimulationFrameCount
        {
            get { return _simulationFrameCount; }
        }

        public float CPU
        {
            get { return _cpuUsage; }
        }

        /// <summary>
        /// This gates only the warning label, while Visible gates only the stats panel.
        /// </summary>
        public bool ShowWarning
        {
            get { return _showWarning; }
            set { _showWarning = value; }
        }

        public bool Visible { get; set; }
    }
}
