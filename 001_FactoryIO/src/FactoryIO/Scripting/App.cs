/*
 * Central application component. On Awake it collects sibling components, logs version and
 * hardware info, builds and creates the user and program data folders, runs command-line options,
 * and installs a drag-and-drop hook. Quit requests pass through OnApplicationWantsToQuit: the app
 * closes only when ForceQuit set the flag or the scene has no unsaved changes. Otherwise it asks
 * the UI to confirm, and the confirmation calls ForceQuit. Settings are exposed as properties, and
 * ToCommandLines writes the persistent ones back as script assignments.
 */
using System;
using System.Text;
using System.IO;
using System.Runtime.InteropServices;
using UnityEngine;
using System.Collections;
using System.Linq;
using FactoryIO.Scripting.Web;

namespace FactoryIO.Scripting
{
	public class App : MonoBehaviour
	{
		/// <summary>
		/// Raised by SetStartingScene, with null event args, after the scene-load statement from
		/// the "load" option has run.
		/// </summary>
		public event EventHandler OnStartingSceneLoaded;
		public AppInfo appInfo;

		/// <summary>
		/// Distance from the left edge and from the bottom of the screen. On a 1080-pixel-high
		/// screen the 256x128 preview label is drawn at x 32, y 952.
		/// </summary>
		private static Vector2 PreviewLabelOffset = new Vector2(32, 128);
		private Scene _scene;
		private UI _ui;
		private FioWebServer _webServer;
		private CommandLineParser _commandLineParser;
		private string[] _args;
		/// <summary>
		/// Backing field for LogToConsole; true exactly while Console.HandleLog is subscribed to
		/// Unity's log event.
		/// </summary>
		private bool _logToConsole;
		/// <summary>
		/// Set by Quit and ForceQuit just before Application.Quit, so the quit handler knows
		/// whether to skip the unsaved-scene check.
		/// </summary>
		private bool _forcedQuit;

		/// <summary>
		/// Windows shell32 import that reports whether the current user is an administrator.
		/// </summary>
		[DllImport("shell32.dll", EntryPoint = "IsUserAnAdmin")]
		public static extern bool IsUserAnAdministrator();

		private void Awake()
		{
			// Console must be set before LogToConsole or RunInBackground are used, since both go
			// through it.
			Console = GetComponent<Console>();
			_scene = GetComponent<Scene>();
			_ui = GetComponent<UI>();
			_webServer = GetComponent<FioWebServer>();

			Debug.Log("--------------------------------------------------------------------------------");
			Debug.Log($"                          Starting FACTORY I/O v{Version}");
			Debug.Log("--------------------------------------------------------------------------------");
			Debug.Log(GetSystemInfo());
			Debug.Log("--------------------------------------------------------------------------------");

			// Deferred to ConfigFilesLoaded, so the logged video values are the ones in effect
			// after the config files are read.
			GetComponent<Config>().ConfigFilesLoaded += (cfg) =>
			{
				Video video = GetComponent<Video>();
				Debug.Log(string.Format("Video Quality: {0}, Resolution: {1}, VSync: {2}, TargetFrameRate: {3}",
					QualitySettings.names[video.Quality], video.Resolution, video.VSync, video.TargetFrameRate));
			};

			Online = true;
			LocalFeed = false;

			// Lets OnApplicationWantsToQuit veto a quit. OnDestroy removes the subscription.
			Application.wantsToQuit += OnApplicationWantsToQuit;

			// CONSTANT PATHS
			ExecutablePath = GetExecutablePath();
			// Every folder path derives from appInfo.FolderName, so appInfo must be assigned on
			// the component before Awake runs.
			FilesPath = Path.Combine(Platform.Folders.MyDocs, FolderName);
			ProgramData = Path.Combine(Platform.Folders.ProgramData, "QuataNo", FolderName);
			CachePath = Path.Combine(ProgramData, "Cache");
			LocalData = Path.Combine(Platform.Folders.LocalAppData, "QuataNo", FolderName);
			ExternalDriversPath = Path.Combine(ExecutablePath, "External Drivers");
			LogFilePath = Path.Combine(Platform.Folders.LocalAppDataLow, Application.companyName, Application.productName, "Player-prev.log");

			// Each folder is created only if absent. Directory.CreateDirectory also creates any
			// missing parent folders.
			if (!Directory.Exists(FilesPath))
			{
				Directory.CreateDirectory(FilesPath);
			}

			if (!Directory.Exists(ProgramData))
			{
				Directory.CreateDirectory(ProgramData);
			}

			if (!Directory.Exists(CachePath))
			{
				Directory.CreateDirectory(CachePath);
			}

			if (!Directory.Exists(LocalData))
			{
				Directory.CreateDirectory(LocalData);
			}

			// COMMAND LINE
			_commandLineParser = new CommandLineParser();

			// The load runs through a coroutine, so the scene statement executes on a later frame,
			// not inside Awake.
			_commandLineParser.Add("load", (path) =>
			{
				StartCoroutine(SetStartingScene(path));
			});

			_commandLineParser.Add("run", (_) =>
			{
				GetComponent<Scene>().StartInRunMode = true;
			});

			FeedReader feedReader = GetComponent<FeedReader>();

			if (feedReader)
			{
				// The "feed" option is registered only when a FeedReader component is present.
				// Without it, the option has no handler.
				_commandLineParser.Add("feed", (uri) =>
				{
					feedReader._alternativeFeed = uri;
				});
			}

			// The arguments are kept in _args, exposed through Args, after the parser's handlers
			// have run on them.
			_args = GetCommandLineArgumentsWithoutFileName();
			_commandLineParser.Execute(_args);

			// Preview mode is on exactly when a non-empty PreviewLabel is configured. OnGUI then
			// draws that label.
			Preview = !string.IsNullOrEmpty(appInfo.PreviewLabel);

			// Turns off Unity's GUILayout pass for this component's OnGUI, which draws only with
			// absolute-position GUI calls.
			useGUILayout = false;

			// The hook and its handler are paired with the uninstall and unsubscribe in OnDestroy.
			TELVOZO.Win32.UnityDragAndDropHook.InstallHook();
			TELVOZO.Win32.UnityDragAndDropHook.OnDroppedFiles += OnFileDrop;
		}

		private void OnDestroy()
		{
			Application.wantsToQuit -= OnApplicationWantsToQuit;
			TELVOZO.Win32.UnityDragAndDropHook.OnDroppedFiles -= OnFileDrop;
			TELVOZO.Win32.UnityDragAndDropHook.UninstallHook();
		}

		private void OnFileDrop(string[] filePaths, Vector2Int point)
		{
			// Only the first dropped file is loaded; any further paths are ignored. A null or
			// empty drop does nothing.
			if (filePaths != null && filePaths.Length > 0)
			{
				var proxy = new SceneProxy(_scene);
				proxy.load_from_path(filePaths[0]);
			}
		}

		public static string[] GetCommandLineArgumentsWithoutFileName()
		{
			// Skip(1) drops the program path that GetCommandLineArgs places first.
			return System.Environment.GetCommandLineArgs().Skip(1).ToArray();
		}

		private void OnGUI()
		{
			if (Preview)
			{
				GUI.Label(new Rect(PreviewLabelOffset.x, Screen.height - PreviewLabelOffset.y, 256, 128), appInfo.PreviewLabel, appInfo.PreviewStyle);
			}
		}

		private IEnumerator SetStartingScene(string path)
		{
			// Waits one frame before running the load statement.
			yield return null;
			// Strips surrounding quotes, then doubles backslashes and escapes double quotes so the
			// path fits in a double-quoted script literal. For example, "C:\x\s.scene" becomes
			// C:\\x\\s.scene.
			string escapedPath = path.Trim('"').Replace("\\", "\\\\").Replace("\"", "\\\"");
			GetComponent<Scripting>().ExecuteStatement($"scene.load_from_path(\"{escapedPath}\")");
			OnStartingSceneLoaded?.Invoke(this, null);
			StartedWithSceneLoaded = true;
		}

		public static string GetExecutablePath()
		{
			// Drops the last segment of Application.dataPath and keeps a trailing slash. For
			// example, "C:/Apps/Sim/Sim_Data" becomes "C:/Apps/Sim/".
			string[] splitString = Application.dataPath.Split('/');
			string executablePath = string.Empty;

			for (int i = 0; i < splitString.Length - 1; ++i)
			{
				executablePath += splitString[i] + "/";
			}

			return executablePath;
		}

		public string ToCommandLines()
		{
			StringBuilder commandLines = new StringBuilder();
			commandLines.AppendLine($"app.log_to_console = {LogToConsole}");
			commandLines.AppendLine($"app.online = {Online}");
			commandLines.AppendLine($"app.local_feed = {LocalFeed}");
			// A null URL is written as ''. Backslashes and single quotes are escaped for the
			// single-quoted literal.
			string escapedUrl = (WebServerUrl ?? string.Empty).Replace("\\", "\\\\").Replace("'", "\\'");
			commandLines.AppendLine("app.web_server_url = '" + escapedUrl + "'");
			commandLines.AppendLine($"app.web_server = {WebServer}");

			return commandLines.ToString();
		}

		public static string GetSystemInfo()
		{
			return $"{SystemInfo.processorType} ({SystemInfo.processorCount.ToString()} processors)\n" +
				$"{SystemInfo.systemMemorySize.ToString()} MB\n" +
				$"{SystemInfo.graphicsDeviceName} ({SystemInfo.graphicsMemorySize.ToString()} MB, {SystemInfo.graphicsShaderLevel.ToString()} shader level)\n" +
				$"{Platform.OSName}";
		}

		public void LoadMod(string name, string password)
		{
			// Looks for the mod under Resources/Mods. Each failed check logs a message and returns
			// without changing anything.
			UnityEngine.Object obj = Resources.Load($"Mods/{name}");

			if (obj == null)
			{
				Debug.Log("Mod not found.");
				return;
			}

			ModInfo mod = obj as ModInfo;

			if (mod == null)
			{
				Debug.Log("Invalid mod file.");
				return;
			}

			if (!mod.CheckPassword(password))
			{
				Debug.Log("Invalid mod password.");
				return;
			}

			EditContext editMediator = GetComponent<EditContext>();
			// Each prefab is added both to the editor's prefab list and to its Prefabs collection,
			// keyed by the prefab's name.
			foreach (GameObject modPrefab in mod.Prefabs)
			{
				editMediator.prefabsList.Add(modPrefab);
				editMediator.Prefabs.Add(modPrefab.name, modPrefab);
			}
		}

		public void Quit()
		{
			_forcedQuit = false;
			Application.Quit();
		}

		public void ForceQuit()
		{
			_forcedQuit = true;
			Application.Quit();
		}

		private bool OnApplicationWantsToQuit()
		{
			// Closing is allowed when forced or when the scene reports no changes. Returning false
			// cancels this quit attempt.
			if (_forcedQuit || !_scene.CheckSceneChanged())
			{
				return true;
			}

			_ui.CloseAllWindows();
			// ForceQuit is the confirm callback, so the retried quit passes this check via
			// _forcedQuit.
			_ui.ConfirmUnsavedScene(ForceQuit);
			return false;
		}

		/// <summary>
		/// The setter ignores the value and only writes an error. The getter reports Unity's
		/// current runInBackground.
		/// </summary>
		public bool RunInBackground { get { return Application.runInBackground; } set { Console.WriteError("run_in_background is deprecated and always set to true."); } }

		public string ExecutablePath { get; private set; }

		public string FilesPath { get; private set; }

		public string ProgramData { get; private set; }

		public string CachePath { get; private set; }

		public string LocalData { get; private set; }

		public string ExternalDriversPath { get; private set; }

		public string LogFilePath { get; private set; }

		public Console Console { get; private set; }

		public string[] Args => _args;

		// LogToConsole.
		public bool LogToConsole
		{
			get { return _logToConsole; }
			set
			{
				// Subscribes or unsubscribes only on an actual change, so HandleLog is never
				// attached twice.
				if (value != _logToConsole)
				{
					_logToConsole = value;

					if (value)
					{
						Application.logMessageReceived += Console.HandleLog;
					}
					else
					{
						Application.logMessageReceived -= Console.HandleLog;
					}
				}
			}
		}

		// Indicates whether the application was started with a scene file already loaded. Could be used to check if it's an embedded controller opening the software.
		public bool StartedWithSceneLoaded { get; private set; }

		// Indicates whether the current client is using a remote feed configuration.
		public bool Online { get; set; }

		// Indicates whether the current client is using a local feed configuration.
		public bool LocalFeed { get; set; }

		public bool Preview { get; private set; }

		/// <summary>
		/// Enabling or disabling the FioWebServer component is what turns the server on or off.
		/// </summary>
		public bool WebServer { get { return _webServer.enabled; } set { _webServer.enabled = value; } }

		public string WebServerUrl { get { return _webServer.url; } set { _webServer.url = value; } }

		public string Name => appInfo.Name;

		public string FileExtension => appInfo.FileExtension;

		public string FolderName => appInfo.FolderName;

		public string XmlRootElement => appInfo.XmlRootElement;

		public string Version => appInfo.Version;
	}
}
