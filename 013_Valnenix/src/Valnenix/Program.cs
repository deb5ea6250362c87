using System.ServiceProcess;
using Valnenix.PowerControls.SharePoint.Service;

namespace Valnenix
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main()
        {
            ServiceBase[] ServicesToRun;
            
            ServicesToRun = new ServiceBase[] { new ContentTransferServiceBase() };
            
            ServiceBase.Run(ServicesToRun);
        }
    }
}
