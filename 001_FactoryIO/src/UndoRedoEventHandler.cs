/// <summary>
/// Raised by CommandHolder when a command is undone or redone.
/// </summary>
public delegate void UndoRedoEventHandler(CommandHolder sender, Command command);
