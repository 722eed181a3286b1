using System;
using FactoryIO.Scripting;
using FactoryIO.Scripting.Web;
using UnityEngine;
using Input = FactoryIO.Scripting.Input;

/// <summary>
/// The main scene ("SandBox") as the engine's scene loader would have built it: the objects that the program's code
/// looks up, bare, with only the components and the named children that its Awake and Start calls find. No art, no
/// layout, no prefabs.
/// </summary>
public static class SandBox
{
    /// <summary>The program's identity, shared by the splash and the App component.</summary>
    public static readonly AppInfo AppInfo = CreateAppInfo();

    static AppInfo CreateAppInfo()
    {
        var info = ScriptableObject.CreateInstance<AppInfo>();
        info.Name = "Training Simulator";
        info.FolderName = "TrainingSimulator";
        info.FileExtension = "tsim";
        info.XmlRootElement = "Scene";
        info.Version = "2.5.6";
        info.PreviewLabel = string.Empty;
        return info;
    }

    /// <summary>
    /// Builds the scene. The engine stand-in wakes the scripts once the whole scene is in place, in the order they
    /// are added here, which is the order the code needs: the physics world first, App before Config and
    /// NotificationManager, DriverManager before UI and the parts, Scripting before Config, CameraManager before
    /// ContextMediator.
    /// </summary>
    public static void Build()
    {
        new GameObject("Physics").AddComponent<BtDiscreteDynamicsWorld>();

        GameObject scripting = new GameObject("Scripting") { tag = "Scripting" };
        scripting.AddComponent<App>().appInfo = AppInfo;
        scripting.AddComponent<Console>().resizeHandler = new Texture2D(16, 16);
        scripting.AddComponent<License>();
        scripting.AddComponent<LocalizationManager>();
        scripting.AddComponent<Scene>();
        scripting.AddComponent<Instructor>();
        scripting.AddComponent<Input>();
        scripting.AddComponent<CursorManager>();

        BuildDrivers();

        GameObject camera = new GameObject("Camera");
        GameObject main = Child(camera, "Main Camera");
        main.tag = "MainCamera";
        main.AddComponent<Camera>();
        CameraManager cameraManager = scripting.AddComponent<CameraManager>();
        cameraManager.cameraTransform = camera.transform;
        GameObject orbit = new GameObject("OrbitCamera");
        Child(orbit, "Orbit").AddComponent<MeshRenderer>();
        cameraManager.orbitCamera = orbit.AddComponent<OrbitCamera>();
        cameraManager.flyCamera = CameraBody("FlyCamera").AddComponent<FlyCamera>();
        cameraManager.fpsCamera = CameraBody("FPSCamera").AddComponent<FPSCamera>();
        cameraManager.orbitTarget = new GameObject("OrbitTarget");
        cameraManager.orbitTarget.AddComponent<OrbitTarget>();

        scripting.AddComponent<ContextMediator>();
        scripting.AddComponent<EditContext>();
        scripting.AddComponent<RunContext>();
        scripting.AddComponent<Video>();
        scripting.AddComponent<Audio>();
        scripting.AddComponent<Stats>();
        scripting.AddComponent<FeedReader>();
        scripting.AddComponent<Updater>();
        scripting.AddComponent<NotificationManager>();
        scripting.AddComponent<FioWebServer>();

        BuildUI();
        scripting.AddComponent<UI>();
        scripting.AddComponent<Scripting>();
        scripting.AddComponent<Config>();
        scripting.AddComponent<CreateFirstScene>();

        new GameObject("VoxelWorld").AddComponent<VoxelWorld>();
        GameObject environment = new GameObject("Environment") { tag = "Environment" };
        environment.AddComponent<EnvironmentObject>();
        environment.AddComponent<EnvironmentSectionHider>();
        BuildTools();
    }

    static GameObject Child(GameObject parent, string name)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        return go;
    }

    static GameObject CameraBody(string name)
    {
        var go = new GameObject(name);
        go.AddComponent<BtSphereShape>();
        go.AddComponent<BtRigidBody>();
        return go;
    }

    static void BuildTools()
    {
        GameObject tools = new GameObject("Tools");
        Child(tools, "TransformTool").AddComponent<TransformToolSync>();
        Child(tools, "SelectionTool").AddComponent<SelectionAction>();
        Child(tools, "FineRotationTool").AddComponent<FineRotationTool>();
        Child(tools, "FinePositionTool").AddComponent<FinePositionTool>();
        Child(tools, "SensorRangeTool").AddComponent<SensorRangeTool>();
        Child(tools, "GridTool").AddComponent<GridTool>();
    }

    static void BuildDrivers()
    {
        GameObject drivers = new GameObject("Drivers");
        drivers.AddComponent<DriverManager>();
        // The scene holds the drivers disabled; DriverManager enables the current one.
        drivers.AddComponent<OpenDriver>().enabled = false;
        drivers.AddComponent<ControlIO2Driver>().enabled = false;
        drivers.AddComponent<Advantech4750Driver>().enabled = false;
        drivers.AddComponent<Advantech4704Driver>().enabled = false;
        drivers.AddComponent<AllenBradleyLogix5000Driver>().enabled = false;
        drivers.AddComponent<AllenBradleyMicro800Driver>().enabled = false;
        drivers.AddComponent<AllenBradleyMicroLogixDriver>().enabled = false;
        drivers.AddComponent<AllenBradleySLC5Driver>().enabled = false;
        drivers.AddComponent<AutomgenDriver>().enabled = false;
        drivers.AddComponent<ControlIODriver>().enabled = false;
        drivers.AddComponent<DORRERIXDriver>().enabled = false;
        drivers.AddComponent<ModbusTCPClientDriver>().enabled = false;
        drivers.AddComponent<ModbusTCPServerDriver>().enabled = false;
        drivers.AddComponent<OPCClientDriver>().enabled = false;
        drivers.AddComponent<SiemensLOGODriver>().enabled = false;
        drivers.AddComponent<SiemensS7300S7400Driver>().enabled = false;
        drivers.AddComponent<SiemensS71200S71500Driver>().enabled = false;
        drivers.AddComponent<S7PLCSIMDriver>().enabled = false;
    }

    static void BuildUI()
    {
        GameObject root = new GameObject("UI Root (2D)");
        GameObject offset = Child(root, "OffsetGO");
        offset.tag = "UiBase";
    }
}
