/*
 * Slides an object along its own forward axis from its starting local position, within a clamped
 * range, and reports positions in world space.
 */
using UnityEngine;

public class PositionAdjuster : MonoBehaviour
{
    public float _minRange = -0.125f;
    public float _maxRange = 0.125f;

    private Transform _parent;
    private Vector3 _originalPosition;

    private float _displacement;

    private void Awake()
    {
        _parent = transform.parent;
        _originalPosition = transform.localPosition;
    }

    public float Displacement
    {
        get
        {
            return _displacement;
        }
        set
        {
            if (_displacement == value)
            {
                return;
            }

            // Values outside [_minRange, _maxRange] clamp, so 0.2 becomes 0.125.
            _displacement = Mathf.Clamp(value, _minRange, _maxRange);
            // Forward is converted into the parent's space so the offset adds to the local start:
            // a displacement of 0.1 moves the object 0.1 along forward.
            transform.localPosition = _originalPosition + _parent.InverseTransformDirection(transform.forward) * _displacement;
        }
    }

    public Vector3 OriginalPosition
    {
        get
        {
            return _parent.TransformPoint(_originalPosition);
        }
    }

    public Vector3 Position
    {
        get { return transform.position; }
    }

    public Vector3 Direction
    {
        get { return transform.forward; }
    }
} 
