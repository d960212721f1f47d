/*
 * Wraps Windows service control by service name: reading a service's status, starting it, stopping
 * it, and uninstalling the transmitter service. GetStatus opens a short-lived ServiceController on
 * each call, and IsServiceInstalled and IsServiceRunning are both built from it, so every check
 * asks the service manager afresh. StartService and StopService check the current state before
 * acting. UninstallService removes the service first and the event log source second, each under
 * its own try.
 */
using System;
using System.Diagnostics;
using System.ServiceProcess;
using Solrovan.CurplayTransmitter.Service;

namespace Solrovan.CurplayTransmitter.Common
{
    /// <summary>
    /// Services by name for the control window. A failure is logged and never thrown, because the
    /// window calls these from its constructor, timer and menu without try.
    /// </summary>
    public static class ServiceInstaller
    {
        /// <summary>
        /// Both the window and the installed service take the name from
        /// CurplayTransmitService.SERVICE_NAME.
        /// </summary>
        public static string GetCurplayTransmitService()
        {
            return CurplayTransmitService.SERVICE_NAME;
        }

        public static string GetAlert2CreatorsService()
        {
            // When the [Alert2Creators] Service value gives a null AsString, the fixed name
            // "Alert2Creators" is used.
            return Config.Instance.Ini["Alert2Creators"]["Service"].AsString ?? "Alert2Creators";
        }

        /// <summary>
        /// Null when the service is not installed or cannot be asked, as in
        /// CurplayTransmitService.CheckStatus.
        /// </summary>
        static ServiceControllerStatus? GetStatus(string serviceName)
        {
            try
            {
                using (var controller = new ServiceController(serviceName))
                {
                    // Creating the controller does not contact the service manager, but reading
                    // Status does, and it throws InvalidOperationException for an unknown service
                    // name.
                    return controller.Status;
                }
            }
            catch
            {
                return null;
            }
        }

        public static bool IsServiceInstalled(string serviceName)
        {
            // Any readable status counts as installed, so a stopped service still gives true here.
            return GetStatus(serviceName).HasValue;
        }

        public static bool IsServiceRunning(string serviceName)
        {
            // A null status compares unequal to Running, so a missing service gives false. A
            // service in StartPending also gives false.
            return GetStatus(serviceName) == ServiceControllerStatus.Running;
        }

        public static void StartService(string serviceName)
        {
            try
            {
                using (var controller = new ServiceController(serviceName))
                {
                    // Start throws on a service that is already running, so it is called only for
                    // other states; a StartPending service still reaches Start.
                    if (controller.Status != ServiceControllerStatus.Running)
                        controller.Start();
                }
            }
            catch (Exception ex)
            {
                Log.Write("Не удалось запустить сервис " + serviceName + ": " + ex.Message, LogType.Error);
            }
        }

        public static void StopService(string serviceName)
        {
            try
            {
                using (var controller = new ServiceController(serviceName))
                {
                    // Any state other than Stopped, StopPending included, leads to a Stop call; an
                    // exception from that call is logged below.
                    if (controller.Status != ServiceControllerStatus.Stopped)
                        controller.Stop();
                }
            }
            catch (Exception ex)
            {
                Log.Write("Не удалось остановить сервис " + serviceName + ": " + ex.Message, LogType.Error);
            }
        }

        public static void UninstallService(bool removeLogSource)
        {
            try
            {
                // A failed uninstall is only logged, so the removal of the log source below still
                // runs.
                CurplayTransmitService.Uninstall();
            }
            catch (Exception ex)
            {
                Log.Write("Не удалось удалить сервис: " + ex.Message, LogType.Error);
            }

            if (!removeLogSource)
                return;

            try
            {
                // SourceExists is checked first because DeleteEventSource throws for a source that
                // is not registered.
                if (EventLog.SourceExists(Log.EVTLOG_SOURCE))
                    EventLog.DeleteEventSource(Log.EVTLOG_SOURCE);
            }
            catch (Exception ex)
            {
                Log.Write("Не удалось удалить источник журнала событий: " + ex.Message, LogType.Error);
            }
        }
    }
}
