/// <summary>
/// Saves the selection's proxies and group keys to the edit context; it never sets IsDone, so it
/// leaves no undo entry.
/// </summary>
public class CopyCommand: Command
{
    public CopyCommand(EditContext receiver) : base (receiver)
    {
    }

    public override void Execute()
    {
        _receiver.CopyProxies = _receiver.GetSelectionListProxies();
        _receiver.CopyGroupKeys = _receiver.GetSelectionListGroups();
        ToCancel = true;
    }

    public override string ToString()
    {
        return "[Copy Command]";
    }
}
