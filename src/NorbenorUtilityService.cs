using System;
using System.Threading;
using System.Diagnostics;
using System.ServiceProcess;
using System.IO;

namespace ServiceWrapper
{
    public partial class NorbenorUtilityService : ServiceBase
    {
        private Timer timer = null;
        private static Process runserver;
        // Held by CheckStatus and OnStop, so no check runs while the service stops.
        private readonly Object sync = new Object();

        // return new process 
        private Process startAppHelper(String[] fileNames, String args)
        {
            Process proc = new Process();
            proc.StartInfo.UseShellExecute = false;
            proc.StartInfo.CreateNoWindow = true;
            proc.StartInfo.FileName = null;
            proc.StartInfo.Arguments = args;

            foreach (String file in fileNames)
            {
                // if paths exists, use it
                if (File.Exists(file))
                {
                    // No break, so the last existing path in the list wins.
                    proc.StartInfo.FileName = file;
                }
            }

            // Empty here means no listed path exists; the caller treats that as failure.
            if (!String.IsNullOrEmpty(proc.StartInfo.FileName))
            {
                proc.Start();
                return proc;
            }

            return null; // couldn't find the executable we needed
        }

        private bool startApp()
        {
            // the location of the executable process can change, I set it to configuring via Resources... 
            if (runserver == null)
            {
                runserver = startAppHelper(
                    Properties.Resources.runserverNames.Split(';'),
                    Properties.Resources.runserverArgs
                );
            }

            // The process may have exited already, so a started process can still count as
            // failure.
            if (runserver != null && !runserver.HasExited)
            {
                return true;
            }
            return false;
        }

        // Check the status (frequently) of the processes and start the apps if they are not running
        public void CheckStatus(Object stateInfo)
        {
            lock (sync)
            {
                // No timer means the service has stopped, and a late check starts nothing.
                if (this.timer != null && (runserver == null || runserver.HasExited))
                {
                    // Cleared so startApp, which only launches when the field is null, starts a fresh
                    // process.
                    runserver?.Dispose();
                    runserver = null;
                    startApp();
                }
            }

        }

        public NorbenorUtilityService()
        {
            InitializeComponent();
        }

        protected override void OnStart(string[] args)
        {
            if (startApp())
            {
                // First check after 1.5 seconds, then every 60 seconds; no timer runs if the first
                // start failed.
                this.timer = new System.Threading.Timer(
                    new System.Threading.TimerCallback(this.CheckStatus),
                    null,
                    1500,
                    60000);
            }
            else
            {
                // Throwing from OnStart makes the service fail to start.
                throw new ApplicationException("Error Starting Application");
            }
        }

        protected override void OnStop()
        {
            lock (sync)
            {
                if (runserver != null && !runserver.HasExited)
                {
                    runserver.Kill();
                }
                runserver?.Dispose();
                runserver = null;
                if (this.timer != null)
                {
                    this.timer.Dispose();
                    this.timer = null;
                }
            }
        }
    }
}
