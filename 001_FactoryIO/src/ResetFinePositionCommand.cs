/// <summary>
/// Sets FinePosition to zero on every selected object and keeps each old value by selection index.
/// Undo writes the saved values back and Redo zeroes again, both indexing by the current selection,
/// so it must hold the same objects in the same order. The command completes even when nothing
/// changes.
/// </summary>
public class ResetFinePositionCommand : Command
{
    private float[] _initialDisplacements;

    public ResetFinePositionCommand(EditContext receiver) : base(receiver)
    {
    }

    public override void Execute()
    {
        _initialDisplacements = new float[_receiver.SelectionList.Count];
        for (int i = 0, count = _receiver.SelectionList.Count; i < count; i++)
        {
            _initialDisplacements[i] = _receiver.SelectionList[i].FinePosition;
            _receiver.SelectionList[i].FinePosition = 0.0f;
        }
        IsDone = true;
    }

    public override void Undo()
    {
        for (int i = 0, count = _receiver.SelectionList.Count; i < count; i++)
        {
            _receiver.SelectionList[i].FinePosition = _initialDisplacements[i];
        }
    }

    public override void Redo()
    {
        for (int i = 0, count = _receiver.SelectionList.Count; i < count; i++)
        {
            _receiver.SelectionList[i].FinePosition = 0.0f;
        }
    }
}
