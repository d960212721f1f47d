/*
 * Drives the service control window: a timer and the Load handler query the Windows service state
 * and switch the four buttons to match it. Each button disables itself at once and runs its
 * service action on a thread-pool task, so the UI thread stays free. No click handler re-enables a
 * button. That happens on the next CheckServiceStatus call, which sets all four buttons again from
 * the real state. Errors are shown in a message box on the UI thread and logged.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Forms;
using Solrovan.CurplayTransmitter.Common;

namespace Solrovan.CurplayTransmitter.Control
{
    using Service;
    using System.ServiceProcess;

    public partial class ServiceControlWindow : Form
    {
        private Button startButton;
        private Button stopButton;
        private Label statusLabel;
        /// <summary>
        /// Its Tick handler re-reads the service state; this is what restores buttons after a click
        /// handler has disabled one.
        /// </summary>
        private Timer checkStatusTimer;
        private Button installButton;
        private Button uninstallButton;
        private Label serviceNameLabel;

        private void SetStatusText(String status)
        {
            statusLabel.Text = "Status: " + status;
        }

        /// <summary>
        /// A null status means the service could not be queried, and it is shown as not installed,
        /// with only Install enabled. Each known state sets all four buttons, so earlier clicks do
        /// not leave stale enabled flags.
        /// </summary>
        private void CheckServiceStatus()
        {
            ServiceControllerStatus? status = CurplayTransmitService.CheckStatus();

            if (!status.HasValue)
            {
                SetStatusText("Not installed");

                startButton.Enabled = false;
                stopButton.Enabled = false;
                installButton.Enabled = true;
                uninstallButton.Enabled = false;
            }
            else
                switch (status.Value)
                {
                case ServiceControllerStatus.Running:
                    SetStatusText("Running");

                    startButton.Enabled = false;
                    stopButton.Enabled = true;
                    installButton.Enabled = false;
                    uninstallButton.Enabled = true;
                    break;

                case ServiceControllerStatus.Stopped:
                    SetStatusText("Stopped");

                    startButton.Enabled = true;
                    stopButton.Enabled = false;
                    installButton.Enabled = false;
                    uninstallButton.Enabled = true;
                    break;

                // Paused gets the same buttons as Running: Stop allowed, Start not.
                case ServiceControllerStatus.Paused:
                    SetStatusText("Paused");

                    startButton.Enabled = false;
                    stopButton.Enabled = true;
                    installButton.Enabled = false;
                    uninstallButton.Enabled = true;
                    break;

                // While a start or stop is in progress, Start and Stop are both disabled, but
                // Uninstall stays available.
                case ServiceControllerStatus.StopPending:
                    SetStatusText("Stopping");

                    startButton.Enabled = false;
                    stopButton.Enabled = false;
                    installButton.Enabled = false;
                    uninstallButton.Enabled = true;
                    break;

                case ServiceControllerStatus.StartPending:
                    SetStatusText("Starting");

                    startButton.Enabled = false;
                    stopButton.Enabled = false;
                    installButton.Enabled = false;
                    uninstallButton.Enabled = true;
                    break;

                // Other states, such as the pause or continue pending states, only change the text
                // and leave the buttons as the last tick set them.
                default:
                    SetStatusText("Status Changing");
                    break;
            }
        }

        /// <summary>
        /// The button is disabled before the await to block repeated clicks while Start runs.
        /// Invoke is synchronous, so on failure the worker waits until the message box is closed,
        /// and only then writes the log entry.
        /// </summary>
        private async void startButton_Click(object sender, EventArgs e)
        {
            startButton.Enabled = false;

            await Task.Run(() =>
            {
                try
                {
                    CurplayTransmitService.Start();
                }
                catch(Exception ex)
                {
                    // The owner-bound MessageBox must be shown on the UI thread, so the call is
                    // marshalled from the worker with Invoke.
                    this.Invoke(new Action(() =>
                    {
                        MessageBox.Show(this, ex.Message, "Error");
                    }));

                    Log.Write("Не удалось запустить сервис: " + ex.Message, LogType.Error);
                }
            });
        }

        /// <summary>
        /// Same pattern as startButton_Click, applied to stopping the service.
        /// </summary>
        private async void stopButton_Click(object sender, EventArgs e)
        {
            stopButton.Enabled = false;

            await Task.Run(() =>
            {
                try
                {
                    CurplayTransmitService.Stop();
                }
                    catch (Exception ex)
                {
                    this.Invoke(new Action(() =>
                    {
                        MessageBox.Show(this, ex.Message, "Error");
                    }));

                    Log.Write("Не удалось остановить сервис: " + ex.Message, LogType.Error);
                }
            });
        }

        /// <summary>
        /// Installation runs the installer on the worker thread; the timer later reports the new
        /// state and enables Start.
        /// </summary>
        private async void installButton_Click(object sender, EventArgs e)
        {
            installButton.Enabled = false;

            await Task.Run(() =>
            {
                try
                {
                    CurplayTransmitService.Install();
                }
                catch (Exception ex)
                {
                    this.Invoke(new Action(() =>
                    {
                        MessageBox.Show(this, ex.Message, "Error");
                    }));

                    Log.Write("Не удалось установить сервис: " + ex.Message, LogType.Error);
                }
            });
        }

        /// <summary>
        /// Same pattern for uninstalling; after success CheckStatus returns null and only Install
        /// is enabled again.
        /// </summary>
        private async void uninstallButton_Click(object sender, EventArgs e)
        {
            uninstallButton.Enabled = false;

            await Task.Run(() =>
            {
                try
                {
                    CurplayTransmitService.Uninstall();
                }
                catch (Exception ex)
                {
                    this.Invoke(new Action(() =>
                    {
                        MessageBox.Show(this, ex.Message, "Error");
                    }));

                    Log.Write("Не удалось удалить сервис: " + ex.Message, LogType.Error);
                }
            });
        }

        /// <summary>
        /// Shows the resolved service name and sets the buttons at once, so the form does not wait
        /// for the first timer tick.
        /// </summary>
        private void ServiceControlWindow_Load(object sender, EventArgs e)
        {
            serviceNameLabel.Text = "Service: " + CurplayTransmitService.SERVICE_NAME;
            CheckServiceStatus();
        }

        private void checkStatusTimer_Tick(object sender, EventArgs e)
        {
            CheckServiceStatus();
        }
    }
}
