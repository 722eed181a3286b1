/*
 * Splash screen that loads the main scene. Awake registers a "close" command-line option that
 * processes share codes on auto-config files and quits. Start builds the version label and begins
 * loading the SandBox scene asynchronously, replacing the current one. Until then, OnGUI draws the
 * logo and a version box on each GUI pass.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using FactoryIO.Scripting;

public class LoadFactory : MonoBehaviour
{
	public AppInfo appInfo;
	public Texture logo;
	public GUISkin skin;
	public Vector2 versionOffset = new Vector2(28, -30);
	public Vector2 versionPadding = new Vector2(12, 0);

	AsyncOperation async;
	string versionText;

	void Awake()
	{
		string executablePath = App.GetExecutablePath();
		string filesPath = Path.Combine(Platform.Folders.MyDocs, appInfo.FolderName);
        string programDataPath = Path.Combine(Platform.Folders.ProgramData, "QuataNo", appInfo.FolderName);

        string[] args = App.GetCommandLineArgumentsWithoutFileName();

        CommandLineParser commandLineParser = new CommandLineParser();
		commandLineParser.Add("close", p =>
		{
			License.ProcessShareCodeOnAutoCfgFiles(programDataPath, executablePath, filesPath);
			Application.Quit();
		});
		commandLineParser.Execute(args);
	}

	void Start()
	{
		// An empty PreviewLabel gives "VERSION " plus the version; otherwise the label, " v" and
		// the version.
		string pattern = appInfo.PreviewLabel == string.Empty ? "VERSION {1}" : "{0} v{1}";
		versionText = string.Format(pattern, appInfo.PreviewLabel, appInfo.Version);

		async = SceneManager.LoadSceneAsync("SandBox", LoadSceneMode.Single);
		async.allowSceneActivation = true;
		useGUILayout = false;
	}

	void OnGUI()
	{
		// Fit texture in to rect if the we don't have enough room
		Rect logoRect = Screen.width < logo.width || Screen.height < logo.height
			? FitInRect(logo.width, logo.height, Screen.width, Screen.height)
			: new Rect(Screen.width / 2 - logo.width / 2, Screen.height / 2 - logo.height / 2, logo.width, logo.height);
		GUI.DrawTexture(logoRect, logo);
		GUI.skin = skin;
		Vector2 versionContentSize = GUI.skin.box.CalcSize(new GUIContent(versionText));
        // The box's right edge follows the logo's right edge, and versionOffset.y, -30 by default,
        // lifts it above the logo's bottom edge.
        GUI.Box(new Rect(logoRect.xMax - versionContentSize.x + versionOffset.x,
            logoRect.yMax + versionOffset.y,
            versionContentSize.x + versionPadding.x,
            versionContentSize.y + versionPadding.y),
            versionText);
	}

	/// <summary>
	/// Shrinks to the available area keeping the aspect, then centres. Example: 1000 x 500 in 800 x
	/// 600 gives aspect 2, width 800 and height 400, and the second branch is skipped, giving (0,
	/// 100, 800, 400).
	/// </summary>
	Rect FitInRect(float width, float height, float maxWidth, float maxHeight)
	{
		float aspect = width / height;
		if (width > maxWidth || height < maxHeight)
		{
			width = maxWidth;
			height = Mathf.Floor(width / aspect);
		}
		if (height > maxHeight || width < maxWidth)
		{
			height = maxHeight;
			width = Mathf.Floor(height * aspect);
		}
		return new Rect((maxWidth - width) / 2, (maxHeight - height) / 2, width, height);
	}
}
