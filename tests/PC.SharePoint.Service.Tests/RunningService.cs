/*
 * Starts the built service executable under mono-service in its build output folder, after copying
 * the test farm description there. It waits until the three endpoints accept TCP connections
 * before any test runs. Tests read settings and endpoint addresses from the service's own
 * configuration and build encrypted tokens and WCF channels from them. Stop or Dispose ends the
 * process with SIGTERM. Parallel test runs are switched off for the assembly because every fixture
 * starts a service on the same configured ports.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.ServiceModel;
using System.Text;
using System.Threading;
using Service.Types;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace PC.SharePoint.Service.Tests
{
    /// <summary>The built service started under mono-service in its output folder; Dispose stops it.</summary>
    public sealed class RunningService : IDisposable
    {
        public readonly string Bin;
        public readonly Configuration Config;
        private readonly Process process;
        private readonly StringBuilder output = new StringBuilder();

        public RunningService()
        {
            // The trailing slash is trimmed so that Parent is the real parent: a base directory
            // ending in bin/Debug/net48/ gives "Debug" as the configuration.
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/'));
            string configuration = dir.Parent.Name;
            while (!Directory.Exists(Path.Combine(dir.FullName, "013_Valnenix"))) dir = dir.Parent;
            // dir is now the first ancestor that holds the service project's folder (the loop
            // throws once dir runs out of parents); the service's output for the same
            // configuration lies below it.
            Bin = Path.Combine(dir.FullName, "013_Valnenix", "bin", configuration, "net48");
            Config = ConfigurationManager.OpenExeConfiguration(Path.Combine(Bin, "PC.SharePoint.Service.exe"));
            // On each start, overwrites the file named by the FarmDescription setting with this
            // project's Farm.xml.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Farm.xml"), Path.Combine(Bin, Setting("FarmDescription")), true);
            // A new lock file name for each start, so a lock left by an earlier run does not keep
            // mono-service from starting.
            string lockFile = Path.Combine(Path.GetTempPath(), "pcsvc-" + Guid.NewGuid().ToString("N") + ".lock");
            process = new Process { StartInfo = new ProcessStartInfo("mono-service", "-l:" + lockFile + " --debug PC.SharePoint.Service.exe")
                { WorkingDirectory = Bin, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true } };
            // Output lines arrive on another thread, so writing and reading the buffer share one
            // lock.
            process.OutputDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
            process.Start();
            process.BeginOutputReadLine();
            // Polls every 200 ms for up to 60 seconds; if the process exits or time runs out, the
            // process is stopped and the exception carries the output gathered so far.
            for (var end = DateTime.Now.AddSeconds(60); !Ports.All(Listening); Thread.Sleep(200))
                if (process.HasExited || DateTime.Now > end) { Dispose(); throw new TimeoutException("Service did not start: " + Output); }
        }

        public string Output { get { lock (output) return output.ToString(); } }
        public string Setting(string key) { return Config.AppSettings.Settings[key].Value; }
        public Uri Address(string service)
        {
            var services = (System.ServiceModel.Configuration.ServicesSection)Config.GetSection("system.serviceModel/services");
            // Takes the first base address of the service named "Service." plus the given name, or
            // null when it is not a string.
            return services.Services["Service." + service].Host.BaseAddresses[0].BaseAddress is string a ? new Uri(a) : null;
        }
        public int[] Ports { get { return new[] { "ContentTransferService", "TargetService", "DownloadService" }.Select(s => Address(s).Port).ToArray(); } }

        public static bool Listening(int port)
        {
            // Any failed connect ends in the catch; a connect still pending after one second also
            // counts as not listening.
            try { using (var c = new TcpClient()) return c.ConnectAsync("127.0.0.1", port).Wait(1000) && c.Connected; }
            catch (Exception) { return false; }
        }

        /// <summary>The token as AuthenticationTokenValidator checks it: <paramref name="text"/> AES-encrypted with the configured key and IV.</summary>
        public AuthenticationToken Token(string oem, string text)
        {
            using (var aes = Aes.Create())
            {
                var bytes = Encoding.ASCII.GetBytes(text);
                // Key and IV are base64 settings; Aes.Create defaults to CBC with PKCS7 padding.
                var encryptor = aes.CreateEncryptor(Convert.FromBase64String(Setting("AuthenticationTokenKey")), Convert.FromBase64String(Setting("AuthenticationTokenIV")));
                return new AuthenticationToken(encryptor.TransformFinalBlock(bytes, 0, bytes.Length), oem);
            }
        }

        public T Client<T>(string service, bool streamed)
        {
            // Streamed mode is for the download and import services; messages may be up to
            // int.MaxValue bytes.
            var binding = new NetTcpBinding(SecurityMode.None) { MaxReceivedMessageSize = int.MaxValue, TransferMode = streamed ? TransferMode.Streamed : TransferMode.Buffered,
                OpenTimeout = TimeSpan.FromSeconds(10), SendTimeout = TimeSpan.FromSeconds(30), ReceiveTimeout = TimeSpan.FromSeconds(30) };
            return new ChannelFactory<T>(binding, new EndpointAddress(Address(service))).CreateChannel();
        }

        /// <summary>Sends SIGTERM (mono-service then runs OnStop) and waits for the exit; true if it exited in time.</summary>
        public bool Stop()
        {
            if (process.HasExited) return true;
            // kill sends SIGTERM; this waits at most 5 seconds for kill itself to finish.
            using (var kill = Process.Start("kill", "-TERM " + process.Id)) kill.WaitForExit(5000);
            // The second WaitForExit, without a timeout, also waits until the redirected output
            // has been read, so Output holds the service's last log lines.
            if (process.WaitForExit(30000)) { process.WaitForExit(); return true; }
            // If the process is still running after 30 seconds, it is killed outright and false is
            // returned.
            process.Kill();
            return false;
        }

        public void Dispose() { Stop(); process.Dispose(); }
    }
}
