using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using FactoryIO.Scripting;
using UnityEngine;
using Xunit;

public class ShellTests
{
    const string SceneFile = @"<Scene Type='MySavedScene' Year='2024' Month='1' Day='1' Hour='0' Minute='0' Second='0' Version='2.5.6' GUID='00000000-0000-0000-0000-000000000000'>
  <Description Data='Line one' />
  <Camera><CameraPosition Name='Door' Type='OrbitCamera'><Data><CameraPosition X='10' Y='8' Z='-5' /><PivotPosition X='10' Y='0' Z='10' /></Data></CameraPosition>
    <CameraPosition Name='Current' Type='OrbitCamera'><Data><CameraPosition X='1' Y='8' Z='-5' /><PivotPosition X='1' Y='0' Z='10' /></Data></CameraPosition></Camera>
  <Instructor Password='' LockCurrentParts='False' RunModeOnly='False' HideFailures='False' />
  <Drivers CurrentDriver='0' RunInputKey='11111111-1111-1111-1111-111111111111' PauseInputKey='22222222-2222-2222-2222-222222222222' ResetInputKey='33333333-3333-3333-3333-333333333333' TimeScaleInputKey='44444444-4444-4444-4444-444444444444' />
  <Screenshot Data='' />
</Scene>";

    static string WriteScene(string folder, string name, string content = SceneFile)
    {
        Directory.CreateDirectory(folder);
        string path = Path.Combine(folder, name);
        File.WriteAllText(path, content);
        return path;
    }

    [Fact]
    public void TheStartLoadsTheSceneItIsGivenRunsTypedLinesAndQuitsAtTheEndOfInput()
    {
        string home = Path.Combine(Path.GetTempPath(), "sim-start-" + Guid.NewGuid().ToString("N"));
        string scene = WriteScene(home, "line.tsim");
        var start = new ProcessStartInfo("dotnet")
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            UseShellExecute = false,
        };
        start.ArgumentList.Add(typeof(SandBox).Assembly.Location);
        start.ArgumentList.Add("load:" + scene);
        start.ArgumentList.Add("run:");
        start.Environment["HOME"] = home;
        using Process process = Process.Start(start);
        process.StandardInput.WriteLine("print(scene.start_in_run_mode)");
        process.StandardInput.WriteLine("scene.print_saves()");
        process.StandardInput.Close();
        string output = process.StandardOutput.ReadToEnd();
        Assert.True(process.WaitForExit(60000));

        Assert.Contains("Welcome to the console. Type print_help() to print a list of available commands.", output);
        var lines = output.Split('\n').ToList();
        Assert.True(lines.IndexOf(">>> print(scene.start_in_run_mode)") < lines.IndexOf("True"));
        Assert.Contains("Load successful", output);
        Assert.True(File.Exists(Path.Combine(home, ".local", "share", "QuataNo", "TrainingSimulator", "config.cfg")));
        Assert.True(Directory.Exists(Path.Combine(home, "Documents", "TrainingSimulator", "My Scenes")));
    }

    [Fact]
    public void AutoCfgRunsAtStartAndSettingsComeBackFromConfigCfgOnTheNextStart()
    {
        TestScene.Load(prepareHome: home => File.WriteAllLines(Path.Combine(WriteFolder(home), "auto.cfg"), new[] { "audio.volume = 0.25", "video.grain = False" }));
        Assert.Equal(0.25f, TestScene.Get<Audio>().Volume);
        string home = TestScene.Home;
        TestScene.Type("stats.visible = True");
        EngineLoop.Reset();
        string config = File.ReadAllText(Path.Combine(home, ".local", "share", "QuataNo", "TrainingSimulator", "config.cfg"));
        Assert.Contains("audio.volume = 0.25", config);
        Assert.Contains("stats.visible = True", config);

        TestScene.Load(home, h => File.Delete(Path.Combine(WriteFolder(h), "auto.cfg")));
        Assert.Equal(new[] { ">>> stats.visible", "True", ">>> video.grain", "False" }, TestScene.Type("stats.visible", "video.grain"));

        // On a system whose decimal separator is a comma, config.cfg still holds lines that the console reads back.
        var culture = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            EngineLoop.Reset();
            TestScene.Load(home);
            Assert.Equal(0.25f, TestScene.Get<Audio>().Volume);
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
    }

    static string WriteFolder(string home)
    {
        string folder = Path.Combine(home, "Documents", "TrainingSimulator");
        Directory.CreateDirectory(folder);
        return folder;
    }

    [Fact]
    public void TheConsoleRunsStatementsPrintsHelpAndErrorsAndRefusesImport()
    {
        TestScene.Load();
        var lines = TestScene.Type("print_help()", "1 +", "import os", "x = 6 * 7", "print(x)");

        Assert.Contains(lines, l => l.StartsWith("  scene  load_from_path(path)"));
        Assert.Contains("SyntaxError: unexpected EOF while parsing (line 1)", lines);
        Assert.Contains("ImportError: cannot find __import__", lines);
        Assert.Equal("42", lines.Last());
        EngineInput.TapKey(KeyCode.UpArrow);
        Assert.Equal(new[] { ">>> print(x)", "42" }, TestScene.Type(""));
        TestScene.Type("clear()");
        Assert.Empty(TestScene.Type(""));
        Assert.Contains("ValueError: invalid literal for int() with base 10: '{'", TestScene.Type("int('{')"));
    }

    [Fact]
    public void LegacyDriverSettingNamesStillSetTheSettings()
    {
        TestScene.Load();
        Assert.Equal(new[] { ">>> drivers.siemens_logo_0ba7_tcp.ip_address = '127.0.0.1'", ">>> drivers.siemens_logo.ip_address", "'127.0.0.1'" },
            TestScene.Type("drivers.siemens_logo_0ba7_tcp.ip_address = '127.0.0.1'", "drivers.siemens_logo.ip_address"));
    }

    [Fact]
    public void ScenesLoadFromAPathAreListedAndABadFileReportsItsFailure()
    {
        TestScene.Load();
        var scene = TestScene.Get<Scene>();
        WriteScene(scene.MyScenes.Path, "line.tsim");
        string bad = WriteScene(TestScene.Home, "bad.tsim", SceneFile.Replace("<Instructor ", "<NoInstructor "));
        string failure = null;
        scene.OnLoadFailed += (s, message) => failure = message;
        EngineLoop.Frame();

        var lines = TestScene.Type("scene.print_saves()", $"scene.load_from_path(r'{Path.Combine(scene.MyScenes.Path, "line.tsim")}')");
        Assert.Contains(lines, l => l.Contains("line"));
        Assert.Equal("line", scene.CurrentSceneInfo?.Name);
        Assert.Equal("Door", TestScene.Get<CameraManager>().CameraPositions[0].Name);

        TestScene.Type($"scene.load_from_path(r'{bad}')");
        Assert.NotNull(failure);
        Assert.False(scene.CheckSceneChanged());

        // A scene's decimal numbers read the same on a system whose decimal separator is a comma.
        string decimals = WriteScene(TestScene.Home, "decimals.tsim", SceneFile.Replace("X='10' Y='8'", "X='10.5' Y='8'"));
        var culture = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            TestScene.Type($"scene.load_from_path(r'{decimals}')");
            Assert.Equal(10.5f, ((OrbitCameraPosition)TestScene.Get<CameraManager>().CameraPositions[0]).CameraPosition.x);
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
    }

    [Fact]
    public void RunPauseResetAndTimeScaleReachTheSimulatorsOwnInputs()
    {
        TestScene.Load();
        var mediator = TestScene.Get<ContextMediator>();
        var scene = TestScene.Get<Scene>();
        bool reset = false;
        scene.OnSceneReset += s => reset = true;

        mediator.SetRunContext();
        EngineLoop.RunUntil(() => mediator.Current == Contexts.Run, 30);
        scene.Paused = true;
        EngineLoop.Frame();
        Assert.True(EngineIO.MemoryMap.Instance.GetBit(496, EngineIO.MemoryType.Input).Value);
        Assert.True(EngineIO.MemoryMap.Instance.GetBit(497, EngineIO.MemoryType.Input).Value);

        scene.Paused = false;
        scene.ApplyTimeScale = true;
        TestScene.Type("scene.time_scale = 2");
        Assert.Equal(2f, EngineIO.MemoryMap.Instance.GetFloat(240, EngineIO.MemoryType.Input).Value);
        scene.Reset();
        Assert.True(reset);
        TestScene.Type("scene.capture_screenshot('shot', False)");
        EngineLoop.RunUntil(() => File.Exists(Path.Combine(TestScene.Get<App>().FilesPath, "Screenshots", "shot.png")), 60);
        Assert.True(File.Exists(Path.Combine(TestScene.Get<App>().FilesPath, "Screenshots", "shot.png")));
    }

    [Fact]
    public void TagsExportOnceAsCsvAndPeriodicallyWhileRunning()
    {
        TestScene.Load();
        var point = new BitInput("$Sensor");
        point.GetFreeMemory();
        point.Name = "Box at exit";
        string files = TestScene.Get<App>().FilesPath;

        TestScene.Type("scene.export_tags_csv('tags')");
        string csv = File.ReadAllText(Path.Combine(files, "tags.csv"));
        Assert.Contains("Box at exit", csv);

        TestScene.Get<ContextMediator>().SetRunContext();
        TestScene.Type("scene.start_tag_export('periodic', 0.05)");
        point.Value = true;
        EngineLoop.RunUntil(() => false, 20);
        TestScene.Type("scene.stop_tag_export()");
        string[] rows = File.ReadAllLines(Path.Combine(files, "periodic.csv"));
        Assert.Contains("Sensor,Bool,Box at exit,0,True,", string.Join("\n", rows));
        // The Time Elapsed column grows from block to block.
        float[] elapsed = rows.Where(r => r.Contains("Box at exit")).Select(r => float.Parse(r.Substring(r.LastIndexOf(',') + 1))).ToArray();
        Assert.True(elapsed.Length > 1 && elapsed.Zip(elapsed.Skip(1), (a, b) => b > a).All(grows => grows));
    }

    [Fact]
    public void TheInstructorLockIsSavedWithItsEncodedPasswordAndAWrongPasswordDoesNotUnlock()
    {
        TestScene.Load();
        var lines = TestScene.Type("instructor.lock_scene('secret', True, False, False)", "instructor.unlock_scene('guess')", "instructor.is_locked");
        Assert.Contains("Wrong password", lines);
        Assert.Equal("True", lines.Last());

        var xml = new System.Text.StringBuilder();
        using (var writer = System.Xml.XmlWriter.Create(xml))
            TestScene.Get<Instructor>().Serialize(writer);
        Assert.Contains("LockCurrentParts=\"True\"", xml.ToString());
        Assert.DoesNotContain("secret", xml.ToString());
        Assert.Equal("False", TestScene.Type("instructor.unlock_scene('secret')", "instructor.is_locked").Last());
        Assert.False(TestScene.Get<Instructor>().IsLocked);
    }

    [Fact]
    public void TheLicenceReportsNoLicenceAndTheLanguageStaysEnglish()
    {
        TestScene.Load();
        var lines = TestScene.Type("license.print_ids()", "localization.set_default()", "localization.language");
        Assert.Contains("System host ID: " + Environment.MachineName.ToUpperInvariant(), lines);
        Assert.DoesNotContain(lines, l => l.StartsWith("License ID"));
        Assert.Equal("'en'", lines.Last());
        Assert.False(TestScene.Get<License>().Data.Valid);
    }

    [Fact]
    public void SettingsSetFromTheConsoleTakeEffect()
    {
        TestScene.Load();
        var lines = TestScene.Type("input.bind_key('edit_run', 'F9')", "audio.volume = 0.5", "camera.fov = 40", "video.quality = 'High'", "video.quality");
        Assert.Equal("'High'", lines.Last());
        Assert.Equal(KeyCode.F9, cInput._ConvertString2Key(cInput.GetText("edit_run")));
        Assert.Equal(0.5f, TestScene.Get<Audio>().Volume);
        Assert.Equal(40f, TestScene.Get<CameraManager>().FOV);
    }

    [Fact]
    public void TheWelcomeWindowsFeedIsReadFromAFileAndAFeedThatCantBeFetchedIsReported()
    {
        TestScene.Load();
        string folder = Path.Combine(TestScene.Home, "feeds");
        Directory.CreateDirectory(folder);
        File.WriteAllText(Path.Combine(folder, "fio_en.xml"), "<ApplicationFeed Version='2.5.6'><ResourceLink><Type>Youtube</Type><ResourceUri>https://video.example/channel</ResourceUri></ResourceLink>"
            + "<ManualLink><Type>Manual</Type><Uri>https://docs.example/manual</Uri></ManualLink></ApplicationFeed>");
        var feed = TestScene.Get<FeedReader>();
        ManualLink[] manuals = null;
        ResourceLink[] links = null;
        bool failed = false;
        feed.ManualLinksLoaded += m => manuals = m;
        feed.ResourceLinksLoaded += r => links = r;
        feed.FailedToRetrieveFeed += () => failed = true;

        feed._webUri = new Uri(folder).AbsoluteUri + "/";
        EngineLoop.RunUntil(() => manuals != null, 900);
        Assert.Equal("https://docs.example/manual", manuals.Single().Uri.AbsoluteUri);
        Assert.Equal(ResourceType.Youtube, links.Single().Type);

        // An online file that is no feed counts as no feed, and the local feed is read instead.
        string local = Path.Combine(TestScene.Home, "local");
        Directory.CreateDirectory(local);
        File.Move(Path.Combine(folder, "fio_en.xml"), Path.Combine(local, "fio_en.xml"));
        File.WriteAllText(Path.Combine(folder, "fio_en.xml"), "<ApplicationFeed />");
        feed._localUri = new Uri(local).AbsoluteUri + "/";
        manuals = null;
        feed.GetFeed();
        EngineLoop.RunUntil(() => manuals != null, 300);
        Assert.NotNull(manuals);

        feed._webUri = new Uri(Path.Combine(TestScene.Home, "nowhere")).AbsoluteUri + "/";
        feed._localUri = feed._webUri;
        feed.GetFeed();
        EngineLoop.RunUntil(() => failed, 300);
        Assert.True(failed);

        // A download that fails ends the download.
        var updater = TestScene.Get<UI>().Updater;
        updater.DownloadUpdate(new Uri(Path.Combine(TestScene.Home, "nowhere", "setup.exe")));
        EngineLoop.RunUntil(() => !updater.IsDownloading, 300);
        Assert.False(updater.IsDownloading);
    }
}
