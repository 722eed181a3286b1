/// <summary>
/// Raised by EditContext when the selection changes or is cleared.
/// </summary>
public delegate void SelectionEventHandler(EditContext sender);
