/// <summary>
/// A window that the UI manager keeps in its list and can show and hide.
/// </summary>
public interface IWindowNG
{
    void Show();
    void Hide();
}
