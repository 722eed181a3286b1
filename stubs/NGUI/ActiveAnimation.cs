// Stand-in for NGUI's ActiveAnimation and the AnimationOrTween.Direction it takes: playing an animation
// forward or back. No clip is played here (nothing is animated), so the animation is at its end at once.
using UnityEngine;

namespace AnimationOrTween
{
    public enum Direction { Reverse = -1, Forward = 1 }
}

public class ActiveAnimation : MonoBehaviour
{
    public static ActiveAnimation Play(Animation anim, AnimationOrTween.Direction playDirection)
    {
        if (anim == null) return null;
        ActiveAnimation active = anim.GetComponent<ActiveAnimation>();
        if (active == null) active = anim.gameObject.AddComponent<ActiveAnimation>();
        return active;
    }

    // Jumps to the end of the animation; it is there already.
    public void Finish()
    {
    }
}
