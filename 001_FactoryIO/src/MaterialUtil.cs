/*
 * Sets single shader properties on one material slot of a renderer through a
 * MaterialPropertyBlock, leaving the shared material unchanged. Each setter reads the slot's
 * current overrides into one lazily created block, changes one property and writes the block back,
 * so overrides set earlier on that slot are kept.
 */
using UnityEngine;

public static class MaterialUtil 
{

    /// <summary>
    /// This scratch block is shared by all four setters; GetPropertyBlock replaces its contents on
    /// each call, so nothing carries over between renderers.
    /// </summary>
    private static MaterialPropertyBlock _property;

    public static void SetFloat(Renderer renderer, int materialIndex, int id, float value)
    {
        if (_property == null)
        {
            _property = new MaterialPropertyBlock();
        }
        renderer.GetPropertyBlock(_property, materialIndex);
        _property.SetFloat(id, value);
        renderer.SetPropertyBlock(_property, materialIndex);
    }

    public static void SetVector(Renderer renderer, int materialIndex, int id, Vector4 vector)
    {
        if (_property == null)
        {
            _property = new MaterialPropertyBlock();
        }
        renderer.GetPropertyBlock(_property, materialIndex);
        _property.SetVector(id, vector);
        renderer.SetPropertyBlock(_property, materialIndex);
    }

    public static void SetColor(Renderer renderer, int materialIndex, int id, Color color)
    {
        if (_property == null)
        {
            _property = new MaterialPropertyBlock();
        }
        renderer.GetPropertyBlock(_property, materialIndex);
        _property.SetColor(id, color);
        renderer.SetPropertyBlock(_property, materialIndex);
    }

    public static void SetTexture(Renderer renderer, int materialIndex, int id, Texture texture)
    {
        if (_property == null)
        {
            _property = new MaterialPropertyBlock();
        }
        renderer.GetPropertyBlock(_property, materialIndex);
        _property.SetTexture(id, texture);
        renderer.SetPropertyBlock(_property, materialIndex);
    }
}
