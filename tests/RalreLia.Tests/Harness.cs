using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace RalreLia.Tests
{
    /// <summary>Paths of the built stand-ins, found from the repository root.</summary>
    static class Repo
    {
        public static readonly string Root = FindRoot();
        static readonly string Configuration = AppContext.BaseDirectory.Contains("/Release/") ? "Release" : "Debug";

        static string FindRoot()
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "RalreLia.slnx")))
                dir = dir.Parent;
            return dir.FullName;
        }

        public static string Built(string project) =>
            Path.Combine(Root, "stubs", project, "bin", Configuration, "net10.0", project + ".dll");

        public static string NewFolder()
        {
            var path = Path.Combine(Path.GetTempPath(), "ralrelia-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public static Process Start(string dll, string args, bool input, string culture = null)
        {
            var info = new ProcessStartInfo("dotnet", "\"" + dll + "\" " + args)
            {
                RedirectStandardInput = input,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
            };
            if (culture != null)
                info.Environment["LC_ALL"] = culture;
            return Process.Start(info);
        }
    }

    /// <summary>The backend stand-in on a free loopback port, with its own copy of the shipped data file.</summary>
    sealed class Backend : IDisposable
    {
        public readonly string Folder = Repo.NewFolder();
        public readonly string Url;
        public readonly int Port = Repo.FreePort();
        readonly Process process;

        public Backend(Action<JObject> change = null)
        {
            Url = "http://127.0.0.1:" + Port;
            var data = JObject.Parse(File.ReadAllText(Path.Combine(Repo.Root, "stubs", "Backend", "data.json")));
            change?.Invoke(data);
            File.WriteAllText(DataFile, data.ToString());
            process = Repo.Start(Repo.Built("Backend"), "--urls " + Url + " --data \"" + DataFile + "\"", false);
            var until = DateTime.Now.AddSeconds(30);
            while (true)
            {
                try { using (new TcpClient("127.0.0.1", Port)) break; }
                catch (SocketException) when (DateTime.Now < until) { Thread.Sleep(100); }
            }
        }

        public string DataFile => Path.Combine(Folder, "data.json");
        public JObject Data => JObject.Parse(File.ReadAllText(DataFile));
        public string Outbox => Read("outbox.txt");
        public string ErrorLog => Read("errors.log");

        string Read(string name)
        {
            var path = Path.Combine(Folder, name);
            return File.Exists(path) ? File.ReadAllText(path) : "";
        }

        public void Dispose()
        {
            try { process.Kill(true); } catch (InvalidOperationException) { }
            process.WaitForExit();
        }
    }

    /// <summary>
    /// The host stand-in as a user drives it: each command is typed on its standard input, and what
    /// the screen shows up to the next prompt for a command or a question comes back.
    /// </summary>
    sealed class Phone : IDisposable
    {
        public readonly string DataFolder;
        readonly Process process;
        readonly StringBuilder output = new StringBuilder();
        int read;

        public Phone(Backend backend, string dataFolder = null, object state = null, string culture = null)
        {
            DataFolder = dataFolder ?? Repo.NewFolder();
            if (state != null)
                File.WriteAllText(Path.Combine(DataFolder, "phone.json"), JObject.FromObject(state).ToString());
            string args = "--data \"" + DataFolder + "\"";
            if (backend != null)
                args += " --api " + backend.Url + " --probe 127.0.0.1:" + backend.Port + " --weather " + backend.Url + "/data/2.5/weather";
            process = Repo.Start(Repo.Built("Host"), args, true, culture);
            process.OutputDataReceived += (_, e) => { if (e.Data != null) lock (output) { output.AppendLine(e.Data); Monitor.PulseAll(output); } };
            process.BeginOutputReadLine();
            Screen = Next();
        }

        /// <summary>What the screen showed last.</summary>
        public string Screen { get; private set; }

        /// <summary>Types one line and returns what the phone shows until it waits again.</summary>
        public string Do(string line)
        {
            process.StandardInput.WriteLine(line);
            process.StandardInput.Flush();
            return Screen = Next();
        }

        /// <summary>
        /// Output up to the end of a screen ("===" alone on a line) or a question that waits for an
        /// answer, once the output has been still for a moment.
        /// </summary>
        string Next()
        {
            var until = DateTime.Now.AddSeconds(60);
            lock (output)
            {
                while (true)
                {
                    int before = output.Length;
                    Monitor.Wait(output, 300);
                    string text = output.ToString(read, output.Length - read);
                    var last = text.TrimEnd('\r', '\n').Split('\n').LastOrDefault() ?? "";
                    bool waiting = last == "===" || last.StartsWith("alert:") || last.StartsWith("ask:") || last.StartsWith("sheet:") || process.HasExited;
                    if ((waiting && output.Length == before) || DateTime.Now > until)
                    {
                        read = output.Length;
                        return text;
                    }
                }
            }
        }

        /// <summary>Waits for the app to end the host and returns all it showed since the last command.</summary>
        public string Ended()
        {
            process.WaitForExit(30000);
            process.WaitForExit();
            lock (output)
                return Screen += output.ToString(read, output.Length - read);
        }

        public void Dispose()
        {
            try { process.Kill(true); } catch (InvalidOperationException) { }
            process.WaitForExit();
        }
    }
}
