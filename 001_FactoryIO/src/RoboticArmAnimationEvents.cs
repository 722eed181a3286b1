/*
 * Holds flags that tell where a robotic arm's animation is: started, finished, and at most one of
 * entry bay, exit bay or inside the CNC. Each public handler sets its own flag and clears the ones
 * that conflict with it, and nothing here reads them.
 */
using UnityEngine;

public class RoboticArmAnimationEvents : MonoBehaviour
{
    public bool AnimationStarted { get; set; }
    public bool AnimationFinished { get; set; }
    public bool RoboticArmOnEntryBay { get; set; }
    public bool RoboticArmOnExitBay { get; set; }
    public bool RoboticArmInsideCNC { get; set; }

    public void OnAnimationEnd()
    {
        AnimationFinished = true;
        RoboticArmOnEntryBay = false;
        RoboticArmOnExitBay = false;
        RoboticArmInsideCNC = false;
        AnimationStarted = false;
    }
    public void OnAnimationStart()
    {
        AnimationFinished = false;
        RoboticArmOnEntryBay = false;
        RoboticArmOnExitBay = false;
        RoboticArmInsideCNC = false;
        AnimationStarted = true;
    }
    /// <summary>
    /// Position handlers leave AnimationStarted and AnimationFinished unchanged.
    /// </summary>
    public void OnEntryBay()
    {
        RoboticArmOnEntryBay = true;
        RoboticArmInsideCNC = false;
        RoboticArmOnExitBay = false;
        
    }
    public void OnExitBay()
    {
        RoboticArmOnExitBay = true;
        RoboticArmOnEntryBay = false;
        RoboticArmInsideCNC = false;
    }
    public void OnCNC()
    {
        RoboticArmInsideCNC = true;
        RoboticArmOnEntryBay = false;
        RoboticArmOnExitBay = false;
    }

    /// <summary>
    /// Unlike OnAnimationStart and OnAnimationEnd, this leaves both started and finished false.
    /// </summary>
    public void ResetVariables()
    {
        AnimationFinished = false;
        AnimationStarted = false;
        RoboticArmOnEntryBay = false;
        RoboticArmOnExitBay = false;
        RoboticArmInsideCNC = false;
    }
}
