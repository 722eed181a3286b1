/// <summary>
/// Command para limpar a seleção.
/// </summary>
public class ClearSelectionCommand : Command
{
    private VoxelObjectProxy[] _previouslySelectedProxies;

    /// <summary>
    /// The selection is cleared in the constructor itself, so the work happens when the command is
    /// built rather than when it is executed; an empty selection only marks it cancelled.
    /// </summary>
    public ClearSelectionCommand(EditContext receiver) : base(receiver)
    {
        if(receiver.SelectionList.Count > 0)
        {
            // The snapshot is taken before clearing because Undo reselects from it.
            _previouslySelectedProxies = receiver.GetSelectionListProxies();

            //Clear
            receiver.ClearSelection();

            IsDone = true;
        }
        else
        {
            ToCancel = true;
        }
    }

    public override void Undo()
    {
        _receiver.Select(_previouslySelectedProxies);
    }

    public override void Redo()
    {
        _receiver.ClearSelection();
    }

    public override string ToString()
    {
        return "[Clear Selection Command]";
    }
}
