/*
 * Static helpers shared by components. One tests whether a mouse ray picks a given rigid body.
 * Others scroll a material's texture offset at simulation speed and set tiling, offset and colours
 * through MaterialUtil by shader ID. The audio helpers start, stop and tune an AudioSource from
 * normalized volume and pitch values.
 */
using UnityEngine;

public static class Common
{
    /// <summary>
    /// Casts from the camera through the mouse position, up to distance, against Pickable bodies;
    /// true only when the closest hit is rb itself.
    /// </summary>
    public static bool PickPartRB(Camera camera, BtRigidBody rb, float distance = 10)
    {
        BulletLite.BtClosestRayCallbackLazy rayHit;
        var ray = camera.ScreenPointToRay(Input.mousePosition);

        return BulletLite.RayCastLazy (ray, out rayHit, distance,BtCollisionFilterMasks.Pickable,BtCollisionFilterGroups.RayCast) && rayHit.BtRigidBody == rb;
    }

    public static void OffsetTexture(Renderer renderer, int materialIndex, Vector2 direction, ref Vector2 offset, float speed)
    {
        OffsetTexture(renderer, materialIndex, Vector2.one, direction, ref offset, speed);
    }

    public static void OffsetTexture(Renderer renderer, int materialIndex, Vector2 tile, Vector2 direction, ref Vector2 offset, float speed)
    {
        // At zero speed both the offset and the material are left untouched.
        if (Mathf.Approximately(speed, 0)) return;
            
		// Unscaled frame time times the physics world's effective time scale, so the scroll
		// follows the simulation speed rather than Time.timeScale.
		var dt = Time.unscaledDeltaTime * BtDiscreteDynamicsWorld.Instance.EffectiveTimeScale;
        offset += speed * dt * direction;
        // C# % keeps the sign, so each component stays in (-1, 1): 1.3 becomes 0.3 and -1.3
        // becomes -0.3.
        offset.x %= 1f;
        offset.y %= 1f;

        // Tiling goes in xy and offset in zw, the layout of Unity's _ST texture vectors.
        SetTextureST(renderer, materialIndex, new Vector4(tile.x, tile.y, offset.x, offset.y));
    }

    public static void SetTextureST(Renderer renderer, int materialIndex, Vector4 st)
    {
        MaterialUtil.SetVector(renderer, materialIndex, ShaderID.Tex_ST, st);
    }

    public static void SetColor(Renderer renderer, int materialIndex, Color color)
    {
        MaterialUtil.SetColor(renderer, materialIndex, ShaderID.Color, color);
    }

    public static void SetEmissiveColor(Renderer renderer, int materialIndex, Color color)
    {
        MaterialUtil.SetColor(renderer, materialIndex, ShaderID.EmissiveColor, color);
    }

    /// <summary>
    /// When disabled, a playing source is stopped and nothing else changes; when enabled, an idle
    /// source is started, then pitch and volume are set from the absolute values passed in.
    /// </summary>
    public static void AdjustAudio(AudioSource audio, bool enabled, float minVol, float maxVol, float vol, float pitch)
    {
        if (enabled == false)
        {
            if (audio.isPlaying)
            {
                audio.Pause();
                audio.Stop();
            }
            return;
        }

        if (audio.isPlaying == false)
        {
            audio.Play();
        }

        audio.pitch = Mathf.Abs(pitch);
        // Mathf.Lerp clamps its factor to 0..1; e.g. minVol 0.2, maxVol 1 and vol -0.5 give 0.2 +
        // 0.8 * 0.5 = 0.6.
        audio.volume = Mathf.Lerp(minVol, maxVol, Mathf.Abs(vol));
    }
        
    /// <summary>
    /// Same as AdjustAudio, except that pitch is also interpolated, between minPitch and maxPitch
    /// by the absolute pitch value.
    /// </summary>
    public static void AdjustAudio2(AudioSource audio, bool enabled, float minVol, float maxVol, float vol, float minPitch, float maxPitch, float pitch)
    {
        if (enabled == false)
        {
            if (audio.isPlaying)
            {
                audio.Pause();
                audio.Stop();
            }
            return;
        }

        if (audio.isPlaying == false)
        {
            audio.Play();
        }

        audio.pitch = Mathf.Lerp(minPitch, maxPitch, Mathf.Abs(pitch));
        audio.volume = Mathf.Lerp(minVol, maxVol, Mathf.Abs(vol));
    }

}
