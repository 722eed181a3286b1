using System;
using System.Reflection;
using UnityEngine.Audio;
using FidelityFX;
using UnityEngine.Rendering.PostProcessing;
using FactoryIO.Scripting;
using FactoryIO.Scripting.Web;
using UnityEngine;
using Input = FactoryIO.Scripting.Input;

/// <summary>
/// The main scene ("SandBox") as the engine's scene loader would have built it: the objects that the program's code
/// looks up, bare, with only the components and the named children that its Awake and Start calls find. No art, no
/// layout, no parts' prefabs; the items the windows clone are bare objects (SandBoxUI).
/// </summary>
public static partial class SandBox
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
        // The project's script execution order: the physics world, then the bodies, then the other scripts (a part's
        // voxel object switches its bodies as it wakes).
        EngineLoop.ScriptExecutionOrder[typeof(BtDiscreteDynamicsWorld)] = -200;
        EngineLoop.ScriptExecutionOrder[typeof(BtRigidBody)] = -100;
        Add<BtDiscreteDynamicsWorld>(new GameObject("Physics"));

        GameObject scripting = new GameObject("Scripting") { tag = "Scripting" };
        Add<App>(scripting).appInfo = AppInfo;
        Add<Console>(scripting).resizeHandler = new Texture2D(16, 16);
        Add<License>(scripting);
        Add<LocalizationManager>(scripting);
        Add<Scene>(scripting);
        Add<Instructor>(scripting);
        Add<Input>(scripting);
        Add<CursorManager>(scripting);

        BuildDrivers();

        GameObject camera = new GameObject("Camera");
        GameObject main = Child(camera, "Main Camera");
        main.tag = "MainCamera";
        Add<Camera>(main);
        Add<PostProcessLayer>(main);
        Add<SelectionOutlinesDrawer>(main);
        Add<Fsr2ImageEffect>(main);
        Add<Fsr2ImageEffectHelper>(main);
        Add<ThicknessRenderer>(main);
        Add<Light>(new GameObject("Light"));
        CameraManager cameraManager = Add<CameraManager>(scripting);
        cameraManager.cameraTransform = camera.transform;
        GameObject orbit = new GameObject("OrbitCamera");
        GameObject orbitPoint = Child(orbit, "Orbit");
        // The view looks back at the pivot from the orbit point; the main camera takes this pose.
        orbitPoint.transform.localRotation = Quaternion.Euler(0f, 180f, 0f);
        Add<MeshRenderer>(orbitPoint);
        cameraManager.orbitCamera = Add<OrbitCamera>(orbit);
        cameraManager.flyCamera = Add<FlyCamera>(CameraBody("FlyCamera"));
        cameraManager.fpsCamera = Add<FPSCamera>(CameraBody("FPSCamera"));
        cameraManager.orbitTarget = new GameObject("OrbitTarget");
        Add<OrbitTarget>(cameraManager.orbitTarget);

        Add<ContextMediator>(scripting);
        Add<EditContext>(scripting);
        Add<RunContext>(scripting);
        PostProcessProfile profile = ScriptableObject.CreateInstance<PostProcessProfile>();
        profile.AddSettings<Bloom>();
        profile.AddSettings<ColorGrading>();
        profile.AddSettings<Blur>();
        profile.AddSettings<MotionBlur>();
        profile.AddSettings<Grain>();
        profile.AddSettings<AmbientOcclusion>();
        GameObject volume = new GameObject("PostProcessVolume");
        Add<PostProcessVolume>(volume).profile = profile;
        Add<Video>(scripting).postProcessVolume = volume.GetComponent<PostProcessVolume>();
        Add<Audio>(scripting);
        Add<Stats>(scripting);
        Add<FeedReader>(scripting);
        Add<Updater>(scripting);
        Add<NotificationManager>(scripting);
        Add<FioWebServer>(scripting);

        BuildUI();
        Add<UI>(scripting).groupIOsHolderNG = GameObject.FindWithTag("UiBase").transform.Find("QuickTagsTable/Container/GridPanel/Grid").gameObject;
        Add<Scripting>(scripting);
        Add<Config>(scripting);
        Add<CreateFirstScene>(scripting);

        Add<VoxelWorld>(new GameObject("VoxelWorld"));
        GameObject environment = new GameObject("Environment") { tag = "Environment" };
        Add<EnvironmentObject>(environment);
        Add<EnvironmentSectionHider>(environment);
        BuildTools();
    }

    /// <summary>
    /// Adds a component with the scene's values that the code reads and no art is for: each art field that the scene
    /// set (texture, material, curve, style, mixer) gets a blank placeholder.
    /// </summary>
    static T Add<T>(GameObject go) where T : Component
    {
        T component = go.AddComponent<T>();
        foreach (FieldInfo field in typeof(T).GetFields(BindingFlags.Instance | BindingFlags.Public))
        {
            if (field.GetValue(component) != null)
                continue;
            if (field.FieldType == typeof(Texture2D) || field.FieldType == typeof(Texture))
                field.SetValue(component, new Texture2D(1, 1));
            else if (field.FieldType == typeof(Material))
                field.SetValue(component, new Material(Shader.Find("Standard")));
            else if (field.FieldType == typeof(AnimationCurve))
                field.SetValue(component, new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 1f)));
            else if (field.FieldType == typeof(GUIStyle))
                field.SetValue(component, new GUIStyle());
            else if (field.FieldType == typeof(AudioMixerGroup))
                field.SetValue(component, new AudioMixerGroup { audioMixer = new AudioMixer() });
        }
        return component;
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
        Add<BtSphereShape>(go);
        Add<BtRigidBody>(go);
        return go;
    }

    static void BuildTools()
    {
        GameObject tools = new GameObject("Tools");
        Add<TransformToolSync>(Child(tools, "TransformTool"));
        Add<SelectionAction>(Child(tools, "SelectionTool"));
        // Each handle's shape and body, which the selection ray hits and which go with the tool: a flat ring under the
        // part, a knob on the plate, a knob at the end of the sensor's range.
        GameObject rotation = Child(tools, "FineRotationTool");
        Add<FineRotationTool>(rotation);
        Add<BtBoxShape>(rotation).extents = new Vector3(0.25f, 0.005f, 0.25f);
        Handle(rotation);
        GameObject position = Child(tools, "FinePositionTool");
        Add<FinePositionTool>(position);
        Add<BtSphereShape>(position).radius = 0.15f;
        Handle(position);
        GameObject range = Child(tools, "SensorRangeTool");
        Add<SensorRangeTool>(range);
        Add<BtSphereShape>(range).radius = 0.03f;
        Handle(range);
        GridTool grid = Add<GridTool>(Child(tools, "GridTool"));
        grid.rendererS = Add<MeshRenderer>(Child(grid.gameObject, "Small"));
        grid.rendererL = Add<MeshRenderer>(Child(grid.gameObject, "Large"));
    }

    /// <summary>A kinematic body on the tool itself, as the selection's right click compares the body's object.</summary>
    static void Handle(GameObject tool)
    {
        BtRigidBody body = Add<BtRigidBody>(tool);
        typeof(BtRigidBody).GetField("isKinematic", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(body, true);
    }

    static void BuildDrivers()
    {
        GameObject drivers = new GameObject("Drivers");
        Add<DriverManager>(drivers);
        // The scene holds the drivers disabled; DriverManager enables the current one.
        Add<OpenDriver>(drivers).enabled = false;
        Add<ControlIO2Driver>(drivers).enabled = false;
        Add<Advantech4750Driver>(drivers).enabled = false;
        Add<Advantech4704Driver>(drivers).enabled = false;
        Add<AllenBradleyLogix5000Driver>(drivers).enabled = false;
        Add<AllenBradleyMicro800Driver>(drivers).enabled = false;
        Add<AllenBradleyMicroLogixDriver>(drivers).enabled = false;
        Add<AllenBradleySLC5Driver>(drivers).enabled = false;
        Add<AutomgenDriver>(drivers).enabled = false;
        Add<ControlIODriver>(drivers).enabled = false;
        Add<DORRERIXDriver>(drivers).enabled = false;
        Add<ModbusTCPClientDriver>(drivers).enabled = false;
        Add<ModbusTCPServerDriver>(drivers).enabled = false;
        Add<OPCClientDriver>(drivers).enabled = false;
        Add<SiemensLOGODriver>(drivers).enabled = false;
        Add<SiemensS7300S7400Driver>(drivers).enabled = false;
        Add<SiemensS71200S71500Driver>(drivers).enabled = false;
        Add<S7PLCSIMDriver>(drivers).enabled = false;
    }

    static void BuildUI()
    {
        BuildWindows();
    }
}
