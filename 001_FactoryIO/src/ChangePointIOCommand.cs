/*
 * Replaces a point's settings with a prepared state as an undoable step, looking the point up by
 * key through the driver manager on each call. Initialize snapshots the current state and cancels
 * when it already equals the target. Execute applies the target by delegating to Redo.
 */
using System;

/// <summary>
/// Command to chage any point metrics, like signal, signal type, device tag and etc.
/// </summary>
public class ChangePointIOCommand : Command
{
    private Guid _key;
    private string _message;

    private PointIOProxy _oldProxy;
    private PointIOProxy _newProxy;

    public ChangePointIOCommand(EditContext receiver, PointIO point, PointIOProxy newState, string message = null): base(receiver)
    {
        _key = point.Key;
        _message = message;
        _newProxy = newState;
    }

    public override void Initialize()
    {
        // Skipped once done, so a repeated Initialize cannot overwrite the saved old state with
        // the already-changed one.
        if(IsDone)
        {
            return;
        }

        PointIO pointIO = DriverManager.Instance.GetPointIO(_key);
        _oldProxy = new PointIOProxy(pointIO);
        ToCancel = _oldProxy.Equals(_newProxy);
    }

    public override void Execute()
    {
        if (IsDone)
        {
            return;
        }

        Redo();

        IsDone = true;
    }
    
    public override void Undo()
    {
        PointIO pointIO = DriverManager.Instance.GetPointIO(_key);
        _oldProxy.LoadProxy(pointIO);
    }
    
    public override void Redo()
    {
        PointIO pointIO = DriverManager.Instance.GetPointIO(_key);
        _newProxy.LoadProxy(pointIO);
    }

    public override string ToString()
    {
        if(_message != null)
        {
            return _message;
        }
        return "[Change Tag]";
    }
}
