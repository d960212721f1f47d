namespace Solrovan.CurplayTransmitter.Control
{
    partial class ServiceControlWindow
    {
        private bool _disposed = false;

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// components owns the status timer, so disposing it stops the polling.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (_disposed)
                return;
            if (disposing && (components != null))
                components.Dispose();

            _disposed = true;
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ServiceControlWindow));
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.startToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.stopToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.removeLogEventSourceCheckBox = new System.Windows.Forms.ToolStripMenuItem();
            this.notifyIcon = new System.Windows.Forms.NotifyIcon(this.components);
            this.updateTimer = new System.Windows.Forms.Timer(this.components);
            this.closedMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.saveMenu = new System.Windows.Forms.ToolStripMenuItem();
            startButton = new global::System.Windows.Forms.Button();
            stopButton = new global::System.Windows.Forms.Button();
            statusLabel = new global::System.Windows.Forms.Label();
            checkStatusTimer = new global::System.Windows.Forms.Timer(components);
            installButton = new global::System.Windows.Forms.Button();
            uninstallButton = new global::System.Windows.Forms.Button();
            serviceNameLabel = new global::System.Windows.Forms.Label();
            this.contextMenuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.BackColor = System.Drawing.SystemColors.MenuBar;
            this.contextMenuStrip1.Font = new System.Drawing.Font("Tahoma", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(1)));
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.startToolStripMenuItem,
            this.stopToolStripMenuItem,
            this.removeLogEventSourceCheckBox,
            this.saveMenu,
            this.closedMenu});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new System.Drawing.Size(287, 117);
            // 
            // startToolStripMenuItem
            // 
            this.startToolStripMenuItem.Name = "startToolStripMenuItem";
            this.startToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.S)));
            this.startToolStripMenuItem.Size = new System.Drawing.Size(286, 24);
            this.startToolStripMenuItem.Text = "Start service";
            this.startToolStripMenuItem.Click += new System.EventHandler(this.startToolStripMenuItem_Click);
            // 
            // stopToolStripMenuItem
            // 
            this.stopToolStripMenuItem.Name = "stopToolStripMenuItem";
            this.stopToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.O)));
            this.stopToolStripMenuItem.Size = new System.Drawing.Size(286, 24);
            this.stopToolStripMenuItem.Text = "Stop service";
            this.stopToolStripMenuItem.Click += new System.EventHandler(this.stopToolStripMenuItem_Click);
            // 
            // removeLogEventSourceCheckBox
            // 
            this.removeLogEventSourceCheckBox.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.removeLogEventSourceCheckBox.CheckOnClick = true;
            this.removeLogEventSourceCheckBox.Font = new System.Drawing.Font("Tahoma", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(1)));
            this.removeLogEventSourceCheckBox.Name = "removeLogEventSourceCheckBox";
            this.removeLogEventSourceCheckBox.Size = new System.Drawing.Size(286, 24);
            this.removeLogEventSourceCheckBox.Text = "Remove the logging source when stopping service";
            this.removeLogEventSourceCheckBox.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            // 
            // notifyIcon
            // 
            this.notifyIcon.BalloonTipText = "The service control window is minimized to the toolbar";
            this.notifyIcon.BalloonTipTitle = "Solrovan II Curplay Transmit Service";
            this.notifyIcon.ContextMenuStrip = this.contextMenuStrip1;
            this.notifyIcon.Icon = ((System.Drawing.Icon)(resources.GetObject("notifyIcon.Icon")));
            this.notifyIcon.Text = "Solrovan II Curplay Transmit Service";
            this.notifyIcon.Visible = true;
            // 
            // updateTimer
            // 
            this.updateTimer.Enabled = true;
            this.updateTimer.Interval = 1;
            this.updateTimer.Tick += new System.EventHandler(this.updateTimer_Tick);
            // 
            // closedMenu
            // 
            this.closedMenu.Font = new System.Drawing.Font("Tahoma", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(1)));
            this.closedMenu.Name = "closedMenu";
            this.closedMenu.Size = new System.Drawing.Size(286, 24);
            this.closedMenu.Text = "Close";
            this.closedMenu.Click += new System.EventHandler(this.closedMenu_Click);
            // 
            // saveMenu
            // 
            this.saveMenu.Name = "saveMenu";
            this.saveMenu.Size = new System.Drawing.Size(286, 24);
            this.saveMenu.Text = "Save attempted broadcasted commercials";
            this.saveMenu.Click += new System.EventHandler(this.saveMenu_Click);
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
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.ClientSize = new global::System.Drawing.Size(304, 138);
            this.Controls.Add(serviceNameLabel);
            this.Controls.Add(uninstallButton);
            this.Controls.Add(installButton);
            this.Controls.Add(statusLabel);
            this.Controls.Add(stopButton);
            this.Controls.Add(startButton);
            this.Font = new System.Drawing.Font("Tahoma", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(1)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(5, 4, 5, 4);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ServiceControlWindow";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Solrovan II Curplay Transmit Service";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Control_FormClosing);
            this.Load += new System.EventHandler(this.Control_Load);
            this.Load += new global::System.EventHandler(ServiceControlWindow_Load);
            this.contextMenuStrip1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
        private System.Windows.Forms.ToolStripMenuItem closedMenu;
        private System.Windows.Forms.ToolStripMenuItem startToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem stopToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem removeLogEventSourceCheckBox;
        private System.Windows.Forms.ToolStripMenuItem saveMenu;
        private System.Windows.Forms.Timer updateTimer;
        private System.Windows.Forms.NotifyIcon notifyIcon;

    }
}
