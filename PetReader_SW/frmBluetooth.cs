/*
 * Dialog that lists Bluetooth devices with their serial port and address, pairs or unpairs the
 * selected device, and tests a reader connection on its port. Each long action stores a command
 * string in CommCmd and starts the single BGW_Connection worker. DoWork branches on that string,
 * and RunWorkerCompleted reads it again to update the list and buttons. A click on a list row
 * copies that row's port and colon-free address into _PortCom and _address, which the pair, unpair
 * and connect actions use. After pairing, the new port is found by comparing the port lists taken
 * before and after.
 */
using GarlaFen;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Resources;
using System.Windows.Forms;

namespace PetReader_SW
{
    public class frmBluetooth : Form
    {
        /// <summary>
        /// Variables
        /// </summary>

        private String _address = String.Empty;

        /// <summary>
        /// Port given to the constructor. Unpairing a row with this port also tells ReaderManager
        /// to remove its device.
        /// </summary>
        private String FormCurrentPort;
        /// <summary>
        /// Holds "discover_devices", "discover_devices_extended", "pair_device" or
        /// "connect_reader". Both worker handlers branch on it.
        /// </summary>
        private String CommCmd;

        /// <summary>
        /// Port of the selected row, or the new port found after a pairing.
        /// </summary>
        public String _PortCom = String.Empty;
        /// <summary>
        /// PIN typed in the pair prompt; the worker reads it.
        /// </summary>
        private String btpin;

        private ListView listBlutooth;
        private Button m_buttClose;
        private ColumnHeader Devices;
        private ColumnHeader Port;
        private ColumnHeader Address;
        private GroupBox m_groupEIDTag;
        private Button m_buttPair;
        private Button m_buttDiscovery;
        private ImageList m_imageList_Bluetooth;
        private BackgroundWorker bg_Devices;
        private BackgroundWorker BGW_Connection;
        private Button m_buttProtocol;
        private Button m_buttDisconnect;
        /// <summary>
        /// Cached discovery result; each entry holds name, port and address separated by 'µ'. While
        /// this is non-null, DoWork reuses it instead of querying again.
        /// </summary>
        private IList<String> devicenames = null;
        private System.ComponentModel.IContainer components = null;
        #region Initialize Component
        public frmBluetooth(String CurrentPort)
        {
            InitializeComponent();
            FormCurrentPort = CurrentPort;
        }
        #endregion

        #region Load
        /// <summary>
        /// Functions
        /// </summary>
        public void frmBluetooth_Load(object sender, EventArgs e)
        {
            // On load the list is filled from the remembered-device query; the cache is still null
            // at that point.
            DiscoverBluetooth(false);
        }
        #endregion

        #region Discover
        public void m_buttDiscovery_Click(object sender, EventArgs e)
        {
            // Setting the cache to null forces DoWork to query again, this time with the extended
            // search.
            if (devicenames != null)
            {
                devicenames.Clear();
                devicenames = null;
            }
            DiscoverBluetooth(true);
        }
        private void DiscoverBluetooth(bool extended)
        {
            // While a pairing or connection runs, a discovery request is ignored.
            if (BGW_Connection.IsBusy) return;
            // The completed handler re-enables only the list and Discovery. Pair, Protocol and
            // Disconnect wait for a row click.
            m_buttPair.Enabled = false;
            m_buttDiscovery.Enabled = false;
            m_buttDisconnect.Enabled = false;
            m_buttProtocol.Enabled = false;
            listBlutooth.Items.Clear();
            listBlutooth.Enabled = false;
            if (extended)
            {
                CommCmd = "discover_devices_extended";
            }
            else
            {
                CommCmd = "discover_devices";
            }
            try
            {
                if (!BGW_Connection.IsBusy)
                {
                    // The wait cursor set here is cleared in BGW_Connection_RunWorkerCompleted.
                    Application.UseWaitCursor = true;
                    Application.DoEvents();
                    BGW_Connection.RunWorkerAsync();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }
        /// <summary>
        /// Inserts a colon after every two characters of the trimmed input. The counter goes 1, 2,
        /// and on the third character it passes 2, so a colon is added and the counter resets to 1.
        /// For example, "001122AABBCC" becomes "00:11:22:AA:BB:CC" and "ABC" becomes "AB:C". An
        /// empty input returns an empty string.
        /// </summary>
        private String FormatAddressBluetooth(String address)
        {
            String value = String.Empty;
            int LengthCount = 0;
            foreach (char c in address.Trim().ToCharArray())
            {
                LengthCount++;
                if (LengthCount > 2)
                {
                    value += ":";
                    LengthCount = 1;
                }
                value += c.ToString();
            }
            return value;
        }
        #endregion

        #region Pair
        private void m_buttPair_Click(object sender, EventArgs e)
        {
            // InputBox returns an empty string when cancelled, so cancelling or clearing the
            // default "1234" does nothing.
            btpin = Microsoft.VisualBasic.Interaction.InputBox(Resource_Labels.MessageBoxBlueTooth_PIN,Resource_Labels.MessageBoxBlueTooth_title,"1234",200,200);
            if (btpin.Length>0)
            {
                CommCmd = "pair_device";
                // Pair stays disabled after the worker ends; only a later row click can enable it
                // again.
                m_buttPair.Enabled = false;
                if (!BGW_Connection.IsBusy)
                {
                    BGW_Connection.RunWorkerAsync();
                }
            }
        }
        #endregion

        #region Item Selected
        private void listBlutooth_Click(object sender, EventArgs e)
        {
            // The column index of each header selects the matching subitem. Removing the colons
            // reverses FormatAddressBluetooth.
            _PortCom = listBlutooth.SelectedItems[0].SubItems[Port.Index].Text.Trim();
            _address = listBlutooth.SelectedItems[0].SubItems[Address.Index].Text.Replace(":", "");
            // A row with a port is already paired, so Connect and Disconnect are offered; a row
            // with a blank port offers only Pair.
            if (_PortCom.Length > 0)
            {
                m_buttProtocol.Enabled = true;
                m_buttPair.Enabled = false;
                m_buttDisconnect.Enabled = true;
            }
            else
            {
                m_buttProtocol.Enabled = false;
                m_buttPair.Enabled = true;
                m_buttDisconnect.Enabled = false;
            }
        }
        #endregion

        #region Connect
        private void BGW_Connection_DoWork(object sender, DoWorkEventArgs e)
        {
            // DoWork runs off the UI thread, so the cursor change is marshalled with Invoke.
            this.Invoke(new MethodInvoker(delegate { Application.UseWaitCursor = true; this.UseWaitCursor = true; }));
            Application.DoEvents();
            // For pairing, 0 means success, 1 means pairing failed and 2 means the connect failed
            // or no new port appeared. Discovery leaves the result at 0.
            e.Result = 0;
            switch (CommCmd)
            {
                case "discover_devices":
                case "discover_devices_extended":
                    try
                    {
                        if (devicenames == null)
                        {
                            // The extended search asks for all devices. Otherwise the remembered
                            // devices are looked up against the currently available connections.
                            if (CommCmd == "discover_devices_extended")
                                devicenames = GarlaFen.BluetoothClass.GetDevicesBluetooth();
                            else
                                devicenames = GarlaFen.BluetoothClass.GetRememberedDevicesBluetooth(new List<String>(ReaderBluetooth.AvailableConnections()));
                        }
                    }
                    catch (Exception ex)
                    {
                        // If the query fails, the list is left empty, the result stays 0 and the
                        // error is shown.
                        this.Invoke(new MethodInvoker(delegate { MessageBox.Show(this, ex.Message, Resource_Labels.MessageBoxBlueTooth_title, MessageBoxButtons.OK, MessageBoxIcon.Error); }));
                        return;
                    }
                    // A dialog closed with its Close button stops here.
                    if (BGW_Connection.CancellationPending) return;
                    this.Invoke(new MethodInvoker(
                                 delegate
                                 {
                                     listBlutooth.Items.Clear();
                            })
                            );

                    // Each row is built on the worker and added through Invoke with image index 7,
                    // "bluetooth.png". For example, "NameµCOM5µ001122334455" becomes the row Name,
                    // COM5, 00:11:22:33:44:55.
                    foreach (String s in devicenames)
                    {
                        ListViewItem item = new ListViewItem();
                        item.ImageIndex = 7;
                        String[] line = s.Split('µ');
                        item.Text = line[0];
                        item.SubItems.Add(line[1]);
                        item.SubItems.Add(FormatAddressBluetooth(line[2]));
                        item.UseItemStyleForSubItems = false;
                        this.Invoke(new MethodInvoker(
                                 delegate
                                 {
                                     listBlutooth.Items.Add(item);
                                 })
                            );
                    }
                    break;
                case "pair_device":
                    // This snapshot, taken before pairing, lets the new port be found afterwards.
                    List<String> portsBefore = new List<String>(ReaderBluetooth.AvailableConnections());
                    if (GarlaFen.BluetoothClass.Pairbluetooth(_address, btpin))
                    {
                        if (!GarlaFen.BluetoothClass.Connect(_address))
                        {
                            e.Result = 2;
                        }
                    }
                    else
                    {
                        e.Result = 1;
                    }
                    Stopwatch sw = new Stopwatch();
                    sw.Start();
                    // After a pair and connect, polls until the port count grows past the snapshot, for at most 20000 ms.
                    while ((int)e.Result == 0 && ReaderBluetooth.AvailableConnections().Count <= portsBefore.Count && sw.ElapsedMilliseconds < 20000) { }

                    // A timeout sets the result to 2.
                    if (sw.ElapsedMilliseconds >= 20000)
                    {
                        e.Result = 2;
                    }
                    else
                    {
                        // The first port missing from the snapshot becomes _PortCom. This search
                        // also runs after a failed pair or connect, but then the completed handler
                        // shows an error instead of using the port.
                        List<String> portsAfter = new List<String>(ReaderBluetooth.AvailableConnections());
                        foreach (String s in portsAfter)
                        {
                            if (!portsBefore.Contains(s))
                            {
                                _PortCom = s;
                                break;
                            }
                        }
                    }
                    break;
                case "connect_reader":
                    // This branch stores a bool, which the completed handler casts back to bool.
                    e.Result = ReaderManager.Instance.TestNewConnection(new ReaderBluetooth(_PortCom));
                    break;
            }

        }
        #endregion

        /// <summary>
        /// Runs on the UI thread and reads the same CommCmd that DoWork used.
        /// </summary>
        private void BGW_Connection_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // A dialog already closed and disposed shows nothing more; only the program's wait
            // cursor is reset.
            if (IsDisposed) { Application.UseWaitCursor = false; return; }
            switch (CommCmd)
            {
                case "pair_device":
                    if ((int)e.Result == 0)
                    {
                        // The new port is written into the row that is still selected, and then
                        // the selection is cleared.
                        listBlutooth.SelectedItems[0].SubItems[Port.Index].Text = _PortCom;
                        listBlutooth.SelectedItems[0].Selected = false;
                        listBlutooth.Invalidate();
                    }
                    else
                    {
                        if ((int)e.Result == 1)
                        {
                            MessageBox.Show(this, Resource_Labels.MessageBoxBlueTooth_NoPair, Resource_Labels.MessageBoxBlueTooth_title, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                        else
                        {
                            MessageBox.Show(this, Resource_Labels.MessageBoxBlueTooth_noport, Resource_Labels.MessageBoxBlueTooth_title, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                    }
                    break;
                case "connect_reader":
                    if (!((bool)e.Result))
                    {
                        MessageBox.Show(this, Resource_Labels.MessageBoxVersionFailure_text, Resource_Labels.MessageBoxVersionFailure_title, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    else
                    {
                        // The dialog closes only after a successful test; _PortCom then holds the
                        // tested port.
                        Close();
                    }
                    break;
                case "discover_devices":
                case "discover_devices_extended":
                    listBlutooth.Enabled = true;
                    m_buttDiscovery.Enabled = true;
                    break;
            }
            // Cursor resets run for every command, after the per-command updates.
            this.Cursor = Cursors.Default;
            this.UseWaitCursor = false;
            Application.UseWaitCursor = false;
            Application.DoEvents();
        }



        #region Remove Pair
        /// <summary>
        /// Runs on the UI thread without the worker. On success the row's port is blanked, so the
        /// next click on it offers Pair. Connect and Disconnect stay disabled until a row is
        /// clicked again.
        /// </summary>
        private void m_buttUnpair_Click(object sender, EventArgs e)
        {
            Application.UseWaitCursor = true;
            Application.DoEvents();
            m_buttDisconnect.Enabled = false;
            m_buttProtocol.Enabled = false;
            if (GarlaFen.BluetoothClass.RemoveDevice(_address))
            {
                if (listBlutooth.SelectedItems[0].SubItems[Port.Index].Text == FormCurrentPort)
                    ReaderManager.Instance.RemoveDevice(null);
                listBlutooth.SelectedItems[0].SubItems[Port.Index].Text = "";
                listBlutooth.SelectedItems[0].Selected = false;
                listBlutooth.Invalidate();
            }
            Application.UseWaitCursor = false;
        }
        #endregion

        #region Connect Reader
        private void m_buttConnect_Click(object sender, EventArgs e)
        {
            // Does nothing until a row with a port has been clicked.
            if (_PortCom != "")
            {
                Application.UseWaitCursor = true;
                Application.DoEvents();
                m_buttProtocol.Enabled = false;
                m_buttDisconnect.Enabled = false;
                CommCmd = "connect_reader";
                try
                {
                    if (!BGW_Connection.IsBusy)
                    {
                        BGW_Connection.RunWorkerAsync(_PortCom);
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.ToString());
                }
                // The cursors are cleared right after the worker starts. DoWork sets them again,
                // and the completed handler clears them at the end.
                Application.UseWaitCursor = false;
                this.UseWaitCursor = false;
            }
        }
        #endregion

        #region Close

        private void m_buttClose_Click(object sender, EventArgs e)
        {
            // CancelAsync only sets CancellationPending, which DoWork checks once after a
            // discovery query. If the worker finishes after the form is gone, the completed
            // handler sees IsDisposed and only resets the cursor.
            BGW_Connection.CancelAsync();
            this.Cursor = Cursors.Default;
            this.UseWaitCursor = false;
            Application.UseWaitCursor = false;
            Application.DoEvents();
            Close();
        }

        #endregion

        #region Dispose
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }
        #endregion

        /// <summary>
        /// WorkerSupportsCancellation is set on BGW_Connection here; without it, the CancelAsync
        /// call in m_buttClose_Click would throw.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmBluetooth));
            this.listBlutooth = new System.Windows.Forms.ListView();
            this.Devices = new System.Windows.Forms.ColumnHeader();
            this.Port = new System.Windows.Forms.ColumnHeader();
            this.Address = new System.Windows.Forms.ColumnHeader();
            this.m_imageList_Bluetooth = new System.Windows.Forms.ImageList(this.components);
            this.m_buttClose = new System.Windows.Forms.Button();
            this.m_groupEIDTag = new System.Windows.Forms.GroupBox();
            this.m_buttProtocol = new System.Windows.Forms.Button();
            this.m_buttDisconnect = new System.Windows.Forms.Button();
            this.m_buttPair = new System.Windows.Forms.Button();
            this.m_buttDiscovery = new System.Windows.Forms.Button();
            this.bg_Devices = new System.ComponentModel.BackgroundWorker();
            this.BGW_Connection = new System.ComponentModel.BackgroundWorker();
            this.m_groupEIDTag.SuspendLayout();
            this.SuspendLayout();
            // 
            // listBlutooth
            // 
            this.listBlutooth.BackColor = System.Drawing.SystemColors.Window;
            this.listBlutooth.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.Devices,
            this.Port,
            this.Address});
            this.listBlutooth.FullRowSelect = true;
            this.listBlutooth.HideSelection = false;
            resources.ApplyResources(this.listBlutooth, "listBlutooth");
            this.listBlutooth.Name = "listBlutooth";
            this.listBlutooth.SmallImageList = this.m_imageList_Bluetooth;
            this.listBlutooth.UseCompatibleStateImageBehavior = false;
            this.listBlutooth.View = System.Windows.Forms.View.Details;
            this.listBlutooth.Click += new System.EventHandler(this.listBlutooth_Click);
            // 
            // Devices
            // 
            resources.ApplyResources(this.Devices, "Devices");
            // 
            // Port
            // 
            resources.ApplyResources(this.Port, "Port");
            // 
            // Address
            // 
            resources.ApplyResources(this.Address, "Address");
            // 
            // m_imageList_Bluetooth
            // 
            this.m_imageList_Bluetooth.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("m_imageList_Bluetooth.ImageStream")));
            this.m_imageList_Bluetooth.Tag = "0";
            this.m_imageList_Bluetooth.TransparentColor = System.Drawing.Color.Transparent;
            this.m_imageList_Bluetooth.Images.SetKeyName(0, "DownloadTagFromRead.png");
            this.m_imageList_Bluetooth.Images.SetKeyName(1, "bluetoothFind.png");
            this.m_imageList_Bluetooth.Images.SetKeyName(2, "SaveTagFromRead.png");
            this.m_imageList_Bluetooth.Images.SetKeyName(3, "SaveTagToFile.png");
            this.m_imageList_Bluetooth.Images.SetKeyName(4, "SearchReader.png");
            this.m_imageList_Bluetooth.Images.SetKeyName(5, "EditTableHS.png");
            this.m_imageList_Bluetooth.Images.SetKeyName(6, "ComPortConnect.png");
            this.m_imageList_Bluetooth.Images.SetKeyName(7, "bluetooth.png");
            // 
            // m_buttClose
            // 
            resources.ApplyResources(this.m_buttClose, "m_buttClose");
            this.m_buttClose.Name = "m_buttClose";
            this.m_buttClose.Click += new System.EventHandler(this.m_buttClose_Click);
            // 
            // m_groupEIDTag
            // 
            this.m_groupEIDTag.Controls.Add(this.m_buttProtocol);
            this.m_groupEIDTag.Controls.Add(this.m_buttDisconnect);
            this.m_groupEIDTag.Controls.Add(this.m_buttPair);
            this.m_groupEIDTag.Controls.Add(this.m_buttDiscovery);
            this.m_groupEIDTag.Controls.Add(this.listBlutooth);
            resources.ApplyResources(this.m_groupEIDTag, "m_groupEIDTag");
            this.m_groupEIDTag.Name = "m_groupEIDTag";
            this.m_groupEIDTag.TabStop = false;
            // 
            // m_buttProtocol
            // 
            resources.ApplyResources(this.m_buttProtocol, "m_buttProtocol");
            this.m_buttProtocol.Name = "m_buttProtocol";
            this.m_buttProtocol.Click += new System.EventHandler(this.m_buttConnect_Click);
            // 
            // m_buttDisconnect
            // 
            resources.ApplyResources(this.m_buttDisconnect, "m_buttDisconnect");
            this.m_buttDisconnect.Name = "m_buttDisconnect";
            this.m_buttDisconnect.Click += new System.EventHandler(this.m_buttUnpair_Click);
            // 
            // m_buttPair
            // 
            resources.ApplyResources(this.m_buttPair, "m_buttPair");
            this.m_buttPair.Name = "m_buttPair";
            this.m_buttPair.Click += new System.EventHandler(this.m_buttPair_Click);
            // 
            // m_buttDiscovery
            // 
            resources.ApplyResources(this.m_buttDiscovery, "m_buttDiscovery");
            this.m_buttDiscovery.Name = "m_buttDiscovery";
            this.m_buttDiscovery.Click += new System.EventHandler(this.m_buttDiscovery_Click);
            // 
            // BGW_Connection
            // 
            this.BGW_Connection.WorkerSupportsCancellation = true;
            this.BGW_Connection.DoWork += new System.ComponentModel.DoWorkEventHandler(this.BGW_Connection_DoWork);
            this.BGW_Connection.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.BGW_Connection_RunWorkerCompleted);
            // 
            // frmBluetooth
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.SystemColors.GradientInactiveCaption;
            this.Controls.Add(this.m_groupEIDTag);
            this.Controls.Add(this.m_buttClose);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmBluetooth";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Load += new System.EventHandler(this.frmBluetooth_Load);
            this.m_groupEIDTag.ResumeLayout(false);
            this.ResumeLayout(false);

        }

    }
}
