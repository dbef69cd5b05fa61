/*
 * What the tests share: their usings; one test collection, run one test after another (they share FormStart's static
 * members); the stand-ins they start and stop (stubs/<Part>/up.sh in a temporary working folder, as start.sh runs
 * them in the program's, the production-server stand-in on a free port, and a silent port on loopback); what the
 * stand-ins leave in the tests' working folder (the board's state file, the programmers' log); the settings the
 * stations read; the reflection that reaches a station's own methods and fields; the operator who answers the
 * stations' windows.
 */
global using System;
global using System.IO;
global using System.Linq;
global using System.Windows.Forms;
global using AutoTester3;
global using Xunit;
global using static StandIns;
using System.Diagnostics;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Timer = System.Windows.Forms.Timer;

[assembly: CollectionBehavior(CollectionBehavior.CollectionPerAssembly, DisableTestParallelization = true)]

static class StandIns
{
    // The repository: the folder of AutoTester3.csproj above the tests' output folder.
    public static readonly string Repo = FindRepo(), Stubs = Path.Combine(Repo, "stubs");

    static string FindRepo()
    {
        string repo = AppDomain.CurrentDomain.BaseDirectory;
        while (!File.Exists(Path.Combine(repo, "AutoTester3.csproj"))) repo = Path.GetDirectoryName(repo.TrimEnd('/'));
        return repo;
    }

    public static int FreePort()
    {
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }

    // The stand-in's exe (beside the tests) under mono, once it listens on port.
    public static Process Start(string exe, string args, int port)
    {
        var p = Process.Start(new ProcessStartInfo("mono", $"\"{Path.Combine(AppDomain.CurrentDomain.BaseDirectory, exe)}\" {args}")
            { UseShellExecute = false, RedirectStandardOutput = true });
        p.BeginOutputReadLine();
        for (int i = 0; i < 100; i++)
        {
            try { new TcpClient("127.0.0.1", port).Close(); return p; } catch (SocketException) { Thread.Sleep(100); }
        }
        p.Kill();
        throw new TimeoutException(exe + " does not listen on " + port);
    }

    // A fresh temp folder: the working folder of the stand-ins a test starts with Up (Down removes it).
    public static string RunFolder()
    {
        string run = Path.Combine(Path.GetTempPath(), "at3" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(run);
        return run;
    }

    // A copy of <repository>/<folder> in a fresh temp folder.
    public static string CopyOf(string folder)
    {
        string from = Path.Combine(Repo, folder), to = RunFolder();
        foreach (string f in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
        {
            Directory.CreateDirectory(Path.GetDirectoryName(to + f.Substring(from.Length)));
            File.Copy(f, to + f.Substring(from.Length));
        }
        return to;
    }

    // Runs stubs/<part>/up.sh (with its arguments) with the working folder run; it appends the pids of what it
    // starts to run/standins.pids.
    public static void Up(string run, string part, string args = "")
    {
        var up = new ProcessStartInfo("bash", $"{Path.Combine(Stubs, part, "up.sh")} {args}") { UseShellExecute = false, WorkingDirectory = run };
        up.EnvironmentVariables["STUBS"] = Stubs;
        up.EnvironmentVariables["RUN"] = run;
        using (Process p = Process.Start(up))
        {
            p.WaitForExit();
            if (p.ExitCode != 0)
                throw new Exception($"stubs/{part}/up.sh {args} failed");
        }
    }

    // Kills the stand-ins started in run and removes the folder.
    public static void Down(string run)
    {
        string pids = Path.Combine(run, "standins.pids");
        if (File.Exists(pids))
            foreach (string pid in File.ReadAllLines(pids))
                try { Process.GetProcessById(int.Parse(pid)).Kill(); } catch (Exception) { }
        Directory.Delete(run, true);
    }

    // A stand-in's state file in run, one line each.
    public static void State(string run, string file, params string[] lines) =>
        File.WriteAllText(Path.Combine(run, file), string.Join("\n", lines) + "\n");

    // What the programmers' stand-ins were asked to do: programmers.log in the working folder, a line each.
    public static string[] ProgrammersLog() => File.Exists("programmers.log") ? File.ReadAllLines("programmers.log") : new string[0];

    // The settings the stations read: these and no others.
    public static void UseSettings(params string[] nameValue)
    {
        FormStart.SETTINGS = new string[2, nameValue.Length / 2];
        for (int i = 0; i < nameValue.Length / 2; i++)
        {
            FormStart.SETTINGS[0, i] = nameValue[2 * i];
            FormStart.SETTINGS[1, i] = nameValue[2 * i + 1];
        }
    }

    // Changes one of the settings FormStart loaded from settings.txt.
    public static void ChangeSetting(string name, string value)
    {
        for (int i = 0; i < FormStart.SETTINGS.GetLength(1); i++)
            if (FormStart.SETTINGS[0, i] == name) FormStart.SETTINGS[1, i] = value;
    }

    // A station's own method or field, public or not.
    public static object Call(object target, string method, params object[] args) =>
        target.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).Invoke(target, args);

    public static object Get(object target, string field) => Field(target, field).GetValue(target);

    public static void Put(object target, string field, object value) => Field(target, field).SetValue(target, value);

    static FieldInfo Field(object target, string name) => target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance);

    // The text of a station's text box (its log, its protocol).
    public static string Text(object station, string box) => ((TextBox)Get(station, box)).Text;

    // The operator: answers what is on screen every interval ms while a step runs, until disposed.
    public static Timer Operator(Action answer, int interval = 200)
    {
        var t = new Timer { Interval = interval };
        t.Tick += (s, e) => answer();
        t.Start();
        return t;
    }

    // The operator's answer to the stations' questions (FormWhatDoNext): the third button.
    public static void ThirdButton()
    {
        foreach (Form f in Application.OpenForms.OfType<FormWhatDoNext>().ToList())
            ((Button)f.Controls.Find("Bt3", true)[0]).PerformClick();
    }
}

// The production-server stand-in on a free loopback port, on a fresh copy of its seed data.
public sealed class ServerStandIn : IDisposable
{
    public readonly string Data = CopyOf("stubs/ProductionServer/data");
    public readonly int Port = FreePort();
    readonly Process server;

    public ServerStandIn() => server = Start("ProductionServer.exe", $"{Port} \"{Data}\"", Port);

    public string Url => $"http://127.0.0.1:{Port}/";

    // The board's record in the server's data (dps.txt), its fields.
    public string[] Dps(string board) => File.ReadAllLines(Path.Combine(Data, "dps.txt")).First(l => l.StartsWith(board + ";")).Split(';');

    // The protocols the server filed for the board (*_protocol.txt; *_protocol_chyba.txt for a failed board).
    public string[] Protocols(string board) => Directory.GetFiles(Path.Combine(Data, "protokoly", board), "*_protocol*.txt");

    public void Dispose()
    {
        server.Kill();
        Directory.Delete(Data, true);
    }
}

// A port on loopback that takes connections and answers nothing (a supply whose answers the step does not wait for,
// a board's service port), until disposed.
public sealed class SilentPort : IDisposable
{
    readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);

    public SilentPort() => listener.Start();

    public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

    public void Dispose() => listener.Stop();
}

// The board's state that the tools' stand-ins read (board/board.txt in the working folder) set to lines, until
// disposed: then it is as it was before (the file, or no file; no folder if there was none).
public sealed class BoardState : IDisposable
{
    const string state = "board/board.txt";
    readonly bool folder = Directory.Exists("board");
    readonly string before = File.Exists(state) ? File.ReadAllText(state) : null;

    public BoardState(string lines)
    {
        Directory.CreateDirectory("board");
        File.WriteAllText(state, lines);
    }

    public void Dispose()
    {
        if (before != null)
            File.WriteAllText(state, before);
        else if (!folder)
            Directory.Delete("board", true);
        else
            File.Delete(state);
    }
}

// The culture Program.Main runs the stations in (decimal commas), until disposed.
public sealed class StationCulture : IDisposable
{
    readonly CultureInfo before = Thread.CurrentThread.CurrentCulture;

    public StationCulture() => Thread.CurrentThread.CurrentCulture = new CultureInfo("cs-CZ");

    public void Dispose() => Thread.CurrentThread.CurrentCulture = before;
}
