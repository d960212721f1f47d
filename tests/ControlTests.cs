/*
 * Tests the service control window on a machine where the transmitter service is not installed.
 * Also tests the installer class's registration entries: the account, the service name and the
 * display name.
 */
using System;
using System.ServiceProcess;
using System.Windows.Forms;
using Solrovan.CurplayTransmitter.Common;
using Solrovan.CurplayTransmitter.Control;
using Solrovan.CurplayTransmitter.Service;
using Xunit;

namespace Solrovan.CurplayTransmitter.Tests
{
    public class ControlTests
    {
        [Fact]
        public void WindowShowsTheServiceAbsentAndClosesWhenNoneIsInstalled()
        {
            // An empty extra string gives settings with only the [Xml] and [Text] sections.
            // Config.Instance is set first so that readers such as GetAlert2CreatorsService find
            // these settings.
            Config.Instance = new TestFolder().Config("");

            var window = new ServiceControlWindow();
            window.Show();
            // Pending window messages are processed so that work queued by Show is done before the
            // controls are read.
            Application.DoEvents();

            Assert.Equal("Service: d2cptsvc", window.Controls["serviceNameLabel"].Text);
            // Assumes that no service named d2cptsvc exists on the test machine, so GetStatus
            // returns null.
            Assert.Equal("Status: Not installed", window.Controls["statusLabel"].Text);
            Assert.True(window.Controls["installButton"].Enabled);
            Assert.False(window.Controls["startButton"].Enabled);

            window.Close();
            // Closing a form shown without a dialog disposes it. The forced collection runs the
            // finalizers of the closed window inside this test.
            Assert.True(window.IsDisposed);
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        [Fact]
        public void InstallerRegistersTheServiceAsLocalSystem()
        {
            var installer = new CurplayTransmitServiceInstaller();

            // The order is checked: the process installer is at index 0 and the service installer
            // at index 1.
            var process = Assert.IsType<ServiceProcessInstaller>(installer.Installers[0]);
            // The full name is needed because the Common namespace has its own ServiceInstaller
            // class.
            var service = Assert.IsType<System.ServiceProcess.ServiceInstaller>(installer.Installers[1]);
            Assert.Equal(ServiceAccount.LocalSystem, process.Account);
            Assert.Equal("d2cptsvc", service.ServiceName);
            Assert.Equal("Solrovan II Curplay Transmit Service", service.DisplayName);
        }
    }
}
