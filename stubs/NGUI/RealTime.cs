// Stand-in for NGUI's RealTime: time that does not follow the game's time scale.
using UnityEngine;

public static class RealTime
{
    public static float time => Time.unscaledTime;
    public static float deltaTime => Time.unscaledDeltaTime;
}
