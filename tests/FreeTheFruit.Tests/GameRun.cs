// Runs the game as the README's start command does: the server stand-in on a free port and the
// launcher pointed at it, each with its own data folder, with typed commands piped in.
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

// The games run in real time, so the test classes run one at a time and their timings hold.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace FreeTheFruit.Tests
{
    public sealed class GameRun : IDisposable
    {
        public readonly string DataFolder = Path.Combine(Path.GetTempPath(), "ftf-test-" + Guid.NewGuid().ToString("N"));
        readonly int port;
        readonly string minVersion;
        Process server;
        /// <summary>The game's locale (LC_ALL), when set.</summary>
        public string Locale;
        readonly System.Text.StringBuilder serverLog = new System.Text.StringBuilder();

        public GameRun(bool withServer = true, string minVersion = null)
        {
            Directory.CreateDirectory(DataFolder);
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            this.minVersion = minVersion;
            if (withServer) StartServer();
        }

        /// <summary>Stops the server stand-in, if running, and starts it again on its saved state.</summary>
        public void StartServer()
        {
            if (server != null && !server.HasExited) { server.Kill(true); server.WaitForExit(); }
            var info = Start("FreeTheFruit.Server.dll");
            info.Environment["FREETHEFRUIT_SERVER_PORT"] = port.ToString();
            if (minVersion != null) info.Environment["FREETHEFRUIT_MIN_VERSION"] = minVersion;
            server = Process.Start(info);
            server.OutputDataReceived += (s, e) => { lock (serverLog) serverLog.AppendLine(e.Data); };
            server.BeginOutputReadLine();
            for (int i = 0; i < 100; i++)
            {
                try { using (new TcpClient("127.0.0.1", port)) return; }
                catch (SocketException) { Thread.Sleep(100); }
            }
        }

        /// <summary>Changes the server stand-in's saved state, then starts it again on it.</summary>
        public void EditServerState(Action<System.Text.Json.Nodes.JsonNode> edit)
        {
            var file = Path.Combine(DataFolder, "server.json");
            var state = System.Text.Json.Nodes.JsonNode.Parse(File.ReadAllText(file));
            edit(state);
            File.WriteAllText(file, state.ToJsonString());
            StartServer();
        }

        ProcessStartInfo Start(string dll)
        {
            var info = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, dll))
            {
                RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true,
                WorkingDirectory = AppContext.BaseDirectory,
            };
            info.Environment["FREETHEFRUIT_DATA"] = DataFolder;
            return info;
        }

        /// <summary>The game, pointed at this run's server and data folder, as the start command runs it.</summary>
        internal ProcessStartInfo Game()
        {
            var info = Start("FreeTheFruit.Launcher.dll");
            info.Environment["FREETHEFRUIT_API"] = "http://127.0.0.1:" + port;
            if (Locale != null) info.Environment["LC_ALL"] = Locale;
            return info;
        }

        /// <summary>Starts the game, types the commands (one a line) and returns all it printed, then what the server logged.</summary>
        public string Play(params string[] commands)
        {
            using (var game = Process.Start(Game()))
            {
                var error = game.StandardError.ReadToEndAsync();
                var output = game.StandardOutput.ReadToEndAsync();
                game.StandardInput.Write(string.Join("\n", commands) + "\nquit\n");
                game.StandardInput.Close();
                if (!game.WaitForExit(120000)) game.Kill(true);
                Thread.Sleep(200);
                lock (serverLog)
                {
                    var log = output.Result + error.Result + serverLog;
                    serverLog.Clear();
                    return log;
                }
            }
        }

        /// <summary>Saves the rescued fruit with the hash AppSettings keeps under "tmp" (SHA-1 of
        /// "id-token-fruit"), and sets each of the given settings to True.</summary>
        public void SaveRescuedFruit(int fruit, params string[] flags)
        {
            var file = Path.Combine(DataFolder, "settings.json");
            var settings = System.Text.Json.Nodes.JsonNode.Parse(File.ReadAllText(file));
            settings["user.fruitblended"] = fruit.ToString();
            foreach (var flag in flags) settings[flag] = "True";
            var hash = System.Security.Cryptography.SHA1.HashData(System.Text.Encoding.UTF8.GetBytes($"{settings["user.id"]}-{settings["user.token"]}-{fruit}"));
            settings["tmp"] = Convert.ToBase64String(hash).Replace("+", "-").Replace("/", "_");
            File.WriteAllText(file, settings.ToJsonString());
        }

        public void Dispose()
        {
            if (server != null && !server.HasExited) server.Kill(true);
            try { Directory.Delete(DataFolder, true); } catch (IOException) { }
        }
    }
}
