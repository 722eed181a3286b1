/*
 * Editor-created asset holding the application's name, extension, folder, XML root, version and
 * preview label with style.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "App Info", order = 2000)]
public class AppInfo : ScriptableObject
{
	public string Name = string.Empty;
	public string FileExtension = string.Empty;
	public string FolderName = string.Empty;
	public string XmlRootElement = string.Empty;
	[SerializeField]
	public string Version = string.Empty;
	public string PreviewLabel = string.Empty;
	public GUIStyle PreviewStyle;
}
