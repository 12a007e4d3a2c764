/*
 * Entry point that hands one ICAPService to ServiceBase.Run, which expects the service control
 * manager to launch the process.
 */
namespace ICAPWebApiService
{
    using System.ServiceProcess;

    static class Program
    {
        static void Main()
        {
            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[] 
            { 
                new ICAPService() 
            };
            ServiceBase.Run(ServicesToRun);
        }
    }
}
