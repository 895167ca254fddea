namespace PetReader_SW
{
    public partial class frmReaderSettings
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.Button btnOk;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnApplySettings;
        private System.Windows.Forms.Panel panelBasicConfig;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanelBottomBar;
        private System.Windows.Forms.ProgressBar progressBar;
        private System.Windows.Forms.Button btnDefaults;
        private System.Windows.Forms.FlowLayoutPanel flowTasks;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmReaderSettings));
            this.btnOk = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnApplySettings = new System.Windows.Forms.Button();
            this.panelBasicConfig = new System.Windows.Forms.Panel();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.tableLayoutPanelBottomBar = new System.Windows.Forms.TableLayoutPanel();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.btnDefaults = new System.Windows.Forms.Button();
            this.flowTasks = new System.Windows.Forms.FlowLayoutPanel();
            this.tableLayoutPanel1.SuspendLayout();
            this.tableLayoutPanelBottomBar.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnOk
            // 
            resources.ApplyResources(this.btnOk, "btnOk");
            this.btnOk.Name = "btnOk";
            this.btnOk.UseVisualStyleBackColor = true;
            this.btnOk.Click += new System.EventHandler(this.BtnOkClick);
            // 
            // btnCancel
            // 
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.BtnCancelClick);
            // 
            // btnApplySettings
            // 
            resources.ApplyResources(this.btnApplySettings, "btnApplySettings");
            this.btnApplySettings.Name = "btnApplySettings";
            this.btnApplySettings.UseVisualStyleBackColor = true;
            this.btnApplySettings.Click += new System.EventHandler(this.BtnApplySettingsClick);
            // 
            // panelBasicConfig
            // 
            resources.ApplyResources(this.panelBasicConfig, "panelBasicConfig");
            this.panelBasicConfig.Name = "panelBasicConfig";
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.Controls.Add(this.tableLayoutPanelBottomBar, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.panelBasicConfig, 0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            // 
            // tableLayoutPanelBottomBar
            // 
            resources.ApplyResources(this.tableLayoutPanelBottomBar, "tableLayoutPanelBottomBar");
            this.tableLayoutPanelBottomBar.Controls.Add(this.btnApplySettings, 2, 0);
            this.tableLayoutPanelBottomBar.Controls.Add(this.btnOk, 3, 0);
            this.tableLayoutPanelBottomBar.Controls.Add(this.btnCancel, 4, 0);
            this.tableLayoutPanelBottomBar.Controls.Add(this.progressBar, 0, 0);
            this.tableLayoutPanelBottomBar.Controls.Add(this.btnDefaults, 1, 0);
            this.tableLayoutPanelBottomBar.Name = "tableLayoutPanelBottomBar";
            // 
            // progressBar
            // 
            resources.ApplyResources(this.progressBar, "progressBar");
            this.progressBar.Name = "progressBar";
            // 
            // btnDefaults
            // 
            resources.ApplyResources(this.btnDefaults, "btnDefaults");
            this.btnDefaults.Name = "btnDefaults";
            this.btnDefaults.UseVisualStyleBackColor = true;
            this.btnDefaults.Click += new System.EventHandler(this.BtnDefaultsClick);
            // 
            // flowTasks
            // 
            this.flowTasks.AutoSize = true;
            this.flowTasks.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.flowTasks.Dock = System.Windows.Forms.DockStyle.Top;
            this.flowTasks.Name = "flowTasks";
            // 
            // frmReaderSettings
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.SystemColors.GradientInactiveCaption;
            this.Controls.Add(this.tableLayoutPanel1);
            this.Controls.Add(this.flowTasks);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "frmReaderSettings";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.F_FormClosed);
            this.Load += new System.EventHandler(this.FrmReaderSettingsLoad);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.tableLayoutPanelBottomBar.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
