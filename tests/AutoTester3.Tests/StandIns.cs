using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

// Starts stand-in processes for the tests: a free loopback port, the stand-in's exe (beside the tests) under mono,
// and a wait until it listens; and a scratch copy of a data folder from the repository.
static class StandIns
{
    public static int FreePort()
    {
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }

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

    // A copy of <repository>/<folder> in a fresh temp folder.
    public static string CopyOf(string folder)
    {
        string repo = AppDomain.CurrentDomain.BaseDirectory;
        while (!File.Exists(Path.Combine(repo, "AutoTester3.csproj"))) repo = Path.GetDirectoryName(repo.TrimEnd('/'));
        string from = Path.Combine(repo, folder), to = Path.Combine(Path.GetTempPath(), "at3" + Guid.NewGuid().ToString("N"));
        foreach (string f in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
        {
            Directory.CreateDirectory(Path.GetDirectoryName(to + f.Substring(from.Length)));
            File.Copy(f, to + f.Substring(from.Length));
        }
        return to;
    }
}
