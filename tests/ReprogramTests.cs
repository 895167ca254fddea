/*
 * Checks LPR firmware update support: version ordering, the readiness check driven by a USB device
 * list named in PETREADER_USB_DEVICES, and a full update over the USB link. After the update the
 * link must be closed and flash.bin must hold the firmware bytes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using GarlaFen;
using Xunit;

namespace Tests
{
	public class ReprogramTests
	{
		[Fact]
		public void LprVersionsOrderByNumberIgnoringCommaSuffix()
		{
			// Versions are compared part by part as numbers, so 1.9 < 1.9.3 < 1.10.0, and text
			// after a comma is ignored, which makes "2.0.1,beta" equal to "2.0.1".
			var versions = new List<string> { "1.10.0", "2.0.1,beta", "1.9.3", "1.9", "1.2.0" };
			versions.Sort(new ValbelioLprSWUpdate(null).VersionComparer());
			Assert.Equal(new[] { "1.2.0", "1.9", "1.9.3", "1.10.0", "2.0.1,beta" }, versions);
			Assert.Equal(0, new ValbelioLprSWUpdate(null).VersionComparer().Compare("2.0.1,beta", "2.0.1"));
		}

		[Fact]
		public void LprReadyToReprogramOnlyOnceBootloaderIsListed()
		{
			string list = Path.GetTempFileName();
			// A device listed only in the Ports class is not ready; the appended HIDClass line
			// with the same two IDs and a path makes ReadyToReprogram true.
			File.WriteAllText(list, "25E5 0010 Ports COM7\n");
			Environment.SetEnvironmentVariable("PETREADER_USB_DEVICES", list);
			Assert.False(ValbelioLprSWUpdate.ReadyToReprogram());
			File.AppendAllText(list, "25E5 0001 HIDClass " + list + ".fw\n");
			Assert.True(ValbelioLprSWUpdate.ReadyToReprogram());
			Environment.SetEnvironmentVariable("PETREADER_USB_DEVICES", null);
		}
	
		[Fact]
		public void UsbLprOffersFirmwareUpdateThatFlashesTheFileIntoItsBootloader()
		{
			// A per-run folder holds a four-byte firmware file and the USB list that lists COM8 in
			// the Ports class.
			string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
			string firmware = Path.Combine(dir, "lpr.bin");
			File.WriteAllBytes(firmware, new byte[] { 1, 2, 3, 250 });
			File.WriteAllText(Path.Combine(dir, "usb.txt"), "25E5 0010 Ports COM8\n");
			Environment.SetEnvironmentVariable("PETREADER_USB_DEVICES", Path.Combine(dir, "usb.txt"));
			try
			{
				using (new SimulatedReader("COM8"))
				{
					Assert.Equal(new[] { "COM8" }, ValbelioLprUSB.AvailableConnections());
					var link = new ValbelioLprUSB("COM8");
					var reader = new ValbelioLpr();
					Assert.True(link.Open() && reader.Connect(link));
					// Assert.Single requires the reader to offer exactly one updatable part.
					IReaderReprogram update = Assert.Single(reader.Updateables());
					Assert.Equal("1.2.3", update.GetCurrentVersion());
					Assert.True(update.StartReprogram(firmware));
					// The link is no longer connected once reprogramming is done.
					Assert.False(link.Connected);
					// The flashed image is expected as flash.bin in the same folder as the
					// firmware, equal byte for byte.
					Assert.Equal(File.ReadAllBytes(firmware), File.ReadAllBytes(Path.Combine(dir, "flash.bin")));
				}
			}
			finally
			{
				Environment.SetEnvironmentVariable("PETREADER_USB_DEVICES", null);
				Directory.Delete(dir, true);
			}
		}
}
}
