namespace PetReader_SW
{
	partial class frmMain
	{
		private System.ComponentModel.IContainer components = null;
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmMain));
			this.lblPort = new System.Windows.Forms.Label();
			this.cmbPort = new System.Windows.Forms.ComboBox();
			this.btnConnect = new System.Windows.Forms.Button();
			this.btnDisconnect = new System.Windows.Forms.Button();
			this.lblReader = new System.Windows.Forms.Label();
			this.lblStatus = new System.Windows.Forms.Label();
			this.btnSettings = new System.Windows.Forms.Button();
			this.btnBluetooth = new System.Windows.Forms.Button();
			this.cmbLanguage = new System.Windows.Forms.ComboBox();
			this.btnUpdates = new System.Windows.Forms.Button();
			this.progressBar = new System.Windows.Forms.ProgressBar();
			this.SuspendLayout();
			// 
			// lblPort
			// 
			resources.ApplyResources(this.lblPort, "lblPort");
			this.lblPort.Name = "lblPort";
			// 
			// cmbPort
			// 
			resources.ApplyResources(this.cmbPort, "cmbPort");
			this.cmbPort.Name = "cmbPort";
			this.cmbPort.FormattingEnabled = true;
			// 
			// btnConnect
			// 
			resources.ApplyResources(this.btnConnect, "btnConnect");
			this.btnConnect.Name = "btnConnect";
			this.btnConnect.UseVisualStyleBackColor = true;
			this.btnConnect.Click += new System.EventHandler(this.btnConnect_Click);
			// 
			// btnDisconnect
			// 
			resources.ApplyResources(this.btnDisconnect, "btnDisconnect");
			this.btnDisconnect.Name = "btnDisconnect";
			this.btnDisconnect.Enabled = false;
			this.btnDisconnect.UseVisualStyleBackColor = true;
			this.btnDisconnect.Click += new System.EventHandler(this.btnDisconnect_Click);
			// 
			// lblReader
			// 
			resources.ApplyResources(this.lblReader, "lblReader");
			this.lblReader.Name = "lblReader";
			// 
			// lblStatus
			// 
			resources.ApplyResources(this.lblStatus, "lblStatus");
			this.lblStatus.Name = "lblStatus";
			// 
			// btnSettings
			// 
			resources.ApplyResources(this.btnSettings, "btnSettings");
			this.btnSettings.Name = "btnSettings";
			this.btnSettings.Enabled = false;
			this.btnSettings.UseVisualStyleBackColor = true;
			this.btnSettings.Click += new System.EventHandler(this.btnSettings_Click);
			// 
			// btnBluetooth
			// 
			resources.ApplyResources(this.btnBluetooth, "btnBluetooth");
			this.btnBluetooth.Name = "btnBluetooth";
			this.btnBluetooth.UseVisualStyleBackColor = true;
			this.btnBluetooth.Click += new System.EventHandler(this.btnBluetooth_Click);
			// 
			// cmbLanguage
			// 
			resources.ApplyResources(this.cmbLanguage, "cmbLanguage");
			this.cmbLanguage.Name = "cmbLanguage";
			this.cmbLanguage.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbLanguage.Items.AddRange(new object[] {
			resources.GetString("cmbLanguage.Items"),
			resources.GetString("cmbLanguage.Items1"),
			resources.GetString("cmbLanguage.Items2"),
			resources.GetString("cmbLanguage.Items3")});
			this.cmbLanguage.SelectedIndexChanged += new System.EventHandler(this.cmbLanguage_SelectedIndexChanged);
			// 
			// btnUpdates
			// 
			resources.ApplyResources(this.btnUpdates, "btnUpdates");
			this.btnUpdates.Name = "btnUpdates";
			this.btnUpdates.UseVisualStyleBackColor = true;
			this.btnUpdates.Click += new System.EventHandler(this.btnUpdates_Click);
			// 
			// progressBar
			// 
			resources.ApplyResources(this.progressBar, "progressBar");
			this.progressBar.Name = "progressBar";
			// 
			// frmMain
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.lblPort);
			this.Controls.Add(this.cmbPort);
			this.Controls.Add(this.btnConnect);
			this.Controls.Add(this.btnDisconnect);
			this.Controls.Add(this.lblReader);
			this.Controls.Add(this.lblStatus);
			this.Controls.Add(this.btnSettings);
			this.Controls.Add(this.btnBluetooth);
			this.Controls.Add(this.cmbLanguage);
			this.Controls.Add(this.btnUpdates);
			this.Controls.Add(this.progressBar);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.Name = "frmMain";
			this.Load += new System.EventHandler(this.frmMain_Load);
			this.Shown += new System.EventHandler(this.frmMain_Shown);
			this.ResumeLayout(false);
		}

		private System.Windows.Forms.Label lblPort;
		private System.Windows.Forms.ComboBox cmbPort;
		private System.Windows.Forms.Button btnConnect;
		private System.Windows.Forms.Button btnDisconnect;
		private System.Windows.Forms.Label lblReader;
		private System.Windows.Forms.Label lblStatus;
		private System.Windows.Forms.Button btnSettings;
		private System.Windows.Forms.Button btnBluetooth;
		private System.Windows.Forms.ComboBox cmbLanguage;
		private System.Windows.Forms.Button btnUpdates;
		private System.Windows.Forms.ProgressBar progressBar;
	}
}
