/*
 * Holds the scene references and tuning values that MachiningCenter reads for its arm: the clips
 * it scrubs, the joint bodies whose spin drives motor audio, the gripper that parts are parented
 * to, and the settings of the grab ray.
 */
using UnityEngine;

/// <summary>
/// Representation of the robotic arm for the machining center. ANIMATED VERSION.
/// </summary>
[RequireComponent(typeof(MachiningCenter))]
[RequireComponent(typeof(MachiningCenterSwitchBoard))]
public class MachiningCenterRobot : MonoBehaviour
{
    #region Editor Fields
    [Header("References")]

    public Transform mainTransform;

    public Transform armHandle;

    public Transform hidraulicPivot;

    public Transform hidraulicAxisPivot;

    public Animation animationController;

    public AnimationClip loadingClip;

    public AnimationClip unloadingClip;

    public DAFControl dynamicControl;

    public BtRigidBody hipsRB;

    public AudioSource hipsAudio;

    public BtRigidBody scopeHeadRB;

    public AudioSource scopeHeadAudio;

    public BtRigidBody toolMotorRB;

    public AudioSource toolMotorAudio;

    public BtRigidBody gripperRB;

    //Variables
    [Header("Variables")]
    public Transform detectionPoint;

    /// <summary>
    /// A ray hit is grabbed only if its shape material appears here.
    /// </summary>
    public ShapeMaterial[] detectableMaterials;

    public AudioSource clawAudio;

    public AudioClip grabClip;

    /// <summary>
    /// Length of the grab ray cast from detectionPoint.
    /// </summary>
    public float minDistanceToGrab = 0.02f;

    #endregion
}
