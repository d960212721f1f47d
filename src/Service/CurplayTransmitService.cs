using System.ServiceProcess;
using Solrovan.CurplayTransmitter.Common;

namespace Solrovan.CurplayTransmitter.Service
{
    partial class CurplayTransmitService : ServiceBase
    {
        public CurplayTransmitService()
        {
            // The name must match the registered service for the service control manager to
            // dispatch to it.
            ServiceName = CurplayTransmitService.SERVICE_NAME;
        }

        private Common.Transmitter _transmitter;

        /// <summary>
        ///     When implemented in a derived class, executes when a Start command is sent to the service by the Service Control
        ///     Manager (SCM) or when the operating system starts (for a service that starts automatically).
        ///     Specifies actions to take when the service starts.
        /// </summary>
        /// <param name="args">Data passed by the start command.</param>
        protected override void OnStart(string[] args)
        {
            // Config.Instance must be set before the service runs, as Program does for
            // "--service".
            _transmitter = new Common.Transmitter(Config.Instance);
        }

        /// <summary>
        ///     When implemented in a derived class, executes when a Stop command is sent to the service by the Service Control
        ///     Manager (SCM). Specifies actions to take when a service stops running.
        /// </summary>
        protected override void OnStop()
        {
            // OnStop assumes OnStart has run and created the transmitter.
            _transmitter.Dispose();
        }
    }
}
