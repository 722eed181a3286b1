/*
 * Animates a falling-liquid material by passing a shader time and a scrolling texture offset to
 * the renderer's first material. The object tagged "Scripting" supplies a ContextMediator, which
 * limits the animation to the Run context, and a Scene, whose pause flag freezes it.
 */
using FactoryIO.Scripting;
using UnityEngine;

public class LiquidFall : MonoBehaviour
{
    /// <summary>
    /// Property IDs are looked up once here so that per-frame calls avoid string lookups.
    /// </summary>
    static readonly int TimeId = Shader.PropertyToID("_MyTime");
    static readonly int OffsetId = Shader.PropertyToID("_Offset");

    public float Velocity = 1;

    Renderer _renderer;
    Vector2 _textureOffset = Vector2.zero;
    ContextMediator _mediator;
    Scene _scene;

    void Start()
    {
        _renderer = GetComponent<Renderer>();
        GameObject runContext = GameObject.FindWithTag("Scripting");
        _mediator = runContext.GetComponent<ContextMediator>();
        _scene = runContext.GetComponent<Scene>();
    }

    void Update()
    {
        if (_mediator.Current != Contexts.Run)
        {
            return;
        }

        if (_scene.Paused)
        {
            // Pausing zeroes the shader time but keeps the scroll offset, so the texture resumes
            // where it stopped.
            MaterialUtil.SetFloat(_renderer, 0, TimeId, 0);
        }
        else
        {
            _textureOffset.y += Velocity * Time.deltaTime;
            // Wrapping keeps the offset within one texture repeat instead of letting it grow
            // without limit.
            _textureOffset.y %= 1;

            MaterialUtil.SetFloat(_renderer, 0, TimeId, 3 * Time.time * Time.timeScale);
            MaterialUtil.SetVector(_renderer, 0, OffsetId, new Vector4(_textureOffset.x, _textureOffset.y, 0, 0));
        }
    }
}
