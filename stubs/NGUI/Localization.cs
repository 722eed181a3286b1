// Stand-in for NGUI's Localization: no language table is in the repository and no caller loads one, so
// every key stands for its own text.
public static class Localization
{
    public static string Get(string key) => key;

    // The key's text with the arguments put in where it has {0}, {1}...; a text without them comes back as is.
    public static string Format(string key, params object[] parameters)
    {
        string text = Get(key);
        return text != null && text.Contains("{0}") ? string.Format(text, parameters) : text;
    }
}
