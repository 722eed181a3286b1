using System.IO;
using System.Linq;

/// <summary>
/// File name helpers.
/// </summary>
public static class FileUtils
{
    /// <summary>
    /// The name with every character that a file name can't hold replaced by '_'.
    /// </summary>
    public static string CoerceValidFileName(string fileName)
    {
        char[] invalid = Path.GetInvalidFileNameChars().Concat(new[] { '<', '>', ':', '"', '/', '\\', '|', '?', '*' }).ToArray();
        return new string(fileName.Select(c => invalid.Contains(c) ? '_' : c).ToArray());
    }
}
