using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using Stubs;

namespace Tests
{
    /// <summary>
    /// A simulated reader on a socat pty pair, registered as a COM port in the Mono registry, with the
    /// current directory set so the port name opens the pty. The process must run with the pty shim
    /// in LD_PRELOAD (run.sh test does this).
    /// </summary>
    public sealed class SimulatedReader : IDisposable
    {
        public readonly string Port, Folder;
        public readonly ReaderSimulator Device;
        readonly Process socat;
        readonly string old_directory = Environment.CurrentDirectory;

        public SimulatedReader(string port = "COM7", string model = "LPR")
        {
            if ((Environment.GetEnvironmentVariable("LD_PRELOAD") ?? "").IndexOf("ptyshim") < 0)
                throw new InvalidOperationException("Run the tests with the pty shim in LD_PRELOAD (bash run.sh test)");
            Port = port;
            Folder = Path.Combine(Path.GetTempPath(), "simreader-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            if (Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH") == null)
                Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Path.GetTempPath(), "simreader-registry"));
            string link = Path.Combine(Folder, port);
            socat = Process.Start(new ProcessStartInfo("socat", "-d -d pty,raw,echo=0,link=" + link + " pty,raw,echo=0,link=" + link + ".dev")
                { UseShellExecute = false, RedirectStandardError = true });
            string line;
            while ((line = socat.StandardError.ReadLine()) != null && !line.Contains("starting data transfer loop")) { }
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"HARDWARE\DEVICEMAP\SERIALCOMM"))
                key.SetValue(@"\Device\Serial0", port);
            Device = new ReaderSimulator(link + ".dev", model);
            Device.Start();
            Environment.CurrentDirectory = Folder;
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = old_directory;
            Device.Dispose();
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"HARDWARE\DEVICEMAP\SERIALCOMM"))
                key.DeleteValue(@"\Device\Serial0", false);
            socat.Kill();
            socat.WaitForExit();
            Directory.Delete(Folder, true);
        }
    }
}
