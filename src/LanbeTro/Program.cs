using System.ServiceProcess;

namespace LanbeTro
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main()
        {
            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[] 
			{ 
				new Service1()
			};

			// ServiceBase.Run blocks until the service stops and requires the service control
			// manager.
			ServiceBase.Run(ServicesToRun);
        }
    }
}
