/*
 * Exposes the app's display, quality and post-processing settings as properties that mostly
 * forward to Unity's Screen, QualitySettings and Application, the camera, the main light and the
 * post-process profile. Update polls resolution and fullscreen every frame and raises
 * ScreenResized when either changes. Several setters keep a cached copy and return early when the
 * value is unchanged, so the component they drive is only toggled on a real change. Turning FSR2
 * on or off also goes through AdjustForFsr2, which changes bloom, MSAA, HDR and the FSR2 helper
 * together. ToCommandLines writes the current state as "video.name = value" lines.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using FidelityFX;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using Resources = UnityEngine.Resources;


namespace FactoryIO.Scripting
{
    public partial class Video : MonoBehaviour
    {
        public PostProcessVolume postProcessVolume;
        public PPv2Resources customPostProcessResources;

        public event Action ScreenResized;

        /// <summary>
        /// ToCommandLines indexes this array by the integer value of Fsr2Quality, so the order must
        /// match that enum.
        /// </summary>
        static public readonly string[] Fsr2QualityNames = { "Ultra Quality", "Quality", "Balanced", "Performance", "Ultra Performance" };

        /// <summary>
        /// Last seen screen size and fullscreen flag, used by Update to detect a change.
        /// </summary>
        Vector2Int _cachedResolution;
        bool _cachedFullscreen;
        WindowUtil _window;

        Camera _camera;
        EnvironmentObject _environmentObject;
        Light _mainLight;
        SelectionOutlinesDrawer _selectionOutlinesDrawer;
        FidelityFX.Fsr2ImageEffectHelper _fsr2ImageEffectHelper;
        FidelityFX.Fsr2ImageEffect _fsr2ImageEffect;

        /// <summary>
        /// MSAA level that AdjustForFsr2 restores when FSR2 is turned off, because FSR2 forces
        /// anti-aliasing to 0.
        /// </summary>
        int _fsrCurrentMSAAAntialiasing;
        bool _postProcessing;
        Color _backgroundColor;
        bool _drawSelectionOutlines;
        bool _fsr2Enabled;
        FidelityFX.Fsr2.QualityMode _fsr2Quality;

        private void Update()
        {
            // Comparing against the cached values makes ScreenResized fire once per change instead
            // of every frame, whether the change came from the Resolution setter or from outside.
            if (_cachedResolution != Resolution || _cachedFullscreen != Fullscreen)
            {
                _cachedResolution = Resolution;
                _cachedFullscreen = Fullscreen;
                ScreenResized?.Invoke();
            }
        }

        public void UpdateResolutions()
        {
            // Drops modes smaller than 1024x600, then appends the current resolution so it is
            // listed even when it is smaller. Sorting uses width then height, and Distinct
            // collapses entries that differ only in refresh rate, so 1920x1080 at 60 Hz and at 144
            // Hz become a single (1920, 1080).
            Resolutions = Screen.resolutions.Select(r => new Vector2Int(r.width, r.height)).Where(r => r.x >= 1024 && r.y >= 600).Append(Resolution).OrderBy(r => r, new ResolutionComparer()).Distinct().ToArray();
        }

        /// <summary>
        /// FSR2 on disables bloom, sets AA to 0, enables HDR and enables the helper. FSR2 off turns
        /// bloom back on and restores _fsrCurrentMSAAAntialiasing. The argument is returned so the
        /// Fsr2 setter can assign it to the image effect in one step.
        /// </summary>
        bool AdjustForFsr2(bool enabled)
        {
            postProcessVolume.profile.GetSetting<Bloom>().enabled.value = !enabled;

            AntiAliasing = enabled ? 0 : _fsrCurrentMSAAAntialiasing;
            _camera.allowHDR = enabled;

            _fsr2ImageEffectHelper.enabled = enabled;

            return enabled;
        }

        public Vector2Int[] Resolutions { get; private set; }

        public int AntiAliasing
        {
            get => QualitySettings.antiAliasing;
            set => QualitySettings.antiAliasing = value;
        }
        public int TargetFrameRate
        {
            get => Application.targetFrameRate;
            set => Application.targetFrameRate = value;
        }

        public Vector2Int Resolution
        {
            get => new Vector2Int(Screen.width, Screen.height);
            // Keeps the current fullscreen mode. Update then sees the new size and raises
            // ScreenResized.
            set => Screen.SetResolution(value.x, value.y, Fullscreen);
        }

        public bool Fullscreen
        {
            get => Screen.fullScreen;
            set => Screen.fullScreen = value;
        }

        public int Quality
        {
            get => QualitySettings.GetQualityLevel();
            // The level is clamped before AdjustForQuality sees it: 7 becomes 4 and -1 becomes 0.
            set => QualitySettings.SetQualityLevel(AdjustForQuality(Mathf.Clamp(value, 0, 4)));
        }

        public int VSync
        {
            get => QualitySettings.vSyncCount;
            // Clamped to 0..2, so 5 becomes 2.
            set => QualitySettings.vSyncCount = Mathf.Clamp(value, 0, 2);
        }

        public bool Maximized
        {
            get => _window.IsMaximized;
            set => _window.IsMaximized = value;
        }

        public (int, int) Position
        {
            get => _window.Position;
            set => _window.Position = value;
        }

        /// <summary>
        /// Returns a reference to the override flag inside the profile, so callers can assign
        /// through it. Each access looks the setting up again with GetSetting.
        /// </summary>
        public ref bool Bloom { get => ref postProcessVolume.profile.GetSetting<Bloom>().enabled.value; }
        public ref bool ColorGrading { get => ref postProcessVolume.profile.GetSetting<ColorGrading>().enabled.value; }
        public ref bool Blur { get => ref postProcessVolume.profile.GetSetting<Blur>().enabled.value; }
        public ref bool MotionBlur { get => ref postProcessVolume.profile.GetSetting<MotionBlur>().enabled.value; }
        public ref bool Grain { get => ref postProcessVolume.profile.GetSetting<Grain>().enabled.value; }
        public ref bool SSAO { get => ref postProcessVolume.profile.GetSetting<AmbientOcclusion>().enabled.value; }

        public bool PostProcessing
        {
            get => _postProcessing;
            set
            {
                // The getter reports this cached flag, not the PostProcessLayer's own state. An
                // equal value is ignored.
                if (_postProcessing == value)
                {
                    return;
                }

                _postProcessing = value;
                _camera.GetComponent<PostProcessLayer>().enabled = _postProcessing;
            }
        }
        public Color BackgroundColor
        {
            get => _backgroundColor;
            set
            {
                if (_backgroundColor == value)
                {
                    return;
                }

                _backgroundColor = value;
                _camera.backgroundColor = _backgroundColor;
            }
        }
        public bool DrawEnvironment
        {
            get => _environmentObject.Visible;
            set => _environmentObject.Visible = value;
        }
        public bool DrawSelectionOutlines
        {
            get => _drawSelectionOutlines;
            set
            {
                if (_drawSelectionOutlines == value)
                {
                    return;
                }

                _drawSelectionOutlines = value;
                _selectionOutlinesDrawer.enabled = _drawSelectionOutlines;
            }
        }
        public bool Fsr2
        {
            get => _fsr2Enabled;
            set
            {
                // An equal value is ignored. A new value is stored first, then AdjustForFsr2
                // applies the side effects and its return value turns the image effect on or off.
                if (_fsr2Enabled == value)
                {
                    return;
                }

                _fsr2Enabled = value;
                _fsr2ImageEffect.enabled = AdjustForFsr2(value);
            }
        }
        public FidelityFX.Fsr2.QualityMode Fsr2Quality
        {
            get => _fsr2Quality;
            set
            {
                if (_fsr2Quality == value)
                {
                    return;
                }

                // Only a changed mode is pushed to the image effect.
                _fsr2Quality = value;
                _fsr2ImageEffect.qualityMode = value;
            }
        }
        public bool Shadows
        {
            // True for both hard and soft shadows.
            get => _mainLight.shadows != LightShadows.None;
            set
            {
                if (value)
                {
                    // Uses hard shadows when the quality settings allow only hard shadows, and
                    // soft shadows otherwise.
                    _mainLight.shadows = QualitySettings.shadows == ShadowQuality.HardOnly ? LightShadows.Hard : LightShadows.Soft;
                }
                else
                {
                    _mainLight.shadows = LightShadows.None;
                }
            }
        }

        /// <summary>
        /// Strings are written as r'...' literals. The quality level appears by its name from
        /// QualitySettings.names, the background color as r'#RRGGBB' (pure red gives r'#FF0000'),
        /// and the FSR2 mode by its name from Fsr2QualityNames.
        /// </summary>
        public string ToCommandLines()
        {
            var sb = new StringBuilder();

            sb.AppendLine($"video.resolution = {Resolution}");
            sb.AppendLine($"video.fullscreen = {Fullscreen}");
            sb.AppendLine($"video.quality = r'{QualitySettings.names[Quality]}'");
            sb.AppendLine($"video.vsync = {VSync}");
            sb.AppendLine($"video.target_fps = {TargetFrameRate}");
            sb.AppendLine($"video.aa = {AntiAliasing}");
            sb.AppendLine($"video.motion_blur = {MotionBlur}");
            sb.AppendLine($"video.grain = {Grain}");
            sb.AppendLine($"video.ssao = {SSAO}");
            sb.AppendLine($"video.position = {Position}");
            sb.AppendLine($"video.maximized = {Maximized}");
            sb.AppendLine($"video.post_processing = {PostProcessing}");
            sb.AppendLine($"video.background_color = r'#{ColorUtility.ToHtmlStringRGB(BackgroundColor)}'");
            sb.AppendLine($"video.draw_environment = {DrawEnvironment}");
            sb.AppendLine($"video.draw_selection_outlines = {DrawSelectionOutlines}");
            sb.AppendLine($"video.fsr2 = {Fsr2}");
            sb.AppendLine($"video.fsr2_quality = r'{Fsr2QualityNames[(int)Fsr2Quality]}'");

            return sb.ToString();
        }

        /// <summary>
        /// Orders by width, then by height, so (1280, 1024) comes before (1366, 768).
        /// </summary>
        private class ResolutionComparer : IComparer<Vector2Int>
        {
            public int Compare(Vector2Int a, Vector2Int b)
            {
                if (a.x != b.x)
                {
                    return a.x.CompareTo(b.x);
                }
                else
                {
                    return a.y.CompareTo(b.y);
                }
            }
        }
    }
}
