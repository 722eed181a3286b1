/*
 * Resolves shader property names to integer IDs once, when the class is first used, for reuse by
 * property setters.
 */
using UnityEngine;

public static class ShaderID
{
    public static readonly int Color = Shader.PropertyToID("_Color");
    public static readonly int EmissiveColor = Shader.PropertyToID("_EmissiveColor");
    public static readonly int Tex_ST = Shader.PropertyToID("_Tex_ST");
    public static readonly int TintColor = Shader.PropertyToID("_TintColor");
}
