using UnityEngine;
using FactoryIO.Scripting;

/// <summary>
/// Holds the elapsed time of a run: while enabled, it adds each frame's simulated time, as the physics world runs it.
/// </summary>
public class RunContext : MonoBehaviour
{
    public float ElapsedTime;

    private void Update()
    {
        ElapsedTime += Time.unscaledDeltaTime * BtDiscreteDynamicsWorld.Instance.EffectiveTimeScale;
    }
}
