/// <summary>
/// Raised by EditContext when the selection is turned a quarter turn.
/// </summary>
public delegate void RotationEventHandler(EditContext sender, Rotation rotation);
