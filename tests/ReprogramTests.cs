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
			var versions = new List<string> { "1.10.0", "2.0.1,beta", "1.9.3", "1.2.0" };
			versions.Sort(new ValbelioLprSWUpdate(null).VersionComparer());
			Assert.Equal(new[] { "1.2.0", "1.9.3", "1.10.0", "2.0.1,beta" }, versions);
			Assert.Equal(0, new ValbelioLprSWUpdate(null).VersionComparer().Compare("2.0.1,beta", "2.0.1"));
		}

		[Fact]
		public void LprReadyToReprogramOnlyOnceBootloaderIsListed()
		{
			string list = Path.GetTempFileName();
			File.WriteAllText(list, "25E5 0010 Ports COM7\n");
			Environment.SetEnvironmentVariable("PETREADER_USB_DEVICES", list);
			Assert.False(ValbelioLprSWUpdate.ReadyToReprogram());
			File.AppendAllText(list, "25E5 0001 HIDClass " + list + ".fw\n");
			Assert.True(ValbelioLprSWUpdate.ReadyToReprogram());
			Environment.SetEnvironmentVariable("PETREADER_USB_DEVICES", null);
		}
	}
}
