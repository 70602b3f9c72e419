using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace Quaravel.Tests
{
    public class SvctlTests
    {
        // out/svctl.exe of the repository that holds this test assembly
        static string Run(params string[] args)
        {
            DirectoryInfo dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "out", "svctl.exe"))) dir = dir.Parent;
            var psi = new ProcessStartInfo("mono", "\"" + Path.Combine(dir.FullName, "out", "svctl.exe") + "\" " + string.Join(" ", args))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            using (Process p = Process.Start(psi))
            {
                string output = p.StandardOutput.ReadToEnd();
                Assert.True(p.WaitForExit(30000));
                return output;
            }
        }

        [Fact]
        public void TooFewArgumentsPrintsUsage()
        {
            Assert.Contains("Usage:        svctl <login> <password> <host> <port> <command>", Run("admin", "secret"));
        }

        [Fact]
        public void NothingListeningPrintsFailed()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            string output = Run("admin", "secret", "127.0.0.1", port.ToString(), "server_stats");
            Assert.Matches(@"FAILED:\s*\S", output);
        }
    }
}
