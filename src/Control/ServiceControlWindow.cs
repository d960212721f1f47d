/*
 * Runs a tray-based control window for two Windows services obtained from
 * ServiceInstaller.GetAlert2CreatorsService and GetCurplayTransmitService. The constructor starts
 * them when neither is running. Control_Load minimizes the window and starts updateTimer. Each
 * updateTimer_Tick checks whether either service is installed and running, updates the tray menu
 * checks and tooltip to match, and launches the configured start-command file once per running
 * period, tracked by _started. Control_FormClosing keeps the program alive and minimized while
 * either service is installed. saveMenu_Click exports commercial entries from the XML source named
 * in the configuration.
 */
using Solrovan.CurplayTransmitter.Common;
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using Solrovan.CurplayTransmitter.Helpers;

namespace Solrovan.CurplayTransmitter.Control
{
    public partial class ServiceControlWindow : Form
    {
        /// <summary>
        /// Set once the start-command process has been launched for the current running period. It
        /// is cleared when both services stop or neither is installed, so the next running period
        /// launches the process again.
        /// </summary>
        private bool _started;

        public ServiceControlWindow()
        {
            InitializeComponent();

            // Calls the start handler directly, with null sender and args, which that handler
            // never reads. This runs the elevated service executable and starts both services
            // before the window is shown.
            if (!(ServiceInstaller.IsServiceRunning(ServiceInstaller.GetAlert2CreatorsService()) ||
                  ServiceInstaller.IsServiceRunning(ServiceInstaller.GetCurplayTransmitService())))
            {
                startToolStripMenuItem_Click(null, null);
            }

            // Replaces the 1 ms interval set in InitializeComponent. Config.Instance must already
            // be assigned before this window is constructed, as Program's --config branch does.
            updateTimer.Interval = Config.Instance.TimerInterval;
            notifyIcon.Text = Application.ProductName;
        }

        private void Control_Load(object sender, EventArgs e)
        {
            try
            {
                if (DesignMode)
                {
                    return;
                }

                // Polling runs from load onward. The window then drops to the tray area and shows
                // the balloon text configured in the designer.
                updateTimer.Start();
                WindowState = FormWindowState.Minimized;
                notifyIcon.ShowBalloonTip(500);
            }
            catch (Exception ex)
            {
                // The exception is logged and then rethrown, so a load failure still reaches the
                // caller.
                Log.Write(ex.ToString() + Environment.NewLine + ex.StackTrace, LogType.Error);
                throw;
            }
        }

        private void Control_FormClosing(object sender, FormClosingEventArgs e)
        {
            // If either service is still installed, the close is cancelled, the window only
            // minimizes and polling resumes. Once neither is installed, the form really closes,
            // and the tray icon is disposed so it does not stay in the notification area.
            updateTimer.Stop();
            if (ServiceInstaller.IsServiceInstalled(ServiceInstaller.GetAlert2CreatorsService()) ||
                ServiceInstaller.IsServiceInstalled(ServiceInstaller.GetCurplayTransmitService()))
            {
                e.Cancel = true;
                this.WindowState = FormWindowState.Minimized;
                updateTimer.Start();
            }
            else
            {
                Hide();
                notifyIcon.Dispose();
            }
        }

        private void updateTimer_Tick(object sender, EventArgs e)
        {
            if ((ServiceInstaller.IsServiceInstalled(ServiceInstaller.GetAlert2CreatorsService()) ||
                 ServiceInstaller.IsServiceInstalled(ServiceInstaller.GetCurplayTransmitService())))
            {
                if (ServiceInstaller.IsServiceRunning(ServiceInstaller.GetAlert2CreatorsService()) ||
                    ServiceInstaller.IsServiceRunning(ServiceInstaller.GetCurplayTransmitService()))
                {
                    if (!_started)
                    {
                        // The process object is disposed straight after Start. That releases only
                        // this handle; the launched program keeps running.
                        var alert2CreatorsProcess = new Process();
                        alert2CreatorsProcess.StartInfo.FileName = Config.Instance.A2CStartCmdFile;
                        alert2CreatorsProcess.StartInfo.Arguments = "";
                        alert2CreatorsProcess.Start();
                        alert2CreatorsProcess.Dispose();
                        _started = true;
                    }
                    // In the running state the Stop item is checked and Start is unchecked. The
                    // stopped state reverses this, and when neither service is installed both are
                    // cleared.
                    if (startToolStripMenuItem.Checked != false)
                    {
                        startToolStripMenuItem.Checked = false;
                    }

                    if (stopToolStripMenuItem.Checked != true)
                    {
                        stopToolStripMenuItem.Checked = true;
                    }

                    // The tooltip is rewritten only when it lacks the state word, so it changes
                    // once per state change rather than on every tick.
                    if (!notifyIcon.Text.Contains("started"))
                    {
                        notifyIcon.Text = Application.ProductName + " service is \nstarted";
                    }
                }
                else
                {
                    _started = false;
                    if (startToolStripMenuItem.Checked != true)
                    {
                        startToolStripMenuItem.Checked = true;
                    }

                    if (stopToolStripMenuItem.Checked != false)
                    {
                        stopToolStripMenuItem.Checked = false;
                    }

                    if (!notifyIcon.Text.Contains("stopped"))
                    {
                        notifyIcon.Text = Application.ProductName + " service is \nstopped";
                    }
                }
            }
            else
            {
                _started = false;
                startToolStripMenuItem.Checked = false;
                stopToolStripMenuItem.Checked = false;
                notifyIcon.Text = Application.ProductName;
            }
        }

        private void startToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The check is cleared at once; the next timer tick sets it to the actual service
            // state.
            startToolStripMenuItem.Checked = false;
            // The service executable is passed to Tools.RunProcessInstallerAsAdmin first. Only
            // then are both services started through ServiceInstaller, in a fixed order.
            Tools.RunProcessInstallerAsAdmin(
                "Solrovan.CurplayTransmitter.Service.exe");
            ServiceInstaller.StartService(ServiceInstaller.GetAlert2CreatorsService());
            ServiceInstaller.StartService(ServiceInstaller.GetCurplayTransmitService());
        }

        private void stopToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Both services are stopped, then UninstallService runs, and the menu checkbox decides
            // whether the logging source is removed too. After this, ticks see neither service
            // installed, which lets Close end the program.
            stopToolStripMenuItem.Checked = false;
            ServiceInstaller.StopService(ServiceInstaller.GetAlert2CreatorsService());
            ServiceInstaller.StopService(ServiceInstaller.GetCurplayTransmitService());
            ServiceInstaller.UninstallService(removeLogEventSourceCheckBox.Checked);
        }

        private void closedMenu_Click(object sender, EventArgs e)
        {
            // Control_FormClosing decides whether this only minimizes or ends the program.
            Close();
        }

        /// <summary>
        /// Saves the commercials (TYPE C or Р) of the on-air list as an ELEM_LIST document; with
        /// [Xml] PlayerName set, only that player's items, as the Transmitter filters them.
        /// </summary>
        private void saveMenu_Click(object sender, EventArgs e)
        {
            try
            {
                // An empty or null PlayerName keeps every ELEM. Otherwise an ELEM without a
                // PLAYER_NAME attribute is dropped. A missing TYPE counts as an empty string and
                // is excluded; a TYPE of " C " matches after Trim. Elements("ELEM_LIST") returns
                // the root only when the root has that name, so any other root yields an empty
                // list.
                string playerName = Config.Instance.Ini["Xml"]["PlayerName"].AsString;
                var commercials = XDocument.Load(Config.Instance.Ini["Xml"]["Source"].AsString)
                    .Elements("ELEM_LIST").Elements("ELEM")
                    .Where(elem => playerName.IsNullOrEmpty() || elem.Attribute("PLAYER_NAME")?.Value == playerName)
                    .Where(elem => new[] { "C", "Р" }.Contains((elem.Element("TYPE")?.Value ?? "").Trim()))
                    .ToList();

                // The file is written only when the user confirms the dialog. Adding the loaded
                // elements, which still have a parent, to the new root copies them.
                using (var dialog = new SaveFileDialog { Filter = "XML (*.xml)|*.xml" })
                {
                    if (dialog.ShowDialog(this) == DialogResult.OK)
                    {
                        new XDocument(new XElement("ELEM_LIST", commercials)).Save(dialog.FileName);
                    }
                }
            }
            catch (Exception ex)
            {
                // Load, parse and save failures are logged and shown to the user; nothing
                // propagates from the menu handler.
                Log.Write("Не удалось сохранить рекламные блоки: " + ex.Message, LogType.Error);
                MessageBox.Show(this, ex.Message, "Error");
            }
        }

    }
}
