/*
 * Rotates every selected object by a fixed fine-rotation amount and finishes on the first Execute;
 * Undo applies the negated amount and Redo the same amount again, each to whatever the selection
 * list holds at that moment.
 */
using UnityEngine;

public class FineRotateCommand : Command
{
    private float _fineRotationValue;

    public FineRotateCommand(EditContext receiver, float fineRotationValue) : base(receiver)
    {
        _fineRotationValue = fineRotationValue;
    }

    private void FineRotate(float value)
    {
        for (int i = 0; i < _receiver.SelectionList.Count; ++i)
        {
            _receiver.SelectionList[i].FineRotate(value);
        }
    }

    public override void Execute()
    {
        FineRotate(_fineRotationValue);
        IsDone = true;
    }

    public override void Undo()
    {
        FineRotate(-_fineRotationValue);
    }

    public override void Redo()
    {
        FineRotate(_fineRotationValue);
    }

    public override string ToString()
    {
        return "[Fine Rotate Command]";
    }
}
