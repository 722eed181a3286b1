/// <summary>
/// Removes each selected object's fine rotation by calling FineRotate with the negative of its
/// FineRotation, keeping the original angles by selection index. FineRotate is used as a relative
/// turn, so Undo turns each object back by its saved angle and Redo by its negative again. Both
/// rely on the selection keeping its order. When every angle is already zero, including for an
/// empty selection, Execute cancels instead of completing.
/// </summary>
public class ResetFineRotationCommand : Command
{
    private float[] _initialRotations;

    public ResetFineRotationCommand(EditContext receiver) : base(receiver)
    {
    }

    protected void FineRotate(float value)
    {
        for (int i = 0; i < _receiver.SelectionList.Count; i++)
        {
            _receiver.SelectionList[i].FineRotate(value);
        }
    }

    public override void Execute()
    {
        _initialRotations = new float[_receiver.SelectionList.Count];
        bool cancelable = true;
        for (int i = 0; i < _receiver.SelectionList.Count; i++)
        {
            _initialRotations[i] = _receiver.SelectionList[i].FineRotation;
            if (_initialRotations[i] != 0.0f)
            {
                cancelable = false;
                _receiver.SelectionList[i].FineRotate(-_initialRotations[i]);
            }
        }

        if (cancelable)
        {
            ToCancel = true;
            return;
        }

        IsDone = true;
    }

    public override void Undo()
    {
        for (int i = 0; i < _receiver.SelectionList.Count; i++)
        {
            _receiver.SelectionList[i].FineRotate(_initialRotations[i]);
        }
    }

    public override void Redo()
    {
        for (int i = 0; i < _receiver.SelectionList.Count; i++)
        {
            _receiver.SelectionList[i].FineRotate(-_initialRotations[i]);
        }
    }

    public override string ToString()
    {
        return "[Reset Fine Rotation Command]";
    }
}
