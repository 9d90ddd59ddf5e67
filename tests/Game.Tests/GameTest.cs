using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.Loader;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test runs the game as the start does, in its own copy of the game and the engine (a new
/// load context, as a new process of the app would be), with its own data folder. A test body
/// begins with `if (Isolate()) return;`: outside, that runs the same test in a fresh copy.
/// </summary>
public abstract class GameTest : IDisposable
{
    private static bool isolated;

    protected readonly string DataDir = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
    protected readonly StringWriter Output = new StringWriter();
    protected readonly List<string> Errors = new List<string>();
    private Process server;

    protected GameTest()
    {
        if (!isolated)
            return;
        Environment.SetEnvironmentVariable("GAME_DATA_DIR", DataDir);
        Environment.SetEnvironmentVariable("GAME_SERVER", null);
        Application.logMessageReceived += OnLog;
    }

    public virtual void Dispose()
    {
        if (!isolated)
            return;
        Application.logMessageReceived -= OnLog;
        FrameLoop.Reset();
        if (server != null) { server.Kill(); server.WaitForExit(); }
        try { Directory.Delete(DataDir, true); } catch (IOException) { }
    }

    protected bool Isolate([CallerMemberName] string test = null)
    {
        if (isolated)
            return false;
        TestContext context = new TestContext();
        try
        {
            Assembly tests = context.LoadFromAssemblyPath(GetType().Assembly.Location);
            tests.GetType(nameof(GameTest)).GetField(nameof(isolated), BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, true);
            Type type = tests.GetType(GetType().FullName);
            object instance = Activator.CreateInstance(type);
            try { type.GetMethod(test).Invoke(instance, null); }
            catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
            finally { ((IDisposable)instance).Dispose(); }
        }
        finally { context.Unload(); }
        return true;
    }

    private sealed class TestContext : AssemblyLoadContext
    {
        private static readonly string[] Fresh = { "Game", "Stubs", "Start", "Game.Tests" };

        public TestContext() : base(isCollectible: true) { }

        protected override Assembly Load(AssemblyName name) =>
            Fresh.Contains(name.Name) ? LoadFromAssemblyPath(Path.Combine(AppContext.BaseDirectory, name.Name + ".dll")) : null;
    }

    private void OnLog(string condition, string stackTrace, LogType type)
    {
        if (type == LogType.Exception)
            Errors.Add(condition + "\n" + stackTrace);
    }

    /// <summary>
    /// Starts the server stand-in on a free port of this machine, with its settings and catalogue changed as
    /// given, and points the game at it.
    /// </summary>
    protected void StartServer(Action<JObject> settings = null, Action<JObject> catalogue = null)
    {
        string dir = Path.Combine(DataDir, "server");
        Directory.CreateDirectory(dir);
        string bin = AppContext.BaseDirectory;
        JObject s = JObject.Parse(File.ReadAllText(Path.Combine(bin, "settings.json")));
        JObject c = JObject.Parse(File.ReadAllText(Path.Combine(bin, "Resources", "catalogue.json")));
        settings?.Invoke(s);
        catalogue?.Invoke(c);
        File.WriteAllText(Path.Combine(dir, "settings.json"), s.ToString());
        File.WriteAllText(Path.Combine(dir, "catalogue.json"), c.ToString());

        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        server = Process.Start(new ProcessStartInfo("dotnet", $"\"{Path.Combine(bin, "Server.dll")}\" {port} \"{dir}\" --settings \"{dir}/settings.json\" --catalogue \"{dir}/catalogue.json\"")
        {
            RedirectStandardOutput = true,
            UseShellExecute = false,
        });
        string line;
        while ((line = server.StandardOutput.ReadLine()) != null && !line.StartsWith("Server on")) { }
        Task.Run(() => server.StandardOutput.ReadToEnd());
        Environment.SetEnvironmentVariable("GAME_SERVER", "http://127.0.0.1:" + port);
    }

    protected void StopServer()
    {
        server.Kill();
        server.WaitForExit();
        server = null;
        Environment.SetEnvironmentVariable("GAME_SERVER", null);
    }

    protected JObject ServerStore() => JObject.Parse(File.ReadAllText(Path.Combine(DataDir, "server", "store.json")));

    /// <summary>
    /// The app quits, and the named method of this test class plays the next run of the app on the same
    /// device: a new copy of the game and engine, with the same data folder and server.
    /// </summary>
    protected void NextRun(string method, params object[] args)
    {
        FrameLoop.Quit();
        TestContext context = new TestContext();
        try
        {
            Type type = context.LoadFromAssemblyPath(GetType().Assembly.Location).GetType(GetType().FullName);
            try { type.GetMethod(nameof(Play), BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Activator.CreateInstance(type), new object[] { method, args }); }
            catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
        }
        finally { context.Unload(); }
    }

    protected void Play(string method, object[] args)
    {
        try { GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(this, args); }
        catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
        finally { FrameLoop.Reset(); }
    }

    /// <summary>No exception was logged.</summary>
    protected void NoErrors() => Assert.True(Errors.Count == 0, string.Join("\n", Errors));

    /// <summary>Starts online and signs in from the start menu with the network's button; the map opens once that is done.</summary>
    protected void SignIn(string button = "_vkAuthBtn", Action beforeSignIn = null)
    {
        StartServer();
        StartToMenu();
        beforeSignIn?.Invoke();
        Do("click socialBtn");
        Assert.True(WaitFor(() => Find(button) != null, 5f), "the sign-in window did not open");
        Do("click " + button);
        Assert.True(WaitFor(() => GlobalSceneManager.instance.IsMapScene() && MapScene.instance != null), "the map did not open after sign-in");
        Wait(1);
        Assert.True(WaitFor(() => !CatchMeManager.Instance.IsRunning), "the kitten kept running");
    }

    protected static int Money => UserData.instance.money.GetCount(CurrencyLibrary.instance.GetItem(2));

    protected static int Boosts(int id) => UserData.instance.boosts.TryGetValue(id, out int count) ? count : 0;

    protected void Start() => GameStart.CreateFirstScene();

    protected void Do(params string[] commands)
    {
        foreach (string command in commands)
            GameStart.Execute(command, Output);
    }

    protected static void Wait(float seconds) => FrameLoop.Run(seconds);

    /// <summary>Runs frames until the condition holds, at most the given game time.</summary>
    protected static bool WaitFor(Func<bool> condition, float seconds = 30f)
    {
        for (float t = 0; t < seconds; t += FrameLoop.FrameTime)
        {
            if (condition())
                return true;
            FrameLoop.Step();
        }
        return condition();
    }

    protected static GameObject Find(string name) => GameStart.FindActive(name);

    /// <summary>Starts and plays the loading through to the start menu (a signed-in player goes on to the map).</summary>
    protected void StartToMenu()
    {
        Start();
        Assert.True(WaitFor(() => GlobalSceneManager.instance != null && !GlobalSceneManager.instance.isLoad, 60f), "loading did not finish");
        // The menu's buttons show once the progress bar has slid away.
        Assert.True(WaitFor(() => Find("playBtn") != null || SettingsManager.IsSynchronized(), 10f), "the menu did not show");
    }

    /// <summary>Starts, loads and opens the map with Play.</summary>
    protected void StartToMap()
    {
        StartToMenu();
        Do("click playBtn");
        Assert.True(WaitFor(() => GlobalSceneManager.instance.IsMapScene() && MapScene.instance != null), "the map did not open");
        Wait(2);
    }
}
