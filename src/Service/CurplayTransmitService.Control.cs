/*
 * Static control surface for the Windows service, used by the control window. The static
 * constructor resolves the service name once from [Service] Name in the default config file. It
 * falls back to d2cptsvc when the value is null or loading throws. Status queries turn any failure
 * into null. Install and Uninstall run the framework installer on the entry assembly, and Start
 * and Stop send commands without waiting for the new state.
 */
using System.Configuration.Install;
using System.Reflection;
using System.ServiceProcess;
using Solrovan.CurplayTransmitter.Common;
using Solrovan.CurplayTransmitter.Utils;

namespace Solrovan.CurplayTransmitter.Service
{
    public partial class CurplayTransmitService : ServiceBase
    {
        // Static/Constants //

        public const string DEFAULT_SERVICE_NAME = "d2cptsvc";
        public static readonly string SERVICE_NAME;

        /// <summary>
        /// A bare catch is used so that a missing or unreadable config file cannot break type
        /// initialization; any exception leaves the default name.
        /// </summary>
        static CurplayTransmitService()
        {
            try
            {
                using(var ini = Ini.Load(Common.Config.DEFAULT_CONFIG_NAME, true))
                {
                    SERVICE_NAME = ini["Service"]["Name"].AsString ?? DEFAULT_SERVICE_NAME;
                }
            }
            catch
            {
                SERVICE_NAME = DEFAULT_SERVICE_NAME;
            }
        }

        public static ServiceControllerStatus? CheckStatus()
        {
            try
            {
                // Reading Status for a service that does not exist throws, and the catch below
                // turns that into null.
                using (var service = new ServiceController(SERVICE_NAME))
                {
                    return service.Status;
                }
            }
            catch
            {
                return null;
            }
        }

        public static void Install()
        {
            // This is the same as running installutil on the entry executable, which runs every
            // [RunInstaller] class in it; "/u" below reverses it.
            ManagedInstallerClass.InstallHelper(new[] { Assembly.GetEntryAssembly().Location });
        }

        public static void Uninstall()
        {
            ManagedInstallerClass.InstallHelper(new[] { "/u", Assembly.GetEntryAssembly().Location });
        }

        public static void Start()
        {
            var controller = new ServiceController(SERVICE_NAME);
            controller.Start();
        }

        public static void Stop()
        {
            var controller = new ServiceController(SERVICE_NAME);
            controller.Stop();
        }
    }
}
