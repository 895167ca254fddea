using System;
using System.Collections.Generic;
using System.Windows.Forms;
using GarlaFen;

namespace PetReader_SW
{
	/// <summary>
	/// Main window: picks a port, connects a reader through ReaderManager and opens the other windows.
	/// </summary>
	public partial class frmMain : Form
	{
		IList<string> usb_ports;
		/// <summary>
		/// The order must match the four items of cmbLanguage, since a selected index picks its
		/// code here.
		/// </summary>
		static readonly string[] languages = { "en", "es", "pt", "fr" };

		public frmMain()
		{
			InitializeComponent();
			ReaderManager.Instance.ConnectionMessage += Instance_ConnectionMessage;
			ReaderManager.Instance.ConnectionError += Instance_ConnectionMessage;
			ReaderManager.Instance.ConnectionResult += Instance_ConnectionResult;
			ReaderManager.Instance.ActiveDeviceChange += Instance_ActiveDeviceChange;
		}

		private void frmMain_Load(object sender, EventArgs e)
		{
			// Mono saves a string setting still at its default as empty; set, the port is kept for the next start.
			Properties.Settings.Default.COM_Port = Properties.Settings.Default.COM_Port;
			LangManager.SetLang(Properties.Settings.Default.Language);
			// Setting the index raises cmbLanguage_SelectedIndexChanged, which saves the language
			// and reapplies the culture.
			cmbLanguage.SelectedIndex = Array.IndexOf(languages, LangManager.GetLang());

			List<string> ports = new List<string>(ReaderCom.AvailableConnections());
			usb_ports = ValbelioLprUSB.AvailableConnections();
			ports.AddRange(usb_ports);
			// The saved port stays in the list even when it is not found now, so it can still be
			// picked or shown.
			if (!ports.Contains(Properties.Settings.Default.COM_Port)) ports.Add(Properties.Settings.Default.COM_Port);
			cmbPort.Items.AddRange(ports.ToArray());
			cmbPort.Text = Properties.Settings.Default.COM_Port;
		}

		private void frmMain_Shown(object sender, EventArgs e)
		{
			if (SoftwareUpdater.TimeToCheck()) check_updates(false);
		}

		private void btnConnect_Click(object sender, EventArgs e)
		{
			// ConnectionResult enables this again, so only one connection test runs at a time.
			btnConnect.Enabled = false;
			string port = cmbPort.Text;
			// Only names found as USB at load connect as ValbelioLprUSB; any other text, typed or
			// saved, is opened as a serial port at 9600 baud.
			if (usb_ports.Contains(port))
				ReaderManager.Instance.TestNewConnectionAsync(new ValbelioLprUSB(port));
			else
				ReaderManager.Instance.TestNewConnectionAsync(new ReaderCom(port, 9600));
		}

		private void btnDisconnect_Click(object sender, EventArgs e)
		{
			ReaderManager.Instance.RemoveDevice();
		}

		private void btnSettings_Click(object sender, EventArgs e)
		{
			using (frmReaderSettings f = new frmReaderSettings())
				f.ShowDialog(this);
		}

		private void btnBluetooth_Click(object sender, EventArgs e)
		{
			ReaderProtocol reader = ReaderManager.Instance.ActiveDevice;
			using (frmBluetooth f = new frmBluetooth(reader == null ? "" : reader.PortName))
				f.ShowDialog(this);
		}

		private void btnUpdates_Click(object sender, EventArgs e)
		{
			check_updates(true);
		}

		/// <summary>
		/// Looks for a newer program, and for the connected reader's newer firmware and Bluetooth
		/// firmware, and offers each one found for download.
		/// </summary>
		void check_updates(bool report_none)
		{
			// The check date is saved before any lookup, so a lookup that throws still counts for
			// TimeToCheck.
			SoftwareUpdater.UpdateLastCheckDate(DateTime.Now);
			Properties.Settings.Default.Save();

			bool found = false;
			SoftwareUpdater.UpdateInformation info;
			SoftwareUpdater updater = new SoftwareUpdater(Application.ProductName, Application.ProductVersion, new VersionStringCompare());
			if (updater.FindUpdate(out info))
			{
				found = true;
				offer(updater, Application.ProductName + " " + info.Version, info.Message, info.FileUri, null);
			}

			ReaderProtocol reader = ReaderManager.Instance.ActiveDevice;
			if (reader != null)
				foreach (IReaderReprogram u in reader.Updateables())
				{
					updater = new SoftwareUpdater(u.FolderName, u.GetCurrentVersion(), u.VersionComparer(), reader.HardwareVersion, u.GetCurrentBtVersion());
					if (updater.FindUpdate(out info))
					{
						found = true;
						offer(updater, u.Name + " " + info.Version, info.Message, info.FileUri, null);
					}
					// Each offer attaches its own handlers to the updater, so the Bluetooth lookup
					// gets a new one; with a shared one, one download would raise both
					// completions.
					updater = new SoftwareUpdater(u.FolderName, u.GetCurrentVersion(), u.VersionComparer(), reader.HardwareVersion, u.GetCurrentBtVersion());
					if (updater.FindBtUpdate(out info))
					{
						found = true;
						offer(updater, "Bluetooth " + info.VersionBt, info.Message, info.FileUriBt, reader.PortName);
					}
				}

			// The check at start stays silent when nothing is found; only the button reports it.
			if (!found && report_none) MessageBox.Show(this, LangManager.GetLabel("NoUpdate"), btnUpdates.Text);
		}

		/// <summary>
		/// A Bluetooth firmware (bt_port set) is sent to the reader on that port once downloaded.
		/// </summary>
		void offer(SoftwareUpdater updater, string name, string notes, string uri, string bt_port)
		{
			if (MessageBox.Show(this, string.Format(LangManager.GetLabel("UpdateFound"), name, notes), btnUpdates.Text, MessageBoxButtons.YesNo) != DialogResult.Yes) return;

			// The updater raises these off the UI thread.
			updater.Progress += (s, e) => BeginInvoke((MethodInvoker)delegate { progressBar.Value = e.ProgressPercentage; });
			updater.DownloadComplete += (s, e) => BeginInvoke((MethodInvoker)delegate { download_complete(e, bt_port); });
			updater.StartDownload(uri);
		}

		void download_complete(DownloadCompleteEventArgs e, string bt_port)
		{
			progressBar.Value = 0;
			if (!e.Successful)
				MessageBox.Show(this, e.Error, btnUpdates.Text);
			else if (bt_port == null)
				MessageBox.Show(this, string.Format(LangManager.GetLabel("Downloaded"), e.Filename), btnUpdates.Text);
			else
			{
				// The reader lets go of its port so the firmware can be sent over it.
				ReaderManager.Instance.RemoveDevice();
				using (BluetoothUpdate f = new BluetoothUpdate(e.Filename, bt_port))
					f.ShowDialog(this);
			}
		}

		private void cmbLanguage_SelectedIndexChanged(object sender, EventArgs e)
		{
			LangManager.SetLang(languages[cmbLanguage.SelectedIndex]);
			Properties.Settings.Default.Language = languages[cmbLanguage.SelectedIndex];
			Properties.Settings.Default.Save();
			LangManager.ApplyCulture(this);
			// Rewrites the reader line in the new language.
			Instance_ActiveDeviceChange(this, e);
		}

		// ReaderManager raises its events on the connection and ping threads.
		void Instance_ConnectionMessage(object sender, StatusEventArgs e)
		{
			BeginInvoke((MethodInvoker)delegate { lblStatus.Text = e.Message; });
		}

		void Instance_ConnectionResult(object sender, ResultEventArgs e)
		{
			BeginInvoke((MethodInvoker)delegate { btnConnect.Enabled = true; });
		}

		void Instance_ActiveDeviceChange(object sender, EventArgs e)
		{
			ReaderProtocol reader = ReaderManager.Instance.ActiveDevice;
			// The text is built on the raising thread; only the control updates are posted.
			string text = reader == null ? "" : string.Format(LangManager.GetLabel("ReaderInfo"), reader.DeviceName, reader.DeviceID, reader.SoftwareVersion);
			BeginInvoke((MethodInvoker)delegate
			{
				lblReader.Text = text;
				// Disconnect and Settings are usable only while a reader is active.
				btnDisconnect.Enabled = btnSettings.Enabled = reader != null;
			});
		}
	}
}
