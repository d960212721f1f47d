using System;
using System.Threading.Tasks;
using System.Windows.Forms;
using Solrovan.CurplayTransmitter.Common;

namespace Solrovan.CurplayTransmitter.Control
{
    using Service;
    using System.ServiceProcess;

    /// <summary>
    /// Shows the service state and offers only the actions valid for that state.
    /// </summary>
    public class ServiceControlWindow : Form
    {
        private global::System.ComponentModel.IContainer components;
        private Button startButton;
        private Button stopButton;
        private Label statusLabel;
        private Timer checkStatusTimer;
        private Button installButton;
        private Button uninstallButton;
        private Label serviceNameLabel;
        public ServiceControlWindow()
        {
            InitializeComponent();
        }

        private void SetStatusText(String status)
        {
            statusLabel.Text = "Status: " + status;
        }

        /// <summary>
        /// This runs on load and every second from the timer. A button disabled on click is
        /// therefore set again from the real state at the next tick.
        /// </summary>
        private void CheckServiceStatus()
        {
            ServiceControllerStatus? status = CurplayTransmitService.CheckStatus();

            // Not installed, so only Install is offered.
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

                // Paused offers only Stop; this window has no resume.
                case ServiceControllerStatus.Paused:
                    SetStatusText("Paused");

                    startButton.Enabled = false;
                    stopButton.Enabled = true;
                    installButton.Enabled = false;
                    uninstallButton.Enabled = true;
                    break;

                // While a state change is pending, neither Start nor Stop is offered.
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

                // Other pending states leave the buttons as they were.
                default:
                    SetStatusText("Status Changing");
                    break;
            }
        }

        private async void startButton_Click(object sender, EventArgs e)
        {
            // The button is disabled at once so a second click cannot queue another request before
            // the next status check.
            startButton.Enabled = false;

            // The service call runs off the UI thread so the window stays responsive. The message
            // box is marshalled back with Invoke and blocks this task until closed, so the log
            // line is written after the dialog is dismissed.
            await Task.Run(() =>
            {
                try
                {
                    CurplayTransmitService.Start();
                }
                catch(Exception ex)
                {
                    this.Invoke(new Action(() =>
                    {
                        MessageBox.Show(this, ex.Message, "Error");
                    }));

                    Log.Write("Не удалось запустить сервис: " + ex.Message, LogType.Error);
                }
            });
        }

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
        /// Installing or removing a service needs administrator rights; without them the failure
        /// appears in the message box.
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

        private void ServiceControlWindow_Load(object sender, EventArgs e)
        {
            serviceNameLabel.Text = "Service: " + CurplayTransmitService.SERVICE_NAME;
            CheckServiceStatus();
        }

        private void checkStatusTimer_Tick(object sender, EventArgs e)
        {
            CheckServiceStatus();
        }

        /// <summary>
        /// components owns the status timer, so disposing it stops the polling.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new global::System.ComponentModel.Container();
            startButton = new global::System.Windows.Forms.Button();
            stopButton = new global::System.Windows.Forms.Button();
            statusLabel = new global::System.Windows.Forms.Label();
            checkStatusTimer = new global::System.Windows.Forms.Timer(components);
            installButton = new global::System.Windows.Forms.Button();
            uninstallButton = new global::System.Windows.Forms.Button();
            serviceNameLabel = new global::System.Windows.Forms.Label();
            this.SuspendLayout();
            //
            // startButton
            //
            startButton.Location = new global::System.Drawing.Point(75, 101);
            startButton.Name = "startButton";
            startButton.Size = new global::System.Drawing.Size(75, 23);
            startButton.TabIndex = 0;
            startButton.Text = "Start";
            startButton.UseVisualStyleBackColor = true;
            startButton.Click += new global::System.EventHandler(startButton_Click);
            //
            // stopButton
            //
            stopButton.Location = new global::System.Drawing.Point(156, 101);
            stopButton.Name = "stopButton";
            stopButton.Size = new global::System.Drawing.Size(75, 23);
            stopButton.TabIndex = 1;
            stopButton.Text = "Stop";
            stopButton.UseVisualStyleBackColor = true;
            stopButton.Click += new global::System.EventHandler(stopButton_Click);
            //
            // statusLabel
            //
            statusLabel.AutoSize = true;
            statusLabel.Location = new global::System.Drawing.Point(72, 40);
            statusLabel.Name = "statusLabel";
            statusLabel.Size = new global::System.Drawing.Size(35, 13);
            statusLabel.TabIndex = 2;
            statusLabel.Text = "status";
            //
            // checkStatusTimer
            //
            checkStatusTimer.Enabled = true;
            checkStatusTimer.Interval = 1000;
            checkStatusTimer.Tick += new global::System.EventHandler(checkStatusTimer_Tick);
            //
            // installButton
            //
            installButton.Location = new global::System.Drawing.Point(75, 72);
            installButton.Name = "installButton";
            installButton.Size = new global::System.Drawing.Size(75, 23);
            installButton.TabIndex = 3;
            installButton.Text = "Install";
            installButton.UseVisualStyleBackColor = true;
            installButton.Click += new global::System.EventHandler(installButton_Click);
            //
            // uninstallButton
            //
            uninstallButton.Location = new global::System.Drawing.Point(156, 72);
            uninstallButton.Name = "uninstallButton";
            uninstallButton.Size = new global::System.Drawing.Size(75, 23);
            uninstallButton.TabIndex = 4;
            uninstallButton.Text = "Uninstall";
            uninstallButton.UseVisualStyleBackColor = true;
            uninstallButton.Click += new global::System.EventHandler(uninstallButton_Click);
            //
            // serviceNameLabel
            //
            serviceNameLabel.AutoSize = true;
            serviceNameLabel.Location = new global::System.Drawing.Point(72, 17);
            serviceNameLabel.Name = "serviceNameLabel";
            serviceNameLabel.Size = new global::System.Drawing.Size(51, 13);
            serviceNameLabel.TabIndex = 5;
            serviceNameLabel.Text = "d2cptsvc";
            //
            // ServiceControlWindow
            //
            this.AutoScaleDimensions = new global::System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = global::System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new global::System.Drawing.Size(304, 138);
            this.Controls.Add(serviceNameLabel);
            this.Controls.Add(uninstallButton);
            this.Controls.Add(installButton);
            this.Controls.Add(statusLabel);
            this.Controls.Add(stopButton);
            this.Controls.Add(startButton);
            this.FormBorderStyle = global::System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ServiceControlWindow";
            this.ShowIcon = false;
            this.StartPosition = global::System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Solrovan II - Curplay Transmit Service";
            this.Load += new global::System.EventHandler(ServiceControlWindow_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
