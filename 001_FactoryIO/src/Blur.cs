/*
 * Blurs the whole rendered frame as a custom post-processing effect that runs after the stack.
 * Blur holds the tunable settings, and BlurRenderer reads them each frame. It downsamples the
 * source into a temporary texture, runs a pair of shader passes per iteration while swapping
 * temporaries, then copies the result to the destination.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.PostProcessing;

[Serializable]
[PostProcess(typeof(BlurRenderer), PostProcessEvent.AfterStack, "Custom/Blur", true)]
public sealed class Blur : PostProcessEffectSettings
{

    /// <summary>
    /// Each step of downsample halves the width and height of the working textures.
    /// </summary>
    [Range(0.0f, 2.0f)]
    public IntParameter downsample = new IntParameter { value = 1 };

    [Range(0.0f, 10.0f)]
    public FloatParameter blurSize = new FloatParameter { value = 3.0f };

    [Range(0, 4)]
    public IntParameter blurIterations = new IntParameter { value = 2 };

}

public sealed class BlurRenderer : PostProcessEffectRenderer<Blur>
{
    Shader shader;
    int parameterID;

    public override void Init()
    {
        base.Init();
        // The shader is looked up by name once, and the property ID is cached so Render avoids
        // string lookups.
        shader = Shader.Find("Hidden/Blur");
        parameterID = Shader.PropertyToID("_Parameter");
    }


    public override void Render(PostProcessRenderContext context)
    {
        int iterations = settings.blurIterations;

        // With zero iterations the source is copied unchanged and no temporaries are taken.
        if (iterations == 0)
        {
            context.command.Blit(context.source, context.destination);
        }
        else
        {
            CommandBuffer cmd = context.command;
            PropertySheet sheet = context.propertySheets.Get(shader);

            // Example: downsample 1 gives a texelSize of 0.5, so a blurSize of 3 is set as 1.5,
            // and 1920x1080 becomes 960x540 below.
            float texelSize = 1.0f / (1.0f* (1 << settings.downsample));
            float blurSize = settings.blurSize * texelSize;
            sheet.properties.SetFloat(parameterID, blurSize);

            int rtW = context.width >> settings.downsample;
            int rtH = context.height >> settings.downsample;

            RenderTexture rt1 = RenderTexture.GetTemporary(rtW, rtH, 0, context.sourceFormat);
            rt1.filterMode = FilterMode.Bilinear;
            RuntimeUtilities.BlitFullscreenTriangle(cmd, context.source, rt1, sheet, 0);


            // Additional blur iterations
            for (int i = 0; i < iterations; i++)
            {
                float iterationOffs = (i * 1.0f);
                // The spread grows by one per iteration: with the example above, iterations use
                // 1.5 and then 2.5.
                sheet.properties.SetFloat(parameterID, blurSize + iterationOffs);

                RenderTexture rt2 = RenderTexture.GetTemporary(rtW, rtH, 0, context.sourceFormat);
                rt2.filterMode = FilterMode.Bilinear;
                RuntimeUtilities.BlitFullscreenTriangle(cmd, rt1, rt2, sheet, 1);

                // Each temporary is released right after its last read, so at most two are held at
                // once.
                RenderTexture.ReleaseTemporary(rt1);
                rt1 = rt2;


                rt2 = RenderTexture.GetTemporary(rtW, rtH, 0, context.sourceFormat);
                rt2.filterMode = FilterMode.Bilinear;
                RuntimeUtilities.BlitFullscreenTriangle(cmd, rt1, rt2, sheet, 2);

                RenderTexture.ReleaseTemporary(rt1);
                rt1 = rt2;
            }

            context.command.Blit(rt1, context.destination);
            RenderTexture.ReleaseTemporary(rt1);
        }
    }
}
