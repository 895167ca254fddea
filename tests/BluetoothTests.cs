/*
 * Tests pairing, connecting and removing a Bluetooth reader from start to finish. It writes a
 * device list that BLUETOOTH_DEVICES points at, then checks several steps in turn. Discovery must
 * list both devices, and a wrong PIN must refuse pairing, both through the direct calls and
 * through the dialog's private worker, which is reached by reflection. The right PIN must add
 * exactly one serial port, a reader must identify over that port, and removal must bring the port
 * list back to where it started. The test changes the process's current directory and environment,
 * so the finally block restores the directory and deletes the temp folder.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using GarlaFen;
using PetReader_SW;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Needs the pty shim in LD_PRELOAD and a MONO_REGISTRY_PATH of the run (bash run.sh test); the
    /// radio's nearby devices come from the file this test names in BLUETOOTH_DEVICES.
    /// </summary>
    public class BluetoothTests
    {
        [Fact]
        public void ReaderIsPairedConnectedAndRemoved()
        {
            // A fresh folder for each run keeps the device file apart from earlier runs, and the
            // saved current directory is put back in the finally block.
            string folder = Path.Combine(Path.GetTempPath(), "bluetooth-" + Guid.NewGuid().ToString("N")), old = Environment.CurrentDirectory;
            Directory.CreateDirectory(folder);
            // The reader has PIN 1234 and a colon-separated address, and the phone's address has
            // no colons; both are expected back as twelve hex digits with no separators.
            File.WriteAllText(Path.Combine(folder, "devices.txt"), "LPR Reader,00:11:AA:BB:CC:DD,1234\nPhone,A0B1C2D3E4F5,0000\n");
            Environment.SetEnvironmentVariable("BLUETOOTH_DEVICES", Path.Combine(folder, "devices.txt"));
            // A registry path already set by the run script is kept; otherwise the registry goes
            // into this test's folder and is deleted with it.
            if (Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH") == null)
                Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(folder, "registry"));
            Environment.CurrentDirectory = folder;
            try
            {
                // This snapshot of ports taken before pairing lets the test find the new port as
                // the only difference, and check later that removal restores exactly this list.
                List<string> before = new List<string>(ReaderBluetooth.AvailableConnections());
                // Each entry is the name, an empty middle field and the address, joined by µ; the
                // middle field holds the port once the device is remembered (compare the check
                // after pairing).
                Assert.Equal(new[] { "LPR Readerµµ0011AABBCCDD", "PhoneµµA0B1C2D3E4F5" }, BluetoothClass.GetDevicesBluetooth());
                Assert.Empty(BluetoothClass.GetRememberedDevicesBluetooth(before));
                // PIN 0000 does not match the reader's 1234, so pairing is refused, and connecting
                // a device that was never paired fails as well.
                Assert.False(BluetoothClass.Pairbluetooth("0011AABBCCDD", "0000"));
                Assert.False(BluetoothClass.Connect("0011AABBCCDD"));
                // The dialog's pairing with a wrong PIN ends at once as refused (1), not as a missing port (2).
                using (frmBluetooth f = new frmBluetooth(""))
                {
                    // Reading Handle creates the form's window handle before its private worker is
                    // called directly.
                    IntPtr handle = f.Handle;
                    // Each "name=value" pair sets a private field of the dialog by reflection: the
                    // address, the PIN, and the command that makes the worker pair.
                    foreach (string field in new[] { "_address=0011AABBCCDD", "btpin=0000", "CommCmd=pair_device" })
                        typeof(frmBluetooth).GetField(field.Split('=')[0], BindingFlags.NonPublic | BindingFlags.Instance).SetValue(f, field.Split('=')[1]);
                    DoWorkEventArgs pairing = new DoWorkEventArgs(null);
                    // The worker runs on this thread through Invoke rather than through a
                    // BackgroundWorker, so Result is already set when the call returns.
                    typeof(frmBluetooth).GetMethod("BGW_Connection_DoWork", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(f, new object[] { f, pairing });
                    Assert.Equal(1, pairing.Result);
                }

                Assert.True(BluetoothClass.Pairbluetooth("0011AABBCCDD", "1234"));
                Assert.True(BluetoothClass.Connect("0011AABBCCDD"));
                List<string> ports = new List<string>(ReaderBluetooth.AvailableConnections());
                // Assert.Single fails if pairing added no port or more than one, and returns the
                // one new port name.
                string port = Assert.Single(ports.Except(before));
                // The remembered entry now carries that port in its middle field.
                Assert.Equal(new[] { "LPR Readerµ" + port + "µ0011AABBCCDD" }, BluetoothClass.GetRememberedDevicesBluetooth(ports));
                Assert.Contains("PhoneµµA0B1C2D3E4F5", BluetoothClass.GetDevicesBluetooth());

                // The paired port opens like any serial link, and the LPR class must identify the
                // reader through it.
                ReaderBluetooth link = new ReaderBluetooth(port);
                Assert.True(link.Open());
                ValbelioLpr reader = new ValbelioLpr();
                Assert.True(reader.Connect(link));
                Assert.Equal("10012345", reader.DeviceID);
                reader.Disconnect();

                Assert.True(BluetoothClass.RemoveDevice("0011AABBCCDD"));
                // The second removal returns false because nothing is left to remove.
                Assert.False(BluetoothClass.RemoveDevice("0011AABBCCDD"));
                Assert.Equal(before, ReaderBluetooth.AvailableConnections());
                Assert.Empty(BluetoothClass.GetRememberedDevicesBluetooth(before));
                // The port name is relative, so with the current directory set to the folder this
                // checks that no file of that name remains there.
                Assert.False(File.Exists(port));
            }
            finally
            {
                // The directory is restored before the delete because the folder being deleted is
                // the current directory.
                Environment.CurrentDirectory = old;
                Directory.Delete(folder, true);
            }
        }
    }
}
