/*
 * Simulates a two-signal quadrature encoder. Execute adds speed times time step and, each time the
 * total crosses Resolution, moves one state forward or back through a four-state sequence.
 * Enabling claims two BitInput memories and names them; disabling or destroying the component
 * resets them. UpdateMemories copies SignalA and SignalB into those memories.
 */
using FactoryIO.Scripting;
using UnityEngine;


public class Encoder : MonoBehaviour
{
    #region Unity Editor properties
    public GameObject EncoderMesh;

    public const float Resolution = 0.0225F;

    #endregion

    #region Context menu functions
    public bool hideContextMenu;
    #endregion

    private void OnDestroy()
    {
        ResetMemories();
    }

    public void Reset()
    {
        // Returns to state 0 with both signals low; the memories keep their values until
        // UpdateMemories is called.
        _signalIndex = 0;
        _incr = 0;
        SignalA = false;
        SignalB = false;
    }

    private void GetFreeMemories()
    {
        EncoderSignalA.GetFreeMemory();
        EncoderSignalA.Name = EncoderSignalAName;

        EncoderSignalB.GetFreeMemory();
        EncoderSignalB.Name = EncoderSignalBName;
    }

    private void ResetMemories()
    {
        EncoderSignalA.Reset();
        EncoderSignalB.Reset();
    }

    public void UpdateMemories()
    {
        EncoderSignalA.Value = SignalA;
        EncoderSignalB.Value = SignalB;
    }

    /// <summary>
    /// States 0 to 3 give AB = 00, 01, 11, 10; one signal changes per step, and the order of the
    /// changes shows the direction.
    /// </summary>
    readonly bool[] _signalsA = {false, false, true, true};
    readonly bool[] _signalsB = {false, true, true, false};
    int _signalIndex;
    float _incr;

    public string EncoderSignalAName;
    public string EncoderSignalBName;

    public BitInput EncoderSignalA = new BitInput(null);
    public BitInput EncoderSignalB = new BitInput(null);

    public bool IsEnabled
    {
        get
        {
            return _isEnabled;
        }
        set
        {
            // Repeated assignments do nothing, so memories are claimed or reset only when the
            // state actually changes.
            if (value == _isEnabled) return;
            _isEnabled = value;
            if (_isEnabled)
            {
                GetFreeMemories();
            }
            else
            {
                ResetMemories();
            }
            if (EncoderMesh != null) EncoderMesh.SetActive(_isEnabled);
        }
    }

    bool _isEnabled;

    public bool SignalA { get; private set; }
    public bool SignalB { get; private set; }
    
    public void Execute(float speed, float timeStep)
    {
        _incr += speed * timeStep;
        // At most one step per call; e.g. 0.02 plus 0.01 gives 0.03, which passes 0.0225, leaving
        // 0.0075 and one step forward. Larger jumps carry the rest over to later calls.
        if (_incr > Resolution)
        {
            _incr -= Resolution;
            _signalIndex++;
            if (_signalIndex > 3)
            {
                _signalIndex = 0;
            }
        }
        else if (_incr < 0)
        {
            // Dropping below zero moves back one state, wrapping 0 to 3.
            _incr += Resolution;
            _signalIndex--;
            if (_signalIndex < 0)
            {
                _signalIndex = 3;
            }
        }

	    SignalA = _signalsA[_signalIndex];
        SignalB = _signalsB[_signalIndex];
    }
}
