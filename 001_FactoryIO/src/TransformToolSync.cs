/*
 * Keeps a transform gizmo following the current edit selection. Each frame it eases toward the
 * voxel center of the selection and slerps toward a target rotation that rotation events build up.
 * It subscribes to the EditContext on the object tagged Scripting in Start and unsubscribes in
 * OnDestroy, and Unity runs Start before the first Update. Once within the error margin it snaps
 * exactly to the target, once per approach.
 */
using UnityEngine;

public class TransformToolSync : MonoBehaviour
{
    /// <summary>
    /// Whether the indicator for rotation is visible.
    /// </summary>
    public bool RotationToolVisibility { get; private set; }
    /// <summary>
    /// Error margin to still consider the position and rotation to be equal.
    /// </summary>
    public float error = 0.0000000001f;

    EditContext _context;
    Vector3 _targetPosition;
    Quaternion _targetRotation;
    Vector3 _velocity = Vector3.zero;
    float _smoothTime = 0.1f;
    float _slerpTime = 8f;

    bool _positionAlign = false;
    bool _rotationAlign = false;

    void Start()
    {
        _context = GameObject.FindWithTag("Scripting").GetComponent<EditContext>();
        _context.SelectionCleared += OnSelectionCleared;
        _context.RotationChanged += OnRotationChanged;

        _targetRotation = transform.rotation;
    }

    private void OnDestroy()
    {
        if (_context != null)
        {
            _context.SelectionCleared -= OnSelectionCleared;
            _context.RotationChanged -= OnRotationChanged;
        }
    }
    private void Update()
    {
        // With nothing selected the gizmo stays where it is and the targets are left unchanged.
        if (_context.SelectionList.Count == 0)
        {
            return;
        }

        // Position handling
        _targetPosition = Voxel.GetVoxelCenter(_context.SelectionList.Center);

        if (!MathUtils.Vector3Approximately(transform.position, _targetPosition, error))
        {
            transform.position = Vector3.SmoothDamp(
                transform.position,
                _targetPosition,
                ref _velocity,
                _smoothTime * Time.timeScale
            );
            // Clearing the flag lets the exact snap below run again the next time the target is
            // reached.
            _positionAlign = false;
        }
        else
        {
            // The flag makes the snap happen only once, not on every frame while the gizmo is
            // aligned.
            if (!_positionAlign)
            {
                transform.position = _targetPosition;
                _positionAlign = true;
            }
        }

        // Rotation handling
        if (!MathUtils.Vector3Approximately(transform.rotation.eulerAngles, _targetRotation.eulerAngles, error))
        {
            // Each frame moves a fraction of about 8 * deltaTime toward the target, e.g. about
            // 0.13 at 60 fps with timeScale 1.
            transform.rotation = Quaternion.Slerp(
                transform.rotation,
                _targetRotation,
                (_slerpTime * Time.deltaTime) / Time.timeScale
            );
            _rotationAlign = false;
        }
        else
        {
            if (!_rotationAlign)
            {
                transform.rotation = _targetRotation;
                _rotationAlign = true;
            }
        }
    }

    private void OnSelectionCleared(EditContext sender)
    {
        // Applies the pending position and rotation at once, then resets the rotation target to
        // identity for the next selection.
        transform.SetPositionAndRotation(_targetPosition, _targetRotation);
        _targetRotation = Quaternion.identity;
    }

    private void OnRotationChanged(EditContext sender, Rotation rotation)
    {
        // The new target is computed from the previous one, so successive rotation events build on
        // each other.
        _targetRotation = VoxelUtils.ComputeRotation(rotation, _targetRotation);
    }
}
