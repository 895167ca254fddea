using System;
using System.Diagnostics;
using System.IO;
using AFXLibs.YModem;
using Xunit;

namespace Tests
{
	public class YModemTests
	{
		// Needs socat, lrzsz (rb) and the pty shim in LD_PRELOAD of the test process.
		[Fact]
		public void SentFileArrivesWholeAtRb()
		{
			string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			Directory.CreateDirectory(Path.Combine(dir, "out"));
			byte[] data = new byte[3000];
			new Random(7).NextBytes(data);
			File.WriteAllBytes(Path.Combine(dir, "bt.bin"), data);
			var socat = Process.Start(new ProcessStartInfo("socat", "-d -d pty,raw,echo=0,link=" + dir + "/COM7 pty,raw,echo=0,link=" + dir + "/COM7.dev") { UseShellExecute = false, RedirectStandardError = true });
			try
			{
				while (!socat.StandardError.ReadLine().Contains("starting data transfer loop")) { }
				string progress = null;
				using (var y = new YModem(dir + "/COM7", s => { }))
				{
					y.progressUpdate = (c, t) => progress = c + "/" + t;
					var rb = Process.Start(new ProcessStartInfo("sh", "-c \"exec rb -q --ymodem <../COM7.dev >../COM7.dev\"") { UseShellExecute = false, WorkingDirectory = Path.Combine(dir, "out") });
					Assert.True(y.sendBinaryFile(Path.Combine(dir, "bt.bin")));
					Assert.True(rb.WaitForExit(5000));
				}
				Assert.Equal("3/3", progress);
				Assert.Equal(data, File.ReadAllBytes(Path.Combine(dir, "out", "bt.bin")));
			}
			finally
			{
				socat.Kill();
			}
		}
	}
}
