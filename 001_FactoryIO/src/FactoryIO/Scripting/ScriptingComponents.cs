/*
 * Exposes parts of the running application to the Python scripting layer through proxy classes,
 * each wrapping one engine object passed in at construction (or, for physics, the shared dynamics
 * world singleton). Getters and setters forward to the wrapped object, and some add checks or
 * limits on the way: save-overwrite confirmation, value clamping, case-insensitive name lookups
 * and a revertible resolution change. Public members are the script-facing surface, while internal
 * members serve host-side code, often as variants that skip console feedback. Several proxies
 * offer paired register/unregister methods that attach the same delegate to engine events, and the
 * unregister side tolerates a wrapped object that is already null.
 */
using System;
using System.Collections.Generic;
using CloudLicensing;
using System.Linq;
using System.IO;
using FidelityFX;
using IronPython.Runtime;
using Microsoft.CSharp;
using Microsoft.Scripting;
using Microsoft.Scripting.Hosting;
using UnityEngine;
using Random = UnityEngine.Random;

namespace FactoryIO.Scripting
{
    /// <summary>
    /// Wraps an Instructor so scripts can lock or unlock the scene and read the lock settings.
    /// </summary>
    public class InstructorProxy
    {
        private Instructor _instructor;

        internal InstructorProxy(Instructor instructor)
        {
            _instructor = instructor;
        }

        /// <summary>
        /// Host-side lock with the same arguments as lock_scene but without the console message.
        /// </summary>
        internal void int_lock_scene(
            string password,
            bool lock_current_parts,
            bool run_mode_only,
            bool hide_failures
        )
        {
            _instructor.Lock(
                password,
                lock_current_parts,
                run_mode_only,
                hide_failures
            );
        }

        /// <summary>
        /// Returns the unlock result to the caller instead of printing it, unlike unlock_scene.
        /// </summary>
        internal bool int_unlock_scene(string password)
        {
            return _instructor.TryUnlock(password);
        }

        public void lock_scene(
            string password,
            bool lock_current_parts,
            bool run_mode_only,
            bool hide_failures
        )
        {
            // Lock returns nothing, so the "Scene locked" line below is written after every call,
            // whatever the arguments.
            _instructor.Lock(
                password,
                lock_current_parts,
                run_mode_only,
                hide_failures
            );

            _instructor.Console.Write("Scene locked");
        }

        public void unlock_scene(string password)
        {
            bool unlocked;
            // TryUnlock decides success; this method only reports it on the instructor console.
            unlocked = _instructor.TryUnlock(password);

            if (unlocked)
            {
                _instructor.Console.Write("Scene unlocked");
            }
            else
            {
                _instructor.Console.Write("Wrong password");
            }
        }

        public bool is_locked
        {
            get { return _instructor.IsLocked; }
        }

        internal bool lock_current_parts
        {
            get { return _instructor.LockCurrentParts; }
        }

        internal bool run_mode_only
        {
            get { return _instructor.RunModeOnly; }
        }

        internal bool run_mode_only_on_save
        {
            get { return _instructor.RunModeOnlyOnSave; }
        }

        internal bool hide_failures
        {
            get { return _instructor.HideFailures; }
        }

        internal string password
        {
            get { return _instructor.Password; }
        }
    }

    /// <summary>
    /// Exposes license state and driver unlock flags from a License object; most members are
    /// internal reads for host code, and only print_ids, log_enabled and share_code are public.
    /// </summary>
    public class LicenseProxy
    {
        private License _license;

        internal LicenseProxy(License license)
        {
            _license = license;
        }

        /// <summary>
        /// The delegate is added to LicenseChanged as given; adding the same delegate twice
        /// subscribes it twice under normal C# event rules.
        /// </summary>
        internal void register_on_license_changed(EventHandler<LicenseEventArgs> del)
        {
            _license.LicenseChanged += del;
        }

        internal void unregister_on_license_changed(EventHandler<LicenseEventArgs> del)
        {
            // The boolean conversion of _license gates the removal, so unregistering after the
            // license object has gone falsy does nothing.
            if (_license)
            {
                _license.LicenseChanged -= del;
            }
        }

        internal bool has_license
        {
            // Both must hold: the license data must be valid and Unity must report the application
            // as genuine, which fails for a player build altered after it was built.
            get { return _license.Data.Valid && Application.genuine; }
        }

        internal bool is_trial
        {
            // Compares against the Trial enum value only; any other license type reads as false.
            get { return (_license.Data.Type == LicenseData.LicenseType.Trial); }
        }

        internal int expiration_days
        {
            get { return _license.Data.ExpirationDays; }
        }

        /// <summary>
        /// Returns the enum name of the license type as text, so scripts see the member name rather
        /// than a number.
        /// </summary>
        internal string lic_type
        {
            get { return _license.Data.Type.ToString(); }
        }

        internal string edition
        {
            get { return _license.Data.EditionLabel; }
        }

        internal bool hide_locked_drivers
        {
            get { return _license.Data.HideLockedDrivers; }
        }

        internal bool lic_open_driver
        {
            // Each lic_* property below returns one unlock flag straight from the License, with no
            // extra check against has_license.
            get { return _license.OpenDriverUnlocked; }
        }

        internal bool lic_advantech_4750_driver
        {
            get { return _license.Advantech4750DriverUnlocked; }
        }

        internal bool lic_advantech_4704_driver
        {
            get { return _license.Advantech4704DriverUnlocked; }
        }

        internal bool lic_automgen_driver
        {
            get { return _license.AutomgenDriverUnlocked; }
        }

        internal bool lic_controlio_driver
        {
            get { return _license.ControlIODriverUnlocked; }
        }

        internal bool lic_dorrerix_driver
        {
            get { return _license.DORRERIXDriverUnlocked; }

        }

        internal bool lic_modbustcp_client_driver
        {
            get { return _license.ModbusTCPClientDriverUnlocked; }
        }

        internal bool lic_modbustcp_server_driver
        {
            get { return _license.ModbusTCPServerDriverUnlocked; }
        }

        internal bool lic_siemens_logo_tcp_driver
        {
            get { return _license.SiemensLOGOTCPUnlocked; }
        }

        internal bool lic_siemens_s7300_tcp_driver
        {
            get { return _license.SiemensS7300TCPUnlocked; }
        }

        internal bool lic_siemens_s7400_tcp_driver
        {
            get { return _license.SiemensS7400TCPUnlocked; }
        }

        internal bool lic_siemens_s7300_s7400_tcp_driver
        {
            get { return _license.SiemensS7300S7400TCPUnlocked; }
        }

        internal bool lic_siemens_s71200_tcp_driver
        {
            get { return _license.SiemensS71200TCPUnlocked; }
        }

        internal bool lic_siemens_s71500_tcp_driver
        {
            get { return _license.SiemensS71500TCPUnlocked; }
        }

        internal bool lic_siemens_s7plcsim_driver
        {
            get { return _license.SiemensS7PLCSIMUnlocked; }
        }

        internal bool lic_opc_clientda_driver
        {
            get { return _license.OPCClientDAUnlocked; }
        }

        internal bool lic_allenbradley_logix5000_driver
        {
            get { return _license.AllenBradleyLogix5000Unlocked; }

        }

        internal bool lic_allenbradley_micro800_driver
        {
            get { return _license.AllenBradleyMicro800Unlocked; }

        }

        internal bool lic_allenbradley_micrologix_driver
        {
            get { return _license.AllenBradleyMicroLogixUnlocked; }

        }
        internal bool lic_allenbradley_slc5_driver
        {
            get { return _license.AllenBradleySLC5Unlocked; }
        }

        public void print_ids()
        {
            // CLICStandalone is cast to CLIC to reach HostId, so the system host ID line is
            // written before any null check on the license.
            _license.Console.Write("System host ID: " + ((CLIC)_license.CLICStandalone).HostId);
            // Standalone license details are printed only when a standalone license is present.
            if (_license.CLICStandalone.License != null)
            {
                _license.Console.Write("License ID: " + _license.CLICStandalone.License.Id);
                _license.Console.Write("License host ID: " + _license.CLICStandalone.License.HostId);
                _license.Console.Write("License local ID: " + _license.CLICStandalone.License.LocalId);
            }

            // The floating license block also uses the "License ID: " label, so with both licenses
            // present two lines carry that label.
            if (_license.CLICFloating.License != null)
            {
                _license.Console.Write("License ID: " + _license.CLICFloating.License.Id);
            }
        }

        /// <summary>
        /// Read and write go straight to the License; no validation happens here.
        /// </summary>
        public bool log_enabled
        {
            get { return _license.LogEnabled; }
            set { _license.LogEnabled = value; }
        }

        public string share_code
        {
            get { return _license.ShareCode; }
            set { _license.ShareCode = value; }
        }

    }

    /// <summary>
    /// Lets scripts read or change the UI language and lets host code follow language changes.
    /// </summary>
    public class LocalizationProxy
    {
        private LocalizationManager _localization;

        internal LocalizationProxy(LocalizationManager localization)
        {
            _localization = localization;
        }

        /// <summary>
        /// The setter goes through SetLanguage rather than a field, so any work SetLanguage does
        /// runs on every script assignment.
        /// </summary>
        public string language
        {
            get { return _localization.CurrentLanguage; }
            set { _localization.SetLanguage(value); }
        }

        public void set_default()
        {
            // The value passed to SetLanguage is the bare language code.
            language = LocalizationManager.DefaultLanguage;
        }

        internal void register_in_language_changed(LanguageChangeHandler del)
        {
            _localization.LanguageChanged += del;
        }

        /// <summary>
        /// Guarded by the manager's boolean conversion so teardown order does not matter to
        /// callers.
        /// </summary>
        internal void unregister_from_language_changed(LanguageChangeHandler del)
        {
            if (_localization)
            {
                _localization.LanguageChanged -= del;
            }
        }

    }

    /// <summary>
    /// Holds no state; each member reads or writes the current BtDiscreteDynamicsWorld.Instance at
    /// the moment of the call.
    /// </summary>
    public class PhysicsProxy
    {
        internal PhysicsProxy()
        {
        }

        /// <summary>
        /// Unlike time_scale on SceneProxy, none of these setters clamp, so any value a script
        /// assigns reaches the dynamics world unchanged.
        /// </summary>
        public float timestep
        {
            get { return BtDiscreteDynamicsWorld.Instance.TimeStep; }
            set { BtDiscreteDynamicsWorld.Instance.TimeStep = value; }
        }

        public int max_substeps
        {
            get { return BtDiscreteDynamicsWorld.Instance.MaxSubSteps; }
            set { BtDiscreteDynamicsWorld.Instance.MaxSubSteps = value; }
        }

        public int solver_iterations
        {
            get { return BtDiscreteDynamicsWorld.Instance.World.SolverInfo.NumIterations; }
            set { BtDiscreteDynamicsWorld.Instance.World.SolverInfo.NumIterations = value; }
        }
    }

    /// <summary>
    /// Scene facade for scripts and host code covering save/load, context switching, undo/redo, tag
    /// export and scene settings. The two cached fields carry a pending overwrite between save()
    /// and confirm().
    /// </summary>
    public class SceneProxy
    {
        private Scene _scene;
        private UI _ui;
        private ContextMediator _contextMediator;
        private EditContext _editContext;
        private string _cachedSaveName;
        private string _cachedSaveDescription;

        /// <summary>
        /// ContextMediator, EditContext and UI are taken with GetComponent from the scene's own
        /// object, so the proxy relies on them sitting alongside the Scene component.
        /// </summary>
        internal SceneProxy(Scene scene)
        {
            _scene = scene;
            _contextMediator = scene.GetComponent<ContextMediator>();
            _editContext = scene.GetComponent<EditContext>();
            _ui = scene.GetComponent<UI>();
        }

        internal void clear()
        {
            // Replaces the current scene with a new empty one through Scene.New.
            _scene.New();
        }

        // MyScenes
        internal void execute_save(string name, string description)
        {
            // Save reports false when it refuses, and that case is logged as a license
            // restriction; results go to the Unity log, not the in-app console.
            bool saveSuccessful = _scene.Save(name, description, SavedScene.Type.MySavedScene);
            Debug.Log(saveSuccessful ? "Save successful" : "Saving is not allowed without a valid license");
        }

        /// <summary>
        /// First half of a two-step save: a new name saves at once, while an existing name only
        /// records the request and waits for confirm().
        /// </summary>
        internal void save(string name, string description)
        {
            // check for overwrite
            if (!_scene.MyScenes.Contains(name.ToLower()))
            {
                execute_save(name, description);
                // Clearing the cache on a direct save stops a later confirm() from replaying an
                // older pending overwrite.
                _cachedSaveName = string.Empty;
                _cachedSaveDescription = string.Empty;
            }
            // asks for overwrite confirmation
            else
            {
                // The original casing is kept for the eventual save; only the lookup above
                // lowercases.
                _cachedSaveName = name;
                _cachedSaveDescription = description;
                Debug.Log("A scene named " + name + " already exists, call scene.confirm() to proceed");
            }
        }

        internal bool check_changes()
        {
            return _scene.CheckSceneChanged();
        }

        /// <summary>
        /// Second half of the save protocol: writes the pending name and description recorded by
        /// save(), then clears the pending name so a second confirm() logs "No save to confirm".
        /// </summary>
        internal void confirm()
        {
            if (_cachedSaveName != string.Empty)
            {
                execute_save(_cachedSaveName, _cachedSaveDescription);
                _cachedSaveName = string.Empty;
            }
            else
            {
                Debug.Log("No save to confirm");
            }
        }

        internal void load(string name)
        {
            load(name, false);
        }

        internal void load(string name, bool preBuilt)
        {
            // Both the Contains check and the indexer use the lowercased name, so the collections
            // are looked up in lower case.
            name = name.ToLower();
            // preBuilt selects the built-in collection, otherwise the user's MyScenes; the
            // one-argument overload always picks MyScenes.
            var sceneCollection = preBuilt ? _scene.PreBuiltScenes : _scene.MyScenes;
            if (sceneCollection.Contains(name))
            {
                _scene.Load(sceneCollection[name]);
                Debug.Log("Load successful");
            }
            else
            {
                Debug.Log("Scene does not exist");
            }
        }

        /// <summary>
        /// Loads from an Info value directly, skipping the name lookup and its logging.
        /// </summary>
        internal void load(SavedScene.Info scene)
        {
            _scene.Load(scene);
        }

        internal void delete(string name)
        {
            // The presence check lowercases the name, while Delete receives it as passed in.
            if (_scene.MyScenes.Contains(name.ToLower()))
            {
                _scene.MyScenes.Delete(name);
                Debug.Log("Delete successful");
            }
            else
            {
                Debug.Log("Scene does not exist");
            }
        }

        internal bool exists(string name)
        {
            return _scene.MyScenes.Contains(name);
        }

        /// <summary>
        /// Drops every handler on Scene.OnSave by assigning null, not just one delegate.
        /// </summary>
        internal void clear_on_save()
        {
            _scene.OnSave = null;
        }

        internal void reset()
        {
            _scene.Reset();
        }

        internal SavedScene.Info? get_current_scene_info()
        {
            return _scene.CurrentSceneInfo;
        }

        internal SavedScene.Info[] get_prebuilt_scenes()
        {
            // ToArray returns a snapshot; later changes to the collection are not reflected in the
            // returned array.
            return _scene.PreBuiltScenes.Infos.ToArray();
        }

        internal SavedScene.Info[] get_my_scenes()
        {
            return _scene.MyScenes.Infos.ToArray();
        }

        internal byte[] get_scene_screenshot(SavedScene.Info savedScene)
        {
            return _scene.GetSavedSceneScreenshot(savedScene);
        }

        /// <summary>
        /// Compares folders rather than full paths. The trailing separator makes GetDirectoryName
        /// return the MyScenes folder itself instead of its parent.
        /// </summary>
        internal bool is_scene_in_myscenes(SavedScene.Info savedScene)
        {
            var sceneFolder = Path.GetDirectoryName(savedScene.Path);
            var myScenesFolder = Path.GetDirectoryName(_scene.MyScenes.Path + Path.DirectorySeparatorChar);
            // Because the comparison ignores case, folders that differ only in letter case match;
            // a scene stored in a subfolder of MyScenes yields that subfolder and does not match.
            return string.Equals(sceneFolder, myScenesFolder, StringComparison.OrdinalIgnoreCase);
        }


        // internal Scene
        internal Contexts current_context
        {
            // Reports which context the mediator is in; undo and redo below check this value.
            get { return _contextMediator.Current; }
        }

        /// <summary>
        /// Toggles between run and edit through the mediator; switch_edit and switch_run set a
        /// fixed context instead.
        /// </summary>
        internal void switch_run_edit()
        {
            _contextMediator.SwitchRunEditContext();
        }

        internal void switch_edit()
        {
            _contextMediator.SetEditContext();
        }

        internal void switch_run()
        {
            _contextMediator.SetRunContext();
        }

        internal void register_in_current_savedscene_changed(Action<Scene> del)
        {
            _scene.CurrentSavedSceneChanged += del;
        }

        internal void unregister_from_current_savedscene_changed(Action<Scene> del)
        {
            if (_scene)
            {
                _scene.CurrentSavedSceneChanged -= del;
            }
        }

        /// <summary>
        /// The same delegate is attached to both collections, so it fires when either MyScenes or
        /// PreBuiltScenes changes, and both must be detached together.
        /// </summary>
        internal void register_in_savescenes_list_changed(Action del)
        {
            _scene.MyScenes.Changed += del;
            _scene.PreBuiltScenes.Changed += del;
        }

        internal void unregister_from_savescenes_list_changed(Action del)
        {
            // An explicit null test guards here, and when _scene is null neither collection is
            // touched.
            if (_scene == null)
            {
                return;
            }

            _scene.MyScenes.Changed -= del;
            _scene.PreBuiltScenes.Changed -= del;
        }

        /// <summary>
        /// Undo and redo act only in the Edit context; in any other context the call silently does
        /// nothing.
        /// </summary>
        internal void undo()
        {
            if (_contextMediator.Current == Contexts.Edit)
            {
                _editContext.CommandHolder.Undo();
            }
        }

        internal void redo()
        {
            if (_contextMediator.Current == Contexts.Edit)
            {
                _editContext.CommandHolder.Redo();
            }
        }

        internal bool pause
        {
            get { return _scene.Paused; }
            set { _scene.Paused = value; }
        }

        /// <summary>
        /// Straight pass-through to Scene.ApplyTimeScale; the actual scale value lives on the
        /// dynamics world, see time_scale.
        /// </summary>
        internal bool apply_time_scale
        {
            get { return _scene.ApplyTimeScale; }
            set { _scene.ApplyTimeScale = value; }
        }

        /// <summary>
        /// Assigning replaces any existing OnSave delegate rather than adding to it.
        /// </summary>
        internal Action on_save
        {
            get { return _scene.OnSave; }
            set { _scene.OnSave = value; }
        }

        public void load_from_path(string scene_path)
        {
            // With unsaved changes the load is deferred: the UI asks for confirmation and the
            // lambda runs Scene.Load only if the user agrees.
            if (check_changes())
            {
                _ui.ConfirmUnsavedScene(() => _scene.Load(scene_path));
            }
            else
            {
                _scene.Load(scene_path);
            }
        }

        public void print_saves()
        {
            // Pairing Infos with an ascending integer range gives each entry its index from 0; Zip
            // stops at the shorter sequence, so the range never limits the output.
            foreach (var (i, s) in Enumerable.Range(0, int.MaxValue).Zip(_scene.MyScenes.Infos, (i,s)=>(i,s)))
            {
                // The {0,4} field right-aligns the index to width four, so the fourth entry prints
                // as "   3: (date) name".
                _scene.Console.Write(string.Format("{0,4}: ({1}) {2}", i, s.Date, s.Name));
            }
        }

        public void capture_screenshot(string filename, bool hide_console)
        {
            // This overload passes a size of 1 to CaptureScreenshot; use the other overload to
            // choose another value.
            _scene.CaptureScreenshot(filename, hide_console, 1);
        }

        public void capture_screenshot(string filename, int size, bool hide_console)
        {
            _scene.CaptureScreenshot(filename, hide_console, size);
        }

        public void start_tag_export(float interval)
        {
            // Passes a null file name, leaving the choice of file to Scene.StartTagExport.
            _scene.StartTagExport(null, interval);
        }

        public void start_tag_export(string fileName, float interval)
        {
            _scene.StartTagExport(fileName, interval);
        }

        public void stop_tag_export()
        {
            _scene.StopTagExport();
        }

        /// <summary>
        /// Both export methods default to a null file name and no identifier rewriting, forwarding
        /// the arguments unchanged.
        /// </summary>
        public void export_tags(string file_name = null, bool valid_iec_identifiers = false)
        {
            _scene.ExportTags(file_name, valid_iec_identifiers);
        }

        public void export_tags_csv(string file_name = null, bool valid_iec_identifiers = false)
        {
            _scene.ExportTagsCSV(file_name, valid_iec_identifiers);
        }

        public float time_scale
        {
            get { return BtDiscreteDynamicsWorld.Instance.TimeScale; }
            // Clamped to 0.1–20 before it reaches the world: 25 becomes 20 and 0 becomes 0.1.
            set { BtDiscreteDynamicsWorld.Instance.TimeScale = Mathf.Clamp(value, 0.1f, 20.0f); }
        }

        public bool debug_sensor_range
        {
            get { return _scene.DebugSensorRange; }
            set { _scene.DebugSensorRange = value; }
        }

        public bool debug_emitter_remover
        {
            get { return _scene.DebugEmitterRemover; }
            set { _scene.DebugEmitterRemover = value; }
        }

        /// <summary>
        /// Read-only default location, separate from my_scenes_path, which can be changed.
        /// </summary>
        internal string default_my_scenes_path
        {
            get { return _scene.DefaultMyScenesPath; }
        }

        public string my_scenes_path
        {
            get { return _scene.MyScenes.Path; }
            // Setting the path goes to the MyScenes collection itself; is_scene_in_myscenes and
            // the overwrite check both follow this value.
            set { _scene.MyScenes.Path = value; }
        }

        public bool start_in_run_mode
        {
            get { return _scene.StartInRunMode; }
            set { _scene.StartInRunMode = value; }
        }

        public int max_item_count
        {
            get { return _scene.MaxItemCount; }
            // Clamped to 100–2000, so 50 is stored as 100 and 5000 as 2000.
            set { _scene.MaxItemCount = Mathf.Clamp(value, 100, 2000); }
        }

        public int current_item_count
        {
            get { return _scene.CurrentItemCount; }
        }

    }

    /// <summary>
    /// Gives scripts a reset and a visibility toggle for the statistics display.
    /// </summary>
    public class StatsProxy
    {
        private Stats _stats;

        internal StatsProxy(Stats stats)
        {
            _stats = stats;
        }

        public void reset()
        {
            _stats.Reset();
        }

        public bool visible
        {
            get { return _stats.Visible; }
            set { _stats.Visible = value; }
        }

    }

    /// <summary>
    /// Thin pass-through from scripts and host code to the UI: quick tags, context menu, feed,
    /// updater, edit grid and visibility flags.
    /// </summary>
    public class UIProxy
    {
        private readonly UI _ui;

        internal UIProxy(UI ui)
        {
            _ui = ui;
        }

        internal void add_all_quick_tags()
        {
            _ui.AddAllQuickTags();
        }

        internal void clear_quick_tags()
        {
            _ui.ClearQuickTags();
        }

        internal void show_last_driver_message()
        {
            _ui.ShowLastDriverMessage();
        }

        // Context menu
        internal void show_context_menu()
        {
            _ui.SetContextMenuVisibility(true);
        }

        internal void hide_context_menu()
        {
            _ui.SetContextMenuVisibility(false);
        }

        // FeedWindow
        internal void update_feed()
        {
            _ui.UpdateFeed();
        }

        internal bool feed_successfully_retrieved
        {
            get { return _ui.FeedSuccessfullyRetrieved; }
        }

        /// <summary>
        /// The updater members below go through _ui.Updater on every call, so they act on whatever
        /// updater the UI holds at that moment.
        /// </summary>
        internal void download_update_installer(Uri uri)
        {
            _ui.Updater.DownloadUpdate(uri);
        }

        internal void cancel_update_download()
        {
            _ui.Updater.CancelDownload();
        }


        internal bool updater_is_downloading
        {
            get { return _ui.Updater.IsDownloading; }
        }

        internal bool updater_ready_to_install
        {
            get { return _ui.Updater.UpdateReadyToInstall; }
        }

        internal void run_update_installer()
        {
            _ui.Updater.InstallUpdate();
        }

        internal bool window_opened
        {
            get { return _ui.WindowOpened; }
        }

        // DriversWindow
        internal void driverwindow_visualize_changed()
        {
            _ui.DriversWindowVisualizeChanged();
        }

        // EditContext
        internal void show_edit_grid(float target_height)
        {
            // target_height is forwarded unchanged to the UI's grid display.
            _ui.ShowEditContextGrid(target_height);
        }

        internal void hide_edit_grid()
        {
            _ui.HideContextGrid();
        }

        internal void add_edit_place_command(string prefab_name)
        {
            _ui.AddEditPlaceCommand(prefab_name);
        }

        internal void add_clear_selection_command()
        {
            _ui.AddClearSelectionCommand();
        }

        internal Vector3 get_camera_target()
        {
            return _ui.GetCameraTarget();
        }

        internal List<GameObject> get_edit_prefab_list()
        {
            return _ui.GetEditContextPrefabList();
        }

        internal bool camera_position_list_visible
        {
            get { return _ui.CameraPositionListVisible; }
            set { _ui.CameraPositionListVisible = value; }
        }

        internal bool palette_visible
        {
            get { return _ui.PaletteVisible; }
            set { _ui.PaletteVisible = value; }
        }

        internal bool welcome_window_needs_attention
        {
            get { return _ui.WelcomeWindowNeedsAttention; }
            set { _ui.WelcomeWindowNeedsAttention = value; }
        }

        public bool show_camera_navigation
        {
            get { return _ui.CameraNavigationVisible; }
            set { _ui.CameraNavigationVisible = value; }
        }

        public bool show_sensors
        {
            get { return _ui.SensorTagsVisible; }
            set { _ui.SensorTagsVisible = value; }
        }

        public bool show_actuators
        {
            get { return _ui.ActuatorTagsVisible; }
            set { _ui.ActuatorTagsVisible = value; }
        }

        public bool show_addresses
        {
            get { return _ui.TagsAddressVisible; }
            set { _ui.TagsAddressVisible = value; }
        }

        public bool show_welcome_window
        {
            get { return _ui.ShowWelcomeWindowAtStartup; }
            set { _ui.ShowWelcomeWindowAtStartup = value; }
        }

        public string scene_list_order_by
        {

            get { return _ui.OrderSceneListBy.ToString(); }
            set
            {
                // Parsing ignores case, and .NET also accepts a numeric string here as the
                // underlying enum value.
                if (Enum.TryParse(value, true, out UI.OrderCriteria e))
                {
                    // An unrecognized name leaves the order unchanged and reports nothing back to
                    // the script.
                    _ui.OrderSceneListBy = e;
                }
            }

        }

        public bool scene_list_reverse_order
        {
            get { return _ui.ReverseSceneListOrder; }
            set { _ui.ReverseSceneListOrder = value; }
        }

        public bool enabled
        {
            get { return _ui.Enabled; }
            set { _ui.Enabled = value; }
        }
    }

    /// <summary>
    /// Exposes display and rendering settings to scripts and prints options to the console.
    /// Resolution and fullscreen changes go through an ActionReverter that the user must accept
    /// with keep().
    /// </summary>
    public class VideoProxy
    {
        private readonly Video _video;
        private readonly Console _console;
        /// <summary>
        /// The tuple holds a resolution and a fullscreen flag; resolution and fullscreen changes
        /// are applied together as one pair.
        /// </summary>
        private readonly ActionReverter<(Vector2Int, bool)> _resChanger;

        internal VideoProxy(Video video, global::Console console)
        {
            _video = video;
            _console = console;
            _resChanger = new ActionReverter<(Vector2Int, bool)>(video,
                (r) =>
                {
                    // Returning false when both values already match means no change is made, so
                    // assigning the current settings changes nothing.
                    if (_video.Resolution == r.Item1 && _video.Fullscreen == r.Item2)
                    {
                        return false;
                    }

                    _video.Resolution = r.Item1;
                    _video.Fullscreen = r.Item2;

                    return true;
                }
            );
            // Per these console messages, a change starts a countdown that the user stops by
            // calling video.keep().
            _resChanger.RevertCountdownStarted += () =>
            {
                _console.Write("Resolution changed. Accept current settings with 'video.keep()'.");
            };
            _resChanger.RevertSecondsRemaining += (t) =>
            {
                _console.Write($"Reverting changes in {t}s.");
            };

        }


        public void print_supported_resolutions()
        {
            foreach (var e in _video.Resolutions)
            {
                _console.Write(e.ToString());
            }
        }

        public void print_available_qualities()
        {
            foreach (var e in QualitySettings.names)
            {
                _console.Write("'" + e + "'");
            }
        }

        public void print_fsr2_available_qualities()
        {
            foreach (var e in Video.Fsr2QualityNames)
            {
                _console.Write("'" + e + "'");
            }
        }

        public int aa
        {
            get { return _video.AntiAliasing; }
            set
            {
                // MSAA cannot be set while fsr2 is on; the request is refused with a console
                // message and the old value stays.
                if (fsr2)
                {
                    _console.Write("MSAA antialiasing not allowed while FSR2 is enabled.");
                }
                else
                {
                    _video.AntiAliasing = value;
                }
            }
        }

        public int target_fps
        {
            get { return _video.TargetFrameRate; }
            set { _video.TargetFrameRate = value; }
        }

        public PythonTuple resolution
        {
            get { return ScriptUtil.ToPy(_video.Resolution); }
            set
            {
                // The new resolution is paired with the current fullscreen flag, and the current
                // pair is passed as the second argument to Apply.
                _resChanger.Apply(((ScriptUtil.ToV2i(value), _video.Fullscreen)),
                        (_video.Resolution, _video.Fullscreen)
                );
            }
        }

        public bool fullscreen
        {
            get { return _video.Fullscreen; }
            set
            {
                // Mirrors the resolution setter: keeps the current resolution, changes only the
                // flag, and passes the present pair as the second argument.
                _resChanger.Apply((_video.Resolution, value),
                    (_video.Resolution, _video.Fullscreen)
                );
            }
        }

        /// <summary>
        /// Accepts the pending resolution or fullscreen change through the reverter.
        /// </summary>
        public void keep()
        {
            _resChanger.Keep();
        }

        public string quality
        {
            // Quality is stored as an index into QualitySettings.names, so the getter translates
            // it back to the level's name.
            get { return QualitySettings.names[_video.Quality]; }
            set
            {
                // The name match ignores case and culture-specific casing, so a name differing
                // only in case selects the same level; no match gives -1.
                int i = Array.FindIndex(QualitySettings.names, n => n.Equals(value, StringComparison.InvariantCultureIgnoreCase));
                if (i == -1)
                {
                    _console.Write("Not recognized. Get available qualities with 'print_available_qualities()': ");
                    return;
                }

                _video.Quality = i;
            }
        }

        public int vsync
        {
            get { return _video.VSync; }
            set { _video.VSync = value; }
        }

        public bool maximized
        {
            get { return _video.Maximized; }
            set { _video.Maximized = value; }
        }

        public PythonTuple position
        {
            // Position crosses the boundary as a Python tuple of two ints, converted by ScriptUtil
            // in each direction.
            get { return ScriptUtil.ToPy<int, int>(_video.Position); }

            set { _video.Position = ScriptUtil.ToCs<int, int>(value); }
        }

        public bool shadows
        {
            get { return _video.Shadows; }
            set { _video.Shadows = value; }
        }

        /// <summary>
        /// bloom and color_grading have only getters, so scripts can read them but not assign them.
        /// </summary>
        public bool bloom
        {
            get { return _video.Bloom; }
        }

        public bool color_grading
        {
            get { return _video.ColorGrading; }
        }

        public bool grain
        {
            get { return _video.Grain; }
            set { _video.Grain = value; }
        }

        public bool motion_blur
        {
            get { return _video.MotionBlur; }
            set { _video.MotionBlur = value; }
        }

        public bool ssao
        {
            get { return _video.SSAO; }
            set { _video.SSAO = value; }
        }

        public bool post_processing
        {
            get { return _video.PostProcessing; }
            set { _video.PostProcessing = value; }
        }

        public bool fsr2
        {
            get { return _video.Fsr2; }
            set { _video.Fsr2 = value; }
        }

        public string fsr2_quality
        {
            // The enum is cast to an index into Fsr2QualityNames, and the setter casts back, so
            // the names must stay in the same order as Fsr2.QualityMode.
            get { return Video.Fsr2QualityNames[(int)_video.Fsr2Quality]; }
            set
            {
                int i = Array.FindIndex(Video.Fsr2QualityNames,
                    n =>
                        n.Equals(value, StringComparison.InvariantCultureIgnoreCase)
                );
                if (i == -1)
                {
                    _console.Write(
                        "Not recognized. Get available fsr2 qualities with 'print_fsr2_available_qualities()': ");
                    return;
                }

                _video.Fsr2Quality = (Fsr2.QualityMode)i;
            }
        }

        public string background_color
        {
            // ToHtmlStringRGB leaves out alpha and the leading "#", so the result always has the
            // form "#RRGGBB".
            get { return "#" + ColorUtility.ToHtmlStringRGB(_video.BackgroundColor); }
            set
            {
                // Text that Unity cannot parse as an HTML color is ignored silently and the
                // background keeps its current color.
                if (ColorUtility.TryParseHtmlString(value, out var color))
                {
                    _video.BackgroundColor = color;
                }
            }
        }

        public bool draw_environment
        {
            get { return _video.DrawEnvironment; }
            set { _video.DrawEnvironment = value; }
        }

        public bool draw_selection_outlines
        {
            get { return _video.DrawSelectionOutlines; }
            set { _video.DrawSelectionOutlines = value; }
        }

        /// <summary>
        /// Writes the resolution directly, without the pairing and revert countdown that the
        /// resolution property uses.
        /// </summary>
        public void set_res(int width, int height)
        {
            _video.Resolution = new Vector2Int(width, height);
        }

        /// <summary>
        /// Takes a raw index into QualitySettings.names, unlike the quality property, which takes a
        /// level name.
        /// </summary>
        public void set_quality(int quality)
        {
            _video.Quality = quality;
        }

        /// <summary>
        /// Both scene resolution scale properties are write-only, and their setters do nothing with
        /// the value.
        /// </summary>
        public float scene_resolution_scale
        {
            set
            {
            }
        }

        public int scene_resolution_scale_aa
        {
            set
            {
            }
        }
    }

}
