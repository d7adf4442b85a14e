using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;
using Xunit;

namespace ServiceWrapper.Tests
{
    // Each test starts the built service under mono-service, as the README does, and ends what it
    // started; they stay in one class because the server they watch listens on port 8000.
    public class NorbenorUtilityServiceTests
    {
        private static String Run(String file, String args)
        {
            ProcessStartInfo info = new ProcessStartInfo(file, args);
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            info.RedirectStandardError = true;
            using (Process proc = Process.Start(info))
            {
                String output = proc.StandardOutput.ReadToEnd();
                proc.WaitForExit();
                return output.Trim();
            }
        }

        private static bool Within(int seconds, Func<bool> condition)
        {
            for (DateTime end = DateTime.Now.AddSeconds(seconds); DateTime.Now < end; Thread.Sleep(500))
            {
                if (condition())
                {
                    return true;
                }
            }
            return false;
        }

        private static bool Answers()
        {
            try
            {
                using (WebClient client = new WebClient())
                {
                    client.DownloadString("http://127.0.0.1:8000/");
                }
                return true;
            }
            catch (WebException)
            {
                return false;
            }
        }

        // The server is found as the child of the service's pid, never by name.
        private static String Server(String service)
        {
            return Run("pgrep", "-P " + service);
        }

        private static bool Alive(String pid)
        {
            String stat = Run("ps", "-o stat= -p " + pid);
            return stat != "" && !stat.StartsWith("Z");
        }

        // Returns the service's pid, from its own lock file.
        private static String StartService()
        {
            String lockFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".lock");
            String exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ServiceWrapper.exe");
            Run("mono-service", "-l:" + lockFile + " " + exe);
            String service = "";
            Assert.True(Within(20, () => File.Exists(lockFile) && (service = File.ReadAllText(lockFile).Trim()) != ""));
            return service;
        }

        // SIGTERM to the service, as the README stops it; returns the pid of the server it ran.
        private static String Stop(String service)
        {
            String server = Server(service);
            Run("kill", service);
            Within(20, () => !Alive(service));
            return server;
        }

        // Ends what a test started, the server too should the service have left it running.
        private static void End(String service, String server)
        {
            Run("kill", "-9 " + server + " " + Stop(service));
        }

        [Fact]
        public void StartRunsTheServer()
        {
            String service = StartService();
            try
            {
                Assert.True(Within(20, Answers));
            }
            finally
            {
                End(service, "");
            }
        }

        [Fact]
        public void WatchStartsTheServerAgainAfterItExits()
        {
            String service = StartService();
            try
            {
                Assert.True(Within(20, Answers));
                String first = Server(service);
                Run("kill", first);
                Assert.True(Within(70, () => Answers() && Server(service) != first));
            }
            finally
            {
                End(service, "");
            }
        }

        [Fact]
        public void StopEndsTheServer()
        {
            String service = StartService();
            String server = "";
            try
            {
                Assert.True(Within(20, Answers));
                server = Stop(service);
                Assert.True(Within(20, () => !Alive(server)));
            }
            finally
            {
                End(service, server);
            }
        }
    }
}
