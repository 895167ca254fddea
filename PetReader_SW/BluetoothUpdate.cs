/*
 * Sends a firmware binary over a serial port with a YModem transfer as soon as the form loads,
 * using a background worker that tries the transfer up to three times. Progress callbacks from the
 * transfer move the bar and the packet label on the UI thread, and text lines it reports are
 * appended to receivedString. When the worker ends, the completed handler records success in
 * _passed, disposes the transfer object and closes the form. FormClosed then shows a pass or fail
 * message based on that flag.
 */
using AFXLibs.YModem;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace PetReader_SW
{
    public class BluetoothUpdate : Form
    {
        private IContainer components = null;
        private ProgressBar progressBar;
        private Label lblPacket;
        private BackgroundWorker Bgw_SendFirmware;
        private string _path;
        private string _portName;
        private YModem _yModem;
        private bool _passed;
        public string receivedString;

        /// <summary>
        /// The YModem object is built once per form with the port and the newLine callback. The
        /// progress delegate is attached before Load can start the transfer.
        /// </summary>
        public BluetoothUpdate(string binFilePath, string portName)
        {
            InitializeComponent();
            this._path = binFilePath;
            this._portName = portName;
            this._yModem = new YModem(this._portName, new YModem.NewLine(newLine));
            _yModem.progressUpdate = new YModem.Progress(refreshProgressBar);
        }

        private void BluetoothUpdate_Load(object sender, EventArgs e)
        {
            Bgw_SendFirmware.RunWorkerAsync();
        }

        private void Bgw_SendFirmware_DoWork(object sender, DoWorkEventArgs e)
        {
            // Up to three attempts. The first success stops the loop; after three failures the
            // worker still completes, the form closes and reports the failure.
            for (int i = 0; i < 3; i++)
            {
                if(this._yModem.sendBinaryFile(_path))
                {
                    e.Result = true;
                    break;
                }
                else
                {
                    Console.WriteLine("Retry");
                }
            }
            // This pause runs after a success and after three failures alike, before
            // RunWorkerCompleted fires.
            System.Threading.Thread.Sleep(250);
        }

        private void Bgw_SendFirmware_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Error is tested first because reading Result throws when DoWork raised an exception.
            // Result is set only on success, so three failures leave it null and Equals(null,
            // true) gives false.
            _passed = e.Error == null && Equals(e.Result, true);
            // Disposing here, before Close, means the transfer object is finished before the
            // FormClosed message box appears.
            this._yModem.Dispose();
            this.Close();
        }

        /// <summary>
        /// Invoke runs the updates on the UI thread, so this callback may be called from the
        /// worker. Maximum is set before Value because a Value above the old Maximum would throw.
        /// For example, (5, 40) puts the bar at 5 of 40 and shows "Packet 5/40".
        /// </summary>
        private void refreshProgressBar(int curpos,int max)
        {
            this.progressBar.Invoke(new MethodInvoker(
                    delegate
                    {
                        this.progressBar.Maximum = max;
                        this.progressBar.Value = curpos;
                    })
                    );
            this.lblPacket.Invoke(new MethodInvoker(
                    delegate
                    {
                        this.lblPacket.Text = String.Format("Packet {0}/{1}",curpos,max);
                    })
                    );
        }

        private void newLine(string s)
        {
            // Text is joined with no separator. receivedString starts as null, and the first +=
            // yields just s.
            receivedString += s;
        }

        private void btCancel_Click(object sender, EventArgs e)
        {
            this._yModem.Dispose();
            this.Close();
        }

        private void BluetoothUpdate_FormClosed(object sender, FormClosedEventArgs e)
        {
            // _passed stays false unless the completed handler saw a success, so any other close
            // reports failure.
            MessageBox.Show(this, _passed ? Resource_Labels.MessageBoxFirmwareUpdateFinished_textPass : Resource_Labels.MessageBoxFirmwareUpdateFinished_textFail, Resource_Labels.MessageBoxFirmwareUpdateFinished_title, MessageBoxButtons.OK, _passed ? MessageBoxIcon.Asterisk : MessageBoxIcon.Error);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Initialize Component
        private void InitializeComponent()
        {
            progressBar = new System.Windows.Forms.ProgressBar();
            lblPacket = new System.Windows.Forms.Label();
            Bgw_SendFirmware = new System.ComponentModel.BackgroundWorker();
            SuspendLayout();
            // 
            // progressBar
            // 
            progressBar.Location = new System.Drawing.Point(12, 36);
            progressBar.Name = "progressBar";
            progressBar.Size = new System.Drawing.Size(382, 14);
            progressBar.TabIndex = 1;
            // 
            // lblPacket
            // 
            lblPacket.AutoSize = true;
            lblPacket.Location = new System.Drawing.Point(165, 20);
            lblPacket.Name = "lblPacket";
            lblPacket.Size = new System.Drawing.Size(61, 13);
            lblPacket.TabIndex = 2;
            lblPacket.Text = "Packet 0/0";
            lblPacket.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // Bgw_SendFirmware
            // 
            Bgw_SendFirmware.DoWork += new System.ComponentModel.DoWorkEventHandler(Bgw_SendFirmware_DoWork);
            Bgw_SendFirmware.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(Bgw_SendFirmware_RunWorkerCompleted);
            // 
            // BluetoothUpdate
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(406, 70);
            this.ControlBox = false;
            this.Controls.Add(this.lblPacket);
            this.Controls.Add(this.progressBar);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "BluetoothUpdate";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Bluetooth Firmware Update";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.BluetoothUpdate_FormClosed);
            this.Load += new System.EventHandler(this.BluetoothUpdate_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
