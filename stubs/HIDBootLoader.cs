// Stand-in for HIDBootLoader.Form1 (the HID bootloader firmware flasher dialog): waits for the simulated bootloader
// device of the run (a "HIDClass" entry of the USB devices file, see USBClass.cs), writes the firmware file to it and
// closes with OK once the whole file was written, else Cancel.
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using HIDBootLoader.USB;

namespace HIDBootLoader
{
    public class Form1 : Form
    {
        public string filename;
        BootloaderDevice device;
        Label lblStatus = new Label { Location = new Point(12, 34), Size = new Size(376, 40) };
        Timer poll = new Timer { Interval = 250 };

        public Form1(long vid, long pid, bool autoStart)
        {
            device = new BootloaderDevice(vid, pid);
            Text = "HID Bootloader";
            ClientSize = new Size(400, 110);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            Button btnCancel = new Button { Text = "Cancel", Location = new Point(313, 78), DialogResult = DialogResult.Cancel };
            Controls.Add(new Label { Text = string.Format("Device VID {0:X4} PID {1:X4}", vid, pid), Location = new Point(12, 12), AutoSize = true });
            Controls.Add(lblStatus);
            Controls.Add(btnCancel);
            CancelButton = btnCancel;
            poll.Tick += poll_Tick;
            Shown += Form1_Shown;
            FormClosed += delegate { poll.Dispose(); };
        }

        void Form1_Shown(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(filename))
            {
                OpenFileDialog dlg = new OpenFileDialog { Title = "Firmware file", Filter = "Firmware (*.hex;*.bin)|*.hex;*.bin|All files (*.*)|*.*" };
                if (dlg.ShowDialog(this) != DialogResult.OK)
                {
                    DialogResult = DialogResult.Cancel;
                    return;
                }
                filename = dlg.FileName;
            }
            lblStatus.Text = "File: " + filename + "\r\nWaiting for the device in bootloader mode...";
            poll.Start();
        }

        void poll_Tick(object sender, EventArgs e)
        {
            if (!device.Present) return;
            poll.Stop();
            try
            {
                DialogResult = device.Write(File.ReadAllBytes(filename)) ? DialogResult.OK : DialogResult.Cancel;
            }
            catch (IOException)
            {
                DialogResult = DialogResult.Cancel;
            }
        }
    }
}

namespace HIDBootLoader.USB
{
    /// <summary>
    /// A simulated device in bootloader mode: writing stores the firmware in the file its entry names and removes the
    /// entry, as the device restarts into its firmware.
    /// </summary>
    public class BootloaderDevice
    {
        long vid, pid;

        public BootloaderDevice(long vid, long pid)
        {
            this.vid = vid;
            this.pid = pid;
        }

        public bool Present { get { return global::USB.USBClass.Find(vid, pid, "HIDClass") != null; } }

        public bool Write(byte[] firmware)
        {
            string line = global::USB.USBClass.Find(vid, pid, "HIDClass");
            if (line == null) return false;
            File.WriteAllBytes(global::USB.USBClass.Fields(line)[3], firmware);
            string list = global::USB.USBClass.DevicesFile;
            File.WriteAllLines(list, File.ReadAllLines(list).Where(l => l != line).ToArray());
            return true;
        }
    }
}
