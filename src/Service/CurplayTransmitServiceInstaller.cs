/*
 * Registers the service with Windows when the framework installer runs on this assembly. The
 * service runs as LocalSystem with automatic start, under the name chosen by
 * CurplayTransmitService. A name other than the default adds an instance suffix to the display
 * name. Install rewrites the executable path before registration, so the service is started with a
 * --service argument.
 */
using System.ComponentModel;
using System.Configuration.Install;
using System.Linq;
using System.ServiceProcess;

namespace Solrovan.CurplayTransmitter.Service
{
    [RunInstaller(true)]
    public class CurplayTransmitServiceInstaller : Installer
    {
        public CurplayTransmitServiceInstaller()
        {
            var serviceProcessInstaller = new ServiceProcessInstaller();
            // LocalSystem needs no credentials, so Username and Password stay null and the
            // installer does not ask for an account.
            serviceProcessInstaller.Account = ServiceAccount.LocalSystem;
            serviceProcessInstaller.Username = null;
            serviceProcessInstaller.Password = null;

            var serviceInstaller = new ServiceInstaller();
            serviceInstaller.ServiceName = CurplayTransmitService.SERVICE_NAME;
            serviceInstaller.DisplayName = "Solrovan II Curplay Transmit Service";
            serviceInstaller.Description = "";
            serviceInstaller.StartType = ServiceStartMode.Automatic;

            // Add instance information
            var instance = CurplayTransmitService.SERVICE_NAME;
            // A non-default name adds a suffix to the display name. For example,
            // "d2cptsvc_studio2" gives "Solrovan II Curplay Transmit Service (studio2)"; leading
            // '_', '-' and ' ' are trimmed.
            if (instance != CurplayTransmitService.DEFAULT_SERVICE_NAME)
            {
                // When the name does not start with the default, the whole name becomes the
                // suffix, so "relay" gives "Solrovan II Curplay Transmit Service (relay)".
                if (instance.StartsWith(CurplayTransmitService.DEFAULT_SERVICE_NAME))
                {
                    instance = instance.Substring(CurplayTransmitService.DEFAULT_SERVICE_NAME.Length);
                }

                instance = instance.TrimStart("_- ".ToArray());

                serviceInstaller.DisplayName += " (" + instance + ")";
            }

            Installers.Add(serviceProcessInstaller);
            Installers.Add(serviceInstaller);
        }

        public override void Install(System.Collections.IDictionary stateSaver)
        {
            // The path is quoted so that a folder containing spaces survives, for example app.exe
            // in such a folder becomes "\"...\\app.exe\" --service". The rewrite has to come
            // before base.Install, which registers the service with this value.
            Context.Parameters["assemblypath"] = "\"" + Context.Parameters["assemblypath"] + "\" --service";
            base.Install(stateSaver);
        }
    }
}
