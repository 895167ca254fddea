/*
 * Tests the software updater by finding firmware and Bluetooth updates in a versions.xml written
 * to a temporary local folder, comparing version strings, deciding from the saved frequency
 * whether a check is due, and reporting a failed Bluetooth send. The helper find rebuilds the
 * folder on each call and deletes it afterward, so each lookup sees only the listing it wrote.
 */
using System;
using System.IO;
using System.Windows.Forms;
using GarlaFen;
using PetReader_SW;
using Xunit;

namespace Tests
{
	public class UpdaterTests
	{
		/// <summary>
		/// Writes one VERSION entry whose company and part number come from the arguments, plus any
		/// extra XML from more. It then builds an updater for the given firmware, Bluetooth and
		/// hardware values. find_bt chooses FindBtUpdate or FindUpdate.
		/// </summary>
		static SoftwareUpdater.UpdateInformation find(string company, string pn, string fw, string bt, bool find_bt, out bool found, string hardware = "900-0100-01", string more = "")
		{
			string dir = Path.Combine(Application.StartupPath, "firmware", "TestLpr");
			Directory.CreateDirectory(Path.Combine(dir, "1.3.0"));
			try
			{
				File.WriteAllText(Path.Combine(dir, "versions.xml"), "<VERSIONS>\n<VERSION>\n<COMPANY>" + company + "</COMPANY>\n<PN>" + pn +
					"</PN>\n<SWMIN>1.0.0.0</SWMIN>\n<NUMBER>1.3.0</NUMBER>\n<FILE>lpr_1.3.0.hex</FILE>\n<DETAILS>notes.txt</DETAILS>\n" +
					"<BTFILE>bt_7.2.00-c.bin</BTFILE>\n<BTDETAILS>bt.txt</BTDETAILS>\n</VERSION>\n" + more + "</VERSIONS>\n");
				File.WriteAllText(Path.Combine(dir, "1.3.0", "notes.txt"), "Firmware notes");
				File.WriteAllText(Path.Combine(dir, "1.3.0", "bt.txt"), "Bluetooth notes");
				SoftwareUpdater.UpdateInformation info;
				SoftwareUpdater updater = new SoftwareUpdater("TestLpr", fw, new VersionStringCompare(), hardware, bt);
				found = find_bt ? updater.FindBtUpdate(out info) : updater.FindUpdate(out info);
				return info;
			}
			finally
			{
				// The parent firmware folder is removed only when empty, so other content already
				// in it is kept.
				Directory.Delete(dir, true);
				if (Directory.GetFileSystemEntries(Path.GetDirectoryName(dir)).Length == 0) Directory.Delete(Path.GetDirectoryName(dir));
			}
		}

		[Fact]
		public void FindsNewerCompatibleFirmwareFromLocalFolder()
		{
			bool found;
			SoftwareUpdater.UpdateInformation info = find("all", "900-0100", "1.2.3", "7.1.15", false, out found);
			Assert.True(found);
			Assert.Equal("Firmware notes", info.Message);
			Assert.EndsWith("firmware/TestLpr/1.3.0/lpr_1.3.0.hex", info.FileUri);
			info = find("all", "900-0100", "1.2.3", "7.1.15", true, out found);
			Assert.True(found);
			Assert.Equal("7.2.00", info.VersionBt);
			Assert.Equal("Bluetooth notes", info.Message);
			Assert.EndsWith("firmware/TestLpr/1.3.0/bt_7.2.00-c.bin", info.FileUriBt);

			// Firmware 1.3.0 equals the listed number, so no update is found.
			find("all", "900-0100", "1.3.0", "7.1.15", false, out found);
			Assert.False(found);
			// The Bluetooth version comes from the file name, bt_7.2.00-c.bin giving 7.2.00, which
			// equals the current version here.
			find("all", "900-0100", "1.2.3", "7.2.00", true, out found);
			Assert.False(found);
			// The Bluetooth lookup still finds 7.2.00 when the main firmware is already current.
			info = find("all", "900-0100", "1.3.0", "7.1.15", true, out found);
			Assert.True(found);
			Assert.Equal("7.2.00", info.VersionBt);
			// A listed part number that does not match the hardware value 900-0100-01 is skipped,
			// as is another company below.
			find("all", "800-0001", "1.2.3", "7.1.15", false, out found);
			Assert.False(found);
			find("Another Company", "900-0100", "1.2.3", "7.1.15", false, out found);
			Assert.False(found);

			// The program's own check names no hardware and takes the first version listed.
			info = find("all", "all", "1.2.3", "7.1.15", false, out found, "", "<VERSION>\n<COMPANY>all</COMPANY>\n<NUMBER>1.1.0</NUMBER>\n</VERSION>\n");
			Assert.True(found);
			Assert.Equal("1.3.0", info.Version);
		}

		[Fact]
		public void BluetoothFirmwareSendThatFailsIsReportedAsFailed()
		{
			// Sending a file that does not exist over the simulated port must show only the
			// failure message box.
			using (SimulatedReader sim = new SimulatedReader())
				Assert.Equal(new[] { Resource_Labels.MessageBoxFirmwareUpdateFinished_textFail }, ProgramTests.message_boxes(() =>
				{
					using (BluetoothUpdate f = new BluetoothUpdate(Path.Combine(sim.Folder, "missing.bin"), sim.Port))
						f.ShowDialog();
				}));
		}

		[Theory]
		[InlineData("1.2.3", "1.2.4", true, true)]
		[InlineData("1.2.3", "1.10.0", true, true)]
		[InlineData("1.2.3", "1.2.3", true, false)]
		[InlineData("2.0.0", "1.9.9", true, false)]
		[InlineData("1.2", "1.3", true, false)]
		[InlineData("1.0.0.1", "1.0.0.2", false, true)]
		[InlineData("1.0.0.1", "1.0.0.2", true, false)]
		public void IsNewerVersionComparesParts(string current, string newer, bool firmware, bool expected)
		{
			Assert.Equal(expected, SoftwareUpdater.IsNewerVersion(current, newer, firmware));
		}

		[Theory]
		[InlineData(Update_freq.Update_Always, 0, true)]
		[InlineData(Update_freq.Update_Never, 400, false)]
		[InlineData(Update_freq.Update_Weekly, 3, false)]
		[InlineData(Update_freq.Update_Weekly, 9, true)]
		[InlineData(Update_freq.Update_Monthly, 3, false)]
		[InlineData(Update_freq.Update_Monthly, 40, true)]
		public void TimeToCheckFollowsFrequency(Update_freq frequency, int days_since_check, bool expected)
		{
			// The test changes the shared default settings, so it saves the frequency and
			// last-check date first.
			PetReader_SW.Properties.Settings settings = PetReader_SW.Properties.Settings.Default;
			Update_freq old_frequency = settings.Application_Update;
			DateTime old_check = settings.Updates_LastCheck;
			settings.Application_Update = frequency;
			// Stores a last check N days ago. For example, Weekly with 9 days is due and with 3
			// days is not.
			SoftwareUpdater.UpdateLastCheckDate(DateTime.Now.AddDays(-days_since_check));
			Assert.Equal(expected, SoftwareUpdater.TimeToCheck());
			settings.Application_Update = old_frequency;
			settings.Updates_LastCheck = old_check;
		}
	}
}
