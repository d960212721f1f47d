/*
 * Picks the program mode from the first command-line argument, defaulting to --config. --config
 * requires administrator rights, registers the log event source and runs ServiceControlWindow.
 * --service hands CurplayTransmitService to the Service Control Manager. --debug opens a console
 * and builds a Transmitter directly until a key is pressed. Every mode assigns Config.Instance
 * first, and unhandled exceptions are logged.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.ServiceProcess;
using System.Windows.Forms;
using Solrovan.CurplayTransmitter.Common;
using Solrovan.CurplayTransmitter.Control;
using Solrovan.CurplayTransmitter.Service;

namespace Solrovan.CurplayTransmitter
{
    internal static class Program
    {
        #region API
        /// <summary>
        /// Native console calls, used only by --debug.
        /// </summary>
        [DllImport("Kernel32.dll", SetLastError = true)]
        private static extern IntPtr GetStdHandle(Int32 nStdHandle);
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern int AllocConsole();
        #endregion

        [STAThread]
        private static void Main(string[] args)
        {
            // Subscribed before the switch so failures in any mode are logged.
            AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;

            const int STD_OUTPUT_HANDLE = -11;

            // With no arguments the program runs --config. An unrecognized first argument matches
            // no case, and Main returns without doing anything.
            var command = (args.FirstOrDefault() ?? "--config");

            switch (command)
            {
                case "--config":
                    // Config is assigned before the admin check and before the window is built,
                    // because the window's constructor reads it.
                    Config.Instance = new Config();

                    Application.EnableVisualStyles();
                    Application.SetCompatibleTextRenderingDefault(false);

                    if (!IsAdmin())
                    {
                        MessageBox.Show("The program must be run as administrator", "Solrovan II Curplay Transmit Service",
                            MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return;
                    }

                    // Runs only after the admin check has passed.
                    Common.Log.RegisterEventSource();
                    Application.Run(new ServiceControlWindow());
                    break;
                case "--service":
                    Config.Instance = new Config();
                    StartService();
                    break;
                case "--debug":

                    // The new console's standard output handle is wrapped in a stream and made
                    // Console.Out. The writer uses code page 866 and AutoFlush, so each line
                    // appears at once.
                    AllocConsole();
                    var console = new System.IO.FileStream(new Microsoft.Win32.SafeHandles.SafeFileHandle(GetStdHandle(STD_OUTPUT_HANDLE), true), System.IO.FileAccess.Write);
                    var encoding = System.Text.Encoding.GetEncoding(866);
                    var standardOutput = new System.IO.StreamWriter(console, encoding) { AutoFlush = true };
                    Console.SetOut(standardOutput);

                    Console.WriteLine("Режим отладки");

                    Config.Instance = new Config();

                    // This is the same construction the service performs in OnStart. Main then
                    // blocks on ReadKey, and returning ends the process.
                    var transmitter = new Common.Transmitter(Config.Instance);

                    Console.WriteLine("Для закрытия нажмите любую кнопку");
                    Console.ReadKey();
                    break;
            }
        }

        private static void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // Logging failures are swallowed so the handler itself throws nothing.
            try
            {
                 Log.Write(e.ExceptionObject.ToString(), LogType.Error);
            }
            catch
            {
            }
        }

        public static void StartService()
        {
            // Blocks until the service stops, and works only when started by the Service Control
            // Manager.
            ServiceBase.Run(new CurplayTransmitService());
        }

        /// <summary>
        /// Under UAC this is true only for an elevated token, not merely for a member of the
        /// Administrators group.
        /// </summary>
        public static bool IsAdmin()
        {
            var id = WindowsIdentity.GetCurrent();
            var p = new WindowsPrincipal(id);
            return p.IsInRole(WindowsBuiltInRole.Administrator);
        }
    }
}
