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
			LangManager.SetLang(Properties.Settings.Default.Language);
			cmbLanguage.SelectedIndex = Array.IndexOf(languages, LangManager.GetLang());

			List<string> ports = new List<string>(ReaderCom.AvailableConnections());
			usb_ports = ValbelioLprUSB.AvailableConnections();
			ports.AddRange(usb_ports);
			if (!ports.Contains(Properties.Settings.Default.COM_Port)) ports.Add(Properties.Settings.Default.COM_Port);
			cmbPort.Items.AddRange(ports.ToArray());
			cmbPort.Text = Properties.Settings.Default.COM_Port;
		}

		private void btnConnect_Click(object sender, EventArgs e)
		{
			btnConnect.Enabled = false;
			string port = cmbPort.Text;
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

		private void cmbLanguage_SelectedIndexChanged(object sender, EventArgs e)
		{
			LangManager.SetLang(languages[cmbLanguage.SelectedIndex]);
			Properties.Settings.Default.Language = languages[cmbLanguage.SelectedIndex];
			Properties.Settings.Default.Save();
			LangManager.ApplyCulture(this);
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
			string text = reader == null ? "" : string.Format(LangManager.GetLabel("ReaderInfo"), reader.DeviceName, reader.DeviceID, reader.SoftwareVersion);
			BeginInvoke((MethodInvoker)delegate
			{
				lblReader.Text = text;
				btnDisconnect.Enabled = btnSettings.Enabled = reader != null;
			});
		}
	}
}
