/// <summary>
/// The scene's two modes: building it (Edit) and running it (Run).
/// </summary>
public enum Contexts
{
    Edit,
    Run
}
