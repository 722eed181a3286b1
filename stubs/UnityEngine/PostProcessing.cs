// Stand-in for the engine's command buffers (UnityEngine.Rendering), the post-processing stack v2
// (UnityEngine.Rendering.PostProcessing) and the FSR2 upscaler (FidelityFX). Nothing is drawn: volumes, profiles,
// effect settings and their parameters keep their values, and command buffer calls record nothing.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public struct RenderTargetIdentifier
    {
        readonly Texture _texture;
        RenderTargetIdentifier(Texture texture) { _texture = texture; }
        public static implicit operator RenderTargetIdentifier(Texture tex) => new RenderTargetIdentifier(tex);
    }

    public class CommandBuffer
    {
        public void Blit(RenderTargetIdentifier source, RenderTargetIdentifier dest) { }
    }
}

namespace UnityEngine.Rendering.PostProcessing
{
    public enum PostProcessEvent { BeforeTransparent = 0, BeforeStack = 1, AfterStack = 2 }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class PostProcessAttribute : Attribute
    {
        public PostProcessAttribute(Type renderer, PostProcessEvent eventType, string menuItem, bool allowInSceneView = true) { }
    }

    [Serializable]
    public class ParameterOverride<T>
    {
        public T value;

        public static implicit operator T(ParameterOverride<T> prop) => prop.value;
    }

    [Serializable] public sealed class BoolParameter : ParameterOverride<bool> { }
    [Serializable] public sealed class IntParameter : ParameterOverride<int> { }
    [Serializable] public sealed class FloatParameter : ParameterOverride<float> { }

    [Serializable]
    public class PostProcessEffectSettings : ScriptableObject
    {
        public BoolParameter enabled = new BoolParameter { value = true };
    }

    [Serializable] public sealed class Bloom : PostProcessEffectSettings { }
    [Serializable] public sealed class ColorGrading : PostProcessEffectSettings { }
    [Serializable] public sealed class MotionBlur : PostProcessEffectSettings { }
    [Serializable] public sealed class Grain : PostProcessEffectSettings { }
    [Serializable] public sealed class AmbientOcclusion : PostProcessEffectSettings { }

    public sealed class PostProcessProfile : ScriptableObject
    {
        public List<PostProcessEffectSettings> settings = new List<PostProcessEffectSettings>();

        public T GetSetting<T>() where T : PostProcessEffectSettings => settings.OfType<T>().FirstOrDefault();

        public T AddSettings<T>() where T : PostProcessEffectSettings
        {
            var effect = ScriptableObject.CreateInstance<T>();
            settings.Add(effect);
            return effect;
        }
    }

    public sealed class PostProcessVolume : MonoBehaviour
    {
        public PostProcessProfile profile;
    }

    public sealed class PostProcessLayer : MonoBehaviour { }

    public sealed class PropertySheet
    {
        public MaterialPropertyBlock properties { get; } = new MaterialPropertyBlock();
    }

    public sealed class PropertySheetFactory
    {
        readonly Dictionary<Shader, PropertySheet> _sheets = new Dictionary<Shader, PropertySheet>();

        public PropertySheet Get(Shader shader)
        {
            if (!_sheets.TryGetValue(shader, out PropertySheet sheet)) _sheets[shader] = sheet = new PropertySheet();
            return sheet;
        }
    }

    public sealed class PostProcessRenderContext
    {
        public CommandBuffer command { get; set; }
        public RenderTargetIdentifier source { get; set; }
        public RenderTargetIdentifier destination { get; set; }
        public RenderTextureFormat sourceFormat { get; set; }
        public PropertySheetFactory propertySheets { get; set; } = new PropertySheetFactory();
        public int width { get; set; }
        public int height { get; set; }
    }

    public abstract class PostProcessEffectRenderer<T> where T : PostProcessEffectSettings
    {
        public T settings { get; internal set; }

        public virtual void Init() { }
        public abstract void Render(PostProcessRenderContext context);
    }

    public static class RuntimeUtilities
    {
        public static void BlitFullscreenTriangle(CommandBuffer cmd, RenderTargetIdentifier source, RenderTargetIdentifier destination, PropertySheet propertySheet, int pass) { }
    }
}

namespace FidelityFX
{
    using UnityEngine;

    public static class Fsr2
    {
        public enum QualityMode { UltraQuality = 0, Quality = 1, Balanced = 2, Performance = 3, UltraPerformance = 4 }
    }

    public class Fsr2ImageEffect : MonoBehaviour
    {
        public Fsr2.QualityMode qualityMode = Fsr2.QualityMode.Quality;
    }

    public class Fsr2ImageEffectHelper : MonoBehaviour { }
}
