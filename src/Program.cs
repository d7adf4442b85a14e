using System.ServiceProcess;

namespace ServiceWrapper
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main()
        {
            ServiceBase[] servicesToRun;
            servicesToRun = new ServiceBase[] 
            { 
                new NorbenorUtilityService() 
            };
            // Blocks while the services run; works only when launched by the service control
            // manager.
            ServiceBase.Run(servicesToRun);
        }
    }
}
