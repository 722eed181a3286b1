/*
 * Manages the current scene's lifecycle: clearing to a blank scene, loading a saved XML file,
 * saving one, and detecting whether the live scene differs from its baseline. Load clears the
 * scene through New and queues the file, and Update runs ExecuteLoad once the queued frame
 * arrives; run mode may then start one frame later. Saving and change detection share one
 * serializer, which writes the camera, edit context, instructor and driver sections. Change
 * detection compares bytes of the live scene body against either the saved file with volatile
 * sections stripped, or a snapshot taken after New or a license change. Update also refreshes the
 * scene folders, handles shortcut keys and advances periodic tag export in run mode.
 */
using FastRPC;
using System;
using System.Collections;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml;
using Unity.Collections.LowLevel.Unsafe;
using UnityEngine;

namespace FactoryIO.Scripting
{
    public class Scene : MonoBehaviour
    {
		public System.Action OnSave;
		/// <summary>
		/// Raised by Reset, and only while the run context is active, so scripting components can
		/// restart their own state.
		/// </summary>
		public FioEvent<Scene> OnSceneReset = new FioEvent<Scene>();
		public event Action<Scene> CurrentSavedSceneChanged;
		public bool DebugSensorRange { get; set; }
		public bool DebugEmitterRemover { get; set; } = true;
		public bool StartInRunMode { get; set; }
		/// <summary>
		/// True from the moment Load queues a scene until Update executes it on a later frame.
		/// </summary>
		public bool IsLoading
		{
			get
			{
				return _sceneToBeLoaded != null;
			}
		}
		public int MaxItemCount { get; set; }
		/// <summary>
		/// The setter clamps negative values to zero, so setting -1 stores 0.
		/// </summary>
		public int CurrentItemCount 
		{
			get 
			{ 
				return _currentItemCount; 
			}
			set
			{
				_currentItemCount = Mathf.Max(0, value);
			}
		}

		public string DefaultMyScenesPath { get; private set; }
		public SceneFolder MyScenes { get; private set; }
		public SceneFolder PreBuiltScenes { get; private set; }
		public Console Console { get; private set; }
		/// <summary>
		/// Null when the scene has never been saved or loaded, as after New. The setter raises
		/// CurrentSavedSceneChanged only when the new value differs from the stored one, compared
		/// with Equals.
		/// </summary>
		public SavedScene.Info? CurrentSceneInfo 
		{ 
			get
			{
				return _currentSceneInfo;
			}
			private set
			{
				if (_currentSceneInfo.Equals(value))
				{
					return;
				}
				_currentSceneInfo = value;
				CurrentSavedSceneChanged?.Invoke(this);
			}
		}

        /// <summary>
        /// Receives a localized message naming the scene. ExecuteLoad raises it when a component
        /// returns false or when any exception is thrown.
        /// </summary>
        public event Action<Scene, string> OnLoadFailed;

        private ContextMediator _contextMediator;
		private EditContext _editContext;
		private RunContext _runContext;
		private App _app;
		private CameraManager _cameraManager;
		private Instructor _instructor;
		private DriverManager _driverManager;
		private License _license;
		private SavedScene.Info? _currentSceneInfo;
		private bool _paused;
		private bool _timeScaleApplied;
		private int _currentItemCount;
		private string _screenshotPath;
		/// <summary>
		/// Holds the scene queued by Load. _frameToStartLoad is the first frame on which Update may
		/// execute that load.
		/// </summary>
		private SavedScene.Info? _sceneToBeLoaded;
		private int _frameToStartLoad;
		/// <summary>
		/// Serialized body of the scene taken after New or a license change. CheckSceneChanged
		/// compares against it when no saved file is available.
		/// </summary>
		private byte[] _nonSavedSceneData;
		private PeriodicTagExporter _periodicTagExporter;
		[SerializeField]
		private bool _debugSceneChangeCheck;
		/// <summary>
		/// Times LoadSavedSceneData for the success log message.
		/// </summary>
		private System.Diagnostics.Stopwatch _sw = new System.Diagnostics.Stopwatch();

		/// <summary>
		/// Sibling components are looked up on this GameObject. The driver manager is found by the
		/// /Drivers path instead, so that object must already exist when Awake runs.
		/// </summary>
		private void Awake()
		{
			_contextMediator = GetComponent<ContextMediator>();
			_editContext = GetComponent<EditContext>();
			_runContext = GetComponent<RunContext>();
			Console = GetComponent<Console>();
			_app = GetComponent<App>();
			_cameraManager = GetComponent<CameraManager>();
			_instructor = GetComponent<Instructor>();
			_license = GetComponent<License>();
			_driverManager = GameObject.Find("/Drivers").GetComponent<DriverManager>();

			// Folder paths are not set here; Start assigns them.
			MyScenes = new SceneFolder(_app, Console, true);
			PreBuiltScenes = new SceneFolder(_app, Console, false);

			// Unsubscribed in OnDestroy.
			_license.LicenseChanged += OnLicenseChanged;
		}

		private void Start()
		{
			// The Screenshots folder under App.FilesPath is created if it is missing, so
			// CaptureScreenshot can write into it.
			_screenshotPath = Path.Combine(_app.FilesPath, "Screenshots");
			if (!Directory.Exists(_screenshotPath))
			{
				Directory.CreateDirectory(_screenshotPath);
			}

			DefaultMyScenesPath = Path.Combine(_app.FilesPath, "My Scenes");
			MyScenes.Path = DefaultMyScenesPath;
			PreBuiltScenes.Path = Path.Combine(_app.ExecutablePath, "Scenes");

            // Default item limit; scripts can change it through scene.max_item_count.
            MaxItemCount = 500;
        }

		private void OnDestroy()
		{
			MyScenes?.Dispose();
			MyScenes = null;
			PreBuiltScenes?.Dispose();
			PreBuiltScenes = null;
			_license.LicenseChanged -= OnLicenseChanged;
		}

        /// <summary>
        /// Retakes the comparison baseline from the current scene. CheckSceneChanged then measures
        /// changes from the state at the moment of the license change.
        /// </summary>
        private void OnLicenseChanged(object sender, LicenseEventArgs e)
        {
			_nonSavedSceneData = GetCurrentSceneData();
		}

        private void Update()
		{
			if (MyScenes.NeedsRefresh)
            {
				MyScenes.Refresh();
            }

			if (PreBuiltScenes.NeedsRefresh)
            {
				PreBuiltScenes.Refresh();
            }

			// Load sets the target frame one ahead of the current one, so the file is read on the
			// frame after New cleared the scene. The field is cleared after ExecuteLoad, which
			// catches its own exceptions.
			if (_sceneToBeLoaded != null 
				&& Time.frameCount >= _frameToStartLoad)
			{
				ExecuteLoad(_sceneToBeLoaded.Value);
				_sceneToBeLoaded = null;
			}

			if (cInput.GetKeyDown("screenshot"))
			{
				// The file name joins App.FolderName with a local timestamp down to the second. It
				// is captured at native resolution without hiding the console.
				CaptureScreenshot($"{_app.FolderName}_{DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss")}", false, 1);
			}

			// The pause, time scale and reset shortcuts are ignored while the camera is locked.
			if (!_cameraManager.LockCamera)
			{
				if (cInput.GetKeyDown("pause_scene"))
				{
					Paused = !Paused;
				}

				if (cInput.GetKeyDown("apply_timescale"))
				{
					ApplyTimeScale = !ApplyTimeScale;
				}

				if (cInput.GetKeyDown("reset_scene"))
				{
					Reset();
				}
			}

			// Tag export
			if (_contextMediator.Current == Contexts.Run)
			{
				// The exporter advances only in run context; in edit context it stays assigned but
				// idle.
				_periodicTagExporter?.Update(Time.deltaTime);
			}
		}

		/// <summary>
		/// Forces edit context before clearing the scene, camera positions, drivers and the
		/// instructor lock. It then forgets the current file and records the empty scene as the
		/// unsaved baseline.
		/// </summary>
		public void New()
		{
			_contextMediator.SetEditContext();
			_editContext.New();
			_cameraManager.ClearPositions();
			if (_cameraManager.CurrentCameraModel != null)
            {
				_cameraManager.CurrentCameraModel.Reset(false);
			}
			_driverManager.ResetDrivers();
			_instructor.Unlock();
			CurrentSceneInfo = null;
			_nonSavedSceneData = GetCurrentSceneData();
		}

		/// <summary>
		/// The scene is cleared synchronously, while reading the file is deferred to Update on the
		/// next frame. IsLoading reports true in between.
		/// </summary>
		public void Load(SavedScene.Info sceneToLoad)
		{
			New();
			_frameToStartLoad = Time.frameCount + 1;
			_sceneToBeLoaded = sceneToLoad; // Actual load will be triggered on the next frame update
		}

		/// <summary>
		/// A failure to read the file's info is only logged: no load is queued and OnLoadFailed is
		/// not raised.
		/// </summary>
		public void Load(string filePath)
		{
            try
            {
                Load(SavedScene.GetInfo(_app, filePath));
            }
			catch (Exception e)
            {
				Debug.Log($"Failed to retrieve scene at: {filePath}");
				Debug.LogException(e);
            }
		}

		/// <summary>
		/// Returns false without writing anything when the license is invalid or the build is not
		/// genuine. Otherwise it switches to edit context, then overwrites name plus the app
		/// extension in the My Scenes folder. The folder is refreshed and the new entry becomes the
		/// current scene.
		/// </summary>
		public bool Save(string name, string description, SavedScene.Type type)
		{
			if (!_license.Data.Valid || !Application.genuine)
            {
				return false;
            }

			_contextMediator.SetEditContext();

			var scenes = MyScenes;
			using (StreamWriter writer = new StreamWriter(Path.Combine(scenes.Path, $"{name}.{_app.FileExtension}"), false, Encoding.UTF8))
			{
				this.Serialize(writer, true, type, description);
			}
			scenes.Refresh();
			// The new entry is looked up with the lower-cased name.
			CurrentSceneInfo = scenes[name.ToLower()];
			OnSave?.Invoke();
			// OnSave is one-shot: callbacks added before a save run once and are then dropped.
			OnSave = null;

			return true;
		}

		/// <summary>
		/// Elapsed time is zeroed in any context, but OnSceneReset fires only in run context.
		/// </summary>
		public void Reset()
		{
			_runContext.ElapsedTime = 0;

			// Notify the scripting components that a reset was requested
			if (_contextMediator.Current == Contexts.Run) 
			{ 
				OnSceneReset?.Invoke(this);
			}
        }

		public void PauseScene(bool val) 
		{
			// Acts on the physics world directly, whatever the context. The Paused property calls
			// this only in run context.
			BtDiscreteDynamicsWorld.Instance.Pause = val;
		}

		public void SetApplyTimeScale(bool val)
		{
			BtDiscreteDynamicsWorld.Instance.ApplyTimeScale = val;
		}

		/// <summary>
		/// size is a resolution multiplier clamped to 1..10, so 15 becomes 10. The image is written
		/// as PNG into the Screenshots folder.
		/// </summary>
		public void CaptureScreenshot(string filename, bool hide_console, int size = 1) 
		{
			if (hide_console) 
			{
				this.Console.Hide();
			}
			var file = Path.Combine(_screenshotPath, $"{filename}.png");
			size = Mathf.Clamp(size, 1, 10);
			ScreenCapture.CaptureScreenshot(file, size);
		}

		/// <summary>
		/// Streams the file down to the first Screenshot element under the root and decodes its
		/// Base64 Data attribute. Any failure, such as a missing element or bad Base64, returns
		/// null instead of throwing.
		/// </summary>
		internal byte[] GetSavedSceneScreenshot(SavedScene.Info savedScene)
        {
            try
            {
                using (XmlReader xmlReader = XmlReader.Create(savedScene.Path))
                {
					xmlReader.ReadToDescendant(_app.XmlRootElement);
					xmlReader.ReadToDescendant("Screenshot");
					return Convert.FromBase64String(xmlReader.GetAttribute("Data"));
				}
            }
			catch
            {
				return null;
            }
		}

		/// <summary>
		/// Emits Python assignment lines which, run in the console, restore these settings. The
		/// path is a raw string literal so backslashes survive, and the booleans print as True or
		/// False, which are valid Python literals.
		/// </summary>
		public string ToCommandLines()
        {
			var sb = new StringBuilder();

			// Scene object
			sb.AppendLine($"scene.my_scenes_path = r'{MyScenes.Path}'");
			sb.AppendLine($"scene.debug_sensor_range = {DebugSensorRange}");
			sb.AppendLine($"scene.debug_emitter_remover = {DebugEmitterRemover}");
			sb.AppendLine($"scene.max_item_count = {MaxItemCount}");
			return sb.ToString();
		}

		/// <summary>
		/// Replaces any exporter already assigned. On error, the exporter reports to the console
		/// and is dropped through StopTagExport.
		/// </summary>
		public void StartTagExport(string fileName, float interval)
        {
			_periodicTagExporter = new PeriodicTagExporter(_driverManager, _app, this, _runContext)
			{
				OnSuccess = (string filePath) =>
				{
					Console.Write($"Started exporting tags to {Path.GetFileName(filePath)}.");
				},
				OnError = (string error) =>
				{
					Console.WriteError(error);
					StopTagExport();
				}
			};
			_periodicTagExporter.Start(fileName, interval);
		}

		/// <summary>
		/// Clearing the reference ends the export, because Update advances the exporter only while
		/// it is assigned.
		/// </summary>
		public void StopTagExport()
        {
			if (_periodicTagExporter == null)
            {
				Console.Write("No tag export operation in progress.");
				return;
            }

			_periodicTagExporter = null;
			Console.Write("Tag export stopped.");
		}

		/// <summary>
		/// Exports all tags once to a text file, passing the identifier flag through to
		/// TagExporter.
		/// </summary>
		public void ExportTags(string fileName, bool validIecIdentifiers)
        {
			var tagExporter = new TagExporter(_driverManager, _app, this)
			{
				OnSuccess = (string filePath) =>
				{
					Console.Write($"File {Path.GetFileName(filePath)} created successfully.");
				},
				OnError = (string error) =>
				{
					Console.WriteError(error);
				},
				ValidIecIdentifiers = validIecIdentifiers
			};
			tagExporter.AllTagsToTXT(fileName);
		}

		/// <summary>
		/// Same as ExportTags, but writes CSV.
		/// </summary>
		public void ExportTagsCSV(string fileName, bool validIecIdentifiers)
        {
			var tagExporter = new TagExporter(_driverManager, _app, this)
			{
				OnSuccess = (string filePath) =>
				{
					Console.Write($"File {Path.GetFileName(filePath)} created successfully.");
				},
				OnError = (string error) =>
				{
					Console.WriteError(error);
				},
				ValidIecIdentifiers = validIecIdentifiers
			};
			tagExporter.AllTagsToCSV(fileName);
		}

		/// <summary>
		/// The value is stored in every context but applied to the physics world only in run
		/// context.
		/// </summary>
		public bool Paused
		{
			get
			{
				return _paused;
			}
			set
			{
				_paused = value;
				if (_contextMediator.Current == Contexts.Run)
				{
					this.PauseScene(value);
				}
			}
		}

		/// <summary>
		/// Like Paused, this is stored always and pushed to the physics world only in run context.
		/// </summary>
		public bool ApplyTimeScale
		{
			get
			{
				return _timeScaleApplied;
			}
			set
			{
				_timeScaleApplied = value;
				if (_contextMediator.Current == Contexts.Run)
				{
					this.SetApplyTimeScale(value);
				}
			}
		}

		/// <summary>
		/// Parses the file, selects the element named by App.XmlRootElement, and lets each
		/// component deserialize it. On failure, CurrentSceneInfo keeps its earlier value (null
		/// after New) and OnLoadFailed fires; exceptions are also written to the console. On
		/// success the scene becomes current, and run mode starts one frame later if StartInRunMode
		/// is set.
		/// </summary>
		private void ExecuteLoad(SavedScene.Info savedScene)
        {
            try
            {
				var xmlDoc = LoadXmlFromFile(savedScene.Path);
				var node = xmlDoc.SelectSingleNode(_app.XmlRootElement);

				_sw.Reset();
				_sw.Start();

				var success = LoadSavedSceneData(node);

				_sw.Stop();

				if (!success)
                {
					OnLoadFailed?.Invoke(this, Localization.Format("$SCENE_LoadFailed_Message", savedScene.Name));
					return;
                }

				Debug.Log($"Load successful ({_sw.Elapsed.TotalSeconds} s)");

				CurrentSceneInfo = savedScene;
				if (StartInRunMode)
				{
					StartCoroutine(StartInRunModeCoroutine());
				}
			}
            catch (Exception e)
            {
				var error = $"Failed to open {savedScene.Name}. Exception: {e}";
				Debug.Log(error);
				Console.WriteError(error);
				OnLoadFailed?.Invoke(this, Localization.Format("$SCENE_LoadFailed_Message", savedScene.Name));
			}
        }

		/// <summary>
		/// The StreamReader detects encoding from a byte order mark, which matches the UTF-8 BOM
		/// that XmlSettings writes.
		/// </summary>
		private XmlDocument LoadXmlFromFile(string path)
        {
			XmlDocument doc = new XmlDocument();
			using (StreamReader reader = new StreamReader(path, true))
			{
				doc.Load(reader);
			}
			return doc;
		}

		/// <summary>
		/// A null node, for example from a root element name other than App.XmlRootElement, fails
		/// the load. The non-short-circuit &amp; makes all four components deserialize even after
		/// one fails. If only the camera returns false, the others still load and the result is
		/// false.
		/// </summary>
		private bool LoadSavedSceneData(XmlNode sceneNode)
		{
			bool success = true;

			if (sceneNode == null)
            {
				return false;
            }

			// Scene version
			System.Version sceneVersion = new System.Version(sceneNode.Attributes["Version"].Value);

			success = success
				& _cameraManager.Deserialize(sceneNode)
				& _editContext.Deserialize(sceneNode, sceneVersion)
				& _instructor.Deserialize(sceneNode)
				& _driverManager.Deserialize(sceneNode, sceneVersion);

			return success;
		}

		/// <summary>
		/// Body-only form used for change detection: no root element, camera, description or
		/// screenshot.
		/// </summary>
		private void Serialize(StreamWriter writer)
        {
			Serialize(writer, false, SavedScene.Type.MySavedScene, null);
		}

		/// <summary>
		/// With writeInfo, the output is a full saved file. It has a root element with type,
		/// timestamp, version and an empty GUID, then the description, camera, component sections
		/// and a screenshot. Without it, only the edit context, instructor and driver sections are
		/// written. ConformanceLevel.Auto accepts that as a fragment with several top-level
		/// elements.
		/// </summary>
		private void Serialize(StreamWriter writer, bool writeInfo, SavedScene.Type type, string description)
        {
			using (XmlWriter xmlWriter = XmlWriter.Create(writer, XmlSettings))
			{
				if (writeInfo)
				{
					xmlWriter.WriteStartElement(_app.XmlRootElement);

					xmlWriter.WriteAttributeString("Type", type.ToString());
					XmlUtils.WriteDateTimeAttributes(xmlWriter, DateTime.Now);
					xmlWriter.WriteAttributeString("Version", _app.Version);
					xmlWriter.WriteAttributeString("GUID", Guid.Empty.ToString());

					// Description
					xmlWriter.WriteStartElement("Description");
					{
						xmlWriter.WriteAttributeString("Data", description);
					}
					xmlWriter.WriteEndElement();

					_cameraManager.Serialize(xmlWriter);
				}

				_editContext.Serialize(xmlWriter);
				_instructor.Serialize(xmlWriter);
				_driverManager.Serialize(xmlWriter);

				// Screenshot
				if (writeInfo)
				{
					xmlWriter.WriteStartElement("Screenshot");
					{
						// The Base64 screenshot taken at save time is what GetSavedSceneScreenshot
						// reads back.
						xmlWriter.WriteAttributeString("Data", Convert.ToBase64String(_cameraManager.TakeScreenshot(true)));
					}
					xmlWriter.WriteEndElement();

					// Closes the root element opened at the start of the writeInfo branch.
					xmlWriter.WriteEndElement();
				}

				// Flush
				xmlWriter.Flush();
			}
		}

		/// <summary>
		/// UTF-8 with a byte order mark, no XML declaration and a two-space indent. Saving and both
		/// change-detection serializers share these settings, so the byte comparison sees the same
		/// formatting on each side.
		/// </summary>
		private static readonly XmlWriterSettings XmlSettings = new XmlWriterSettings
		{
			Encoding = new UTF8Encoding(true),
			OmitXmlDeclaration = true,
			Indent = true,
			IndentChars = "  ",
			NewLineOnAttributes = false,
			ConformanceLevel = ConformanceLevel.Auto
		};

		/// <summary>
		/// Returns false (unchanged) when the license is invalid. Otherwise it compares the live
		/// scene body with the saved file stripped of ignored nodes. If there is no current file,
		/// or it no longer exists, _nonSavedSceneData is the baseline instead.
		/// </summary>
		public bool CheckSceneChanged()
        {
			if (!_license.Data.Valid || !Application.genuine)
            {
				return false;
            }

			var thisSceneData = GetCurrentSceneData();
			var savedSceneData = CurrentSceneInfo != null && File.Exists(CurrentSceneInfo.Value.Path) ? GetSceneData(LoadXmlFromFile(CurrentSceneInfo.Value.Path)) : _nonSavedSceneData;
			var dataEqual = ArraysEqual(thisSceneData, savedSceneData);
			
			return !dataEqual;
        }

		/// <summary>
		/// The lengths are compared first, and &amp;&amp; short-circuits, so MemCmp only runs on
		/// equal-length arrays.
		/// </summary>
		static unsafe bool ArraysEqual(byte[] a, byte[] b)
		{
			fixed (byte* aPtr = a)
			fixed (byte* bPtr = b)
				return a.Length == b.Length && UnsafeUtility.MemCmp(aPtr, bPtr, a.Length) == 0;
		}

		/// <summary>
		/// The StreamWriter uses the same encoding as XmlSettings. ToArray is read while the writer
		/// is still open, after Serialize's XmlWriter has flushed.
		/// </summary>
		private byte[] GetCurrentSceneData()
        {
			using (var ms = new MemoryStream())
            {
				using (var writer = new StreamWriter(ms, XmlSettings.Encoding))
                {
					Serialize(writer);
					return ms.ToArray();
				}
			}
		}

		/// <summary>
		/// Removes each ignored node from under the root, then writes the children of the document
		/// element without its own tag. The bytes then line up with the body-only output of
		/// GetCurrentSceneData.
		/// </summary>
		private byte[] GetSceneData(XmlDocument doc)
        {
			using (MemoryStream ms = new MemoryStream())
			{
				using (XmlWriter writer = XmlWriter.Create(ms, XmlSettings))
				{
					XmlNode root = doc.SelectSingleNode(_app.XmlRootElement);
					// Delete ignored nodes
					foreach (string ignoreNodeName in IgnoredNodesOnChangeCheck)
                    {
						XmlNode node = root.SelectSingleNode(ignoreNodeName);
						node.ParentNode.RemoveChild(node);
					}
					
					// Write all, excluding root
					doc.SelectSingleNode("//*").WriteContentTo(writer);
					writer.Flush();
					return ms.ToArray();
				}
			}
		}

        /// <summary>
        /// Root children removed before comparison. The body-only serialization never writes them,
        /// so dropping them here keeps both sides alike.
        /// </summary>
        private static readonly string[] IgnoredNodesOnChangeCheck = new string[]
        {
			"Screenshot",
			"Camera",
			"Description"
        };

        /// <summary>
        /// Started by ExecuteLoad only when StartInRunMode is set.
        /// </summary>
        private IEnumerator StartInRunModeCoroutine()
		{
			// Wait for next update to ensure all instructions are initialized
			yield return null;
			_contextMediator.SetRunContext();
		}
	}
}
