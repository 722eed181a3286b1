using FidelityFX;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

namespace FactoryIO.Scripting
{
    /// <summary>
    /// Video's other half: on Awake it takes the main camera and the effects on it, the environment, the scene's light and
    /// the player window, and starts each setting from what those components hold.
    /// </summary>
    public partial class Video
    {
        private void Awake()
        {
            _camera = GameObject.FindWithTag("MainCamera").GetComponent<Camera>();
            _window = new WindowUtil(Application.productName);
            _environmentObject = GameObject.FindWithTag("Environment").GetComponent<EnvironmentObject>();
            _mainLight = FindObjectOfType<Light>();
            _selectionOutlinesDrawer = _camera.GetComponent<SelectionOutlinesDrawer>();
            _fsr2ImageEffect = _camera.GetComponent<Fsr2ImageEffect>();
            _fsr2ImageEffectHelper = _camera.GetComponent<Fsr2ImageEffectHelper>();
            _fsrCurrentMSAAAntialiasing = AntiAliasing;

            _postProcessing = _camera.GetComponent<PostProcessLayer>().enabled;
            _backgroundColor = _camera.backgroundColor;
            _drawSelectionOutlines = _selectionOutlinesDrawer.enabled;
            _fsr2Enabled = _fsr2ImageEffect.enabled;
            _fsr2Quality = _fsr2ImageEffect.qualityMode;

            _cachedResolution = Resolution;
            _cachedFullscreen = Fullscreen;
            UpdateResolutions();
        }

        /// <summary>
        /// The quality level to set: the one asked for, within the levels the project defines.
        /// </summary>
        private int AdjustForQuality(int quality)
        {
            return Mathf.Clamp(quality, 0, QualitySettings.names.Length - 1);
        }
    }
}
