/*
 * Loads saved settings and auto-execute scripts into Scripting at startup and writes the current
 * settings back when the component is disabled. Each file is run line by line as scripting
 * statements, so a later file can override an earlier one. The save collects command lines from
 * sibling components in a fixed order. App, Scripting and those components must sit on the same
 * GameObject.
 */
using System.IO;
using System.Text;
using UnityEngine;

namespace FactoryIO.Scripting
{
	public class Config : MonoBehaviour
	{
		public string configFileName = "config.cfg";
		public string autoexecuteFileName = "auto.cfg";

		const string LegacyAutoexecuteFileName = "autoexecute.cfg";

		public delegate void ConfigFileHandler(Config sender);
		public ConfigFileHandler ConfigFilesLoaded;

		private string _configFilePath;
		private bool _hasStarted;

		void Awake()
		{
			App app = GetComponent<App>();
			_configFilePath = Path.Combine(app.LocalData, configFileName);
		}

		void Start()
		{
			App app = GetComponent<App>();
			var legacyConfigFilePath = Path.Combine(app.FilesPath, configFileName);
			var legacyAutoexecuteFilePath = Path.Combine(app.FilesPath, LegacyAutoexecuteFileName);

			string filePath;

			// The config under LocalData wins; once it exists, a leftover copy under FilesPath is
			// deleted and any failure is ignored. Otherwise that legacy copy is loaded instead.
			if (File.Exists(_configFilePath))
			{
				LoadCfg(_configFilePath);

				if (File.Exists(legacyConfigFilePath))
				{
					try { File.Delete(legacyConfigFilePath); }
					catch { }
				}
			}
			else
			{
				filePath = legacyConfigFilePath;

				if (File.Exists(filePath))
					LoadCfg(filePath);
			}

			// Auto-execute files run after the config, from the executable, program-data and files
			// folders in that order. The old file name is tried only in the files folder, and only
			// when the new one is missing.
			filePath = Path.Combine(app.ExecutablePath, autoexecuteFileName);
			if (File.Exists(filePath))
				LoadCfg(filePath);

			filePath = Path.Combine(app.ProgramData, autoexecuteFileName);
			if (File.Exists(filePath))
				LoadCfg(filePath);

			filePath = Path.Combine(app.FilesPath, autoexecuteFileName);
			if (File.Exists(filePath))
				LoadCfg(filePath);
			else if (File.Exists(legacyAutoexecuteFilePath))
				LoadCfg(legacyAutoexecuteFilePath);

			ConfigFilesLoaded?.Invoke(this);
			_hasStarted = true;
		}

		void OnDisable()
		{
			SaveConfigCfg();
		}

		private void LoadCfg(string filePath)
		{
			Scripting scripting = GetComponent<Scripting>();

			foreach (var line in File.ReadAllLines(filePath))
			{
				scripting.ExecuteStatement(line);
			}
			// Runs once after each file's statements, so every loaded file ends with this call.
			scripting.ExecuteStatement("video.keep()");
		}

		private void SaveConfigCfg()
		{
			// Nothing is written unless Start has loaded the files, so a disable before then
			// leaves the saved config as it was.
			if (!_hasStarted)
				return;

			StringBuilder sbCfg = new StringBuilder();

			sbCfg.Append(GetComponent<Video>().ToCommandLines());
			sbCfg.Append(GetComponent<App>().ToCommandLines());
			sbCfg.Append(GetComponent<Audio>().ToCommandLines());
			sbCfg.Append(GetComponent<Input>().ToCommandLines());
			sbCfg.Append(GetComponent<CameraManager>().ToCommandLines());
			sbCfg.Append(GetComponent<UI>().ToCommandLines());
			sbCfg.Append(GetComponent<Stats>().ToCommandLines());
			sbCfg.Append(GetComponent<LocalizationManager>().ToCommandLines());
			sbCfg.Append(DriverManager.Instance.ToCommandLines());
			sbCfg.Append(GetComponent<Scene>().ToCommandLines());
			sbCfg.Append(GetComponent<Console>().ToCommandLines());
			sbCfg.Append(GetComponent<License>().ToCommandLines());


			File.WriteAllText(_configFilePath, sbCfg.ToString(), Encoding.UTF8);

		}
	}
}
