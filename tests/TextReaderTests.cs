/*
 * Covers the text-command reader classes through one probe, Reader.Find, which tries each class on
 * COM7 in a fixed order and returns the first that connects. Tests check identification and
 * session listing, download, delete, clear and upload. They also cover the clock, the language,
 * the reader's own Bluetooth radio, RS430 profiles, data entry lists and session names, and live
 * tag streaming. The tag format and packed settings tests need no device.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using GarlaFen;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Holds the shared probe used by every device test in this file.
    /// </summary>
    static class Reader
    {
        /// <summary>
        /// Opens COM7 and tries each text-command reader class on it, as the program's ReaderManager does.
        /// </summary>
        public static ReaderProtocol Find()
        {
            // All the candidates share one link, so a class that refuses must leave it usable for
            // the next one.
            ReaderCom link = new ReaderCom("COM7", 9600);
            Assert.True(link.Open());
            // Earlier classes get the first try, so each class must refuse every model that is not
            // its own; FirstOrDefault gives null if none connects.
            return new ReaderProtocol[] { new ValbelioLpr(), new HprLite(), new ValbelioGprPlus(), new ValbelioRS430(), new Dorlavia9000() }
                .FirstOrDefault(p => p.Connect(link));
        }
    }

    public class IdentifyTests
    {
        /// <summary>
        /// Rows: model, expected ProtocolName, DeviceName and DeviceID; for the "9000" model the
        /// device name differs from the protocol name.
        /// </summary>
        [Theory]
        [InlineData("LPR", "Valbelio LPR", "LPR", "10012345")]
        [InlineData("HPR-Lite", "HPR Lite", "HPR Lite", "20034567")]
        [InlineData("GPR+", "Valbelio GPR+", "GPR+", "30045678")]
        [InlineData("RS430", "Valbelio RS430", "RS430", "43000123")]
        [InlineData("9000", "Dorlavia 9000", "Dorlavia 9030", "90012345")]
        public void EachModelIsTakenOnlyByItsOwnClass(string model, string protocol, string name, string id)
        {
            using (new SimulatedReader("COM7", model))
            {
                ReaderProtocol reader = Reader.Find();
                Assert.Equal(protocol, reader.ProtocolName);
                Assert.Equal(name, reader.DeviceName);
                Assert.Equal(id, reader.DeviceID);
                reader.Disconnect();
            }
        }
    }

    public class SessionTests
    {
        [Theory]
        [InlineData("HPR-Lite")]
        [InlineData("GPR+")]
        [InlineData("RS430")]
        [InlineData("9000")]
        public void SessionsAreListedDownloadedDeletedAndCleared(string model)
        {
            using (SimulatedReader sim = new SimulatedReader("COM7", model))
            {
                ReaderProtocol reader = Reader.Find();
                ReaderFile[] files = reader.GetFileList();
                // Count.Value throws if a session has no count, so these models must report
                // counts.
                int total = files.Sum(f => f.Count.Value);
                // The reported total must equal the number of lines across all the simulator's
                // sessions.
                Assert.Equal(sim.Device.Sessions.Values.Sum(s => s.Count), total);
                TagRead[] tags = reader.GetFile(files[0]);
                // Each simulator line starts with the 15-digit tag before its first comma, and the
                // downloaded tags must match them in order.
                Assert.Equal(sim.Device.Sessions.First().Value.Select(l => l.Split(',')[0]), tags.Select(t => t.Tag.ToString(RfidDisplayFormat._15Digit)));
                Assert.True(((IReaderDeleteFile)reader).DeleteFile(files[0]));
                // Deleting the first session removes exactly its reads from the total.
                Assert.Equal(total - files[0].Count.Value, reader.GetFileList().Sum(f => f.Count.Value));
                Assert.True(reader.ClearMemory());
                // Assert.All also passes on an empty list, so after clearing either no sessions or
                // only empty ones are accepted.
                Assert.All(reader.GetFileList(), f => Assert.Empty(reader.GetFile(f)));
                reader.Disconnect();
            }
        }

        [Theory]
        [InlineData("RS430")]
        [InlineData("9000")]
        public void UploadedSessionIsReadBack(string model)
        {
            using (new SimulatedReader("COM7", model))
            {
                ReaderProtocol reader = Reader.Find();
                DateTime at = new DateTime(2026, 2, 3, 14, 15, 16);
                // Two tags a minute apart, each with a weight and a note.
                TagRead[] tags = {
                    new TagRead(RFIDTag.FromString("982000123400001"), at, new[] { "452.5", "Heifer with a long note" }),
                    new TagRead(RFIDTag.FromString("982000123400002"), at.AddMinutes(1), new[] { "501", "Steer" }) };
                // UploadFile returns an ID object, which is matched with Equals because its type
                // is up to the reader.
                object id = ((IFileUpload)reader).UploadFile("Sale day", new[] { "Weight", "Note" }, tags);
                ReaderFile file = reader.GetFileList().Single(f => f.ID.Equals(id));
                Assert.Equal("Sale day", file.Name);
                // Field headers are kept to three characters.
                Assert.Equal(new[] { "Wei", "Not" }, file.Fields.Take(2));
                TagRead[] back = reader.GetFile(file);
                Assert.Equal(tags.Select(t => t.Tag), back.Select(t => t.Tag));
                Assert.Equal(tags.Select(t => t.Timestamp), back.Select(t => t.Timestamp));
                // The note is cut to its first 16 characters, "Heifer with a lo".
                Assert.Equal(new[] { "452.5", "Heifer with a lo" }, back[0].Fields);
                reader.Disconnect();
            }
        }
    }

    public class ClockAndLanguageTests
    {
        [Theory]
        [InlineData("HPR-Lite")]
        [InlineData("GPR+")]
        [InlineData("RS430")]
        [InlineData("9000")]
        public void ClockIsSetAndReadBack(string model)
        {
            using (new SimulatedReader("COM7", model))
            {
                ReaderProtocol reader = Reader.Find();
                // The time is half past midnight; InRange allows three seconds for the clock to
                // run on.
                DateTime set = new DateTime(2026, 1, 5, 0, 30, 15), read = DateTime.MinValue;
                Assert.True(((IReaderClock)reader).SetClock(set));
                Assert.True(((IReaderClock)reader).GetClock(ref read));
                Assert.InRange(read, set, set.AddSeconds(3));
                reader.Disconnect();
            }
        }

        [Theory]
        [InlineData("HPR-Lite")]
        [InlineData("GPR+")]
        [InlineData("RS430")]
        public void LanguageIsSetAndReadBack(string model)
        {
            using (new SimulatedReader("COM7", model))
            {
                ReaderProtocol reader = Reader.Find();
                IReaderLocalizable language = (IReaderLocalizable)reader;
                // Setting "pt" reads back as "pr", and "pr" is also accepted as input; switching
                // to "en" first shows that the later "pr" was really applied.
                Assert.Equal("en", language.GetLanguage());
                language.SetLanguage("fr");
                Assert.Equal("fr", language.GetLanguage());
                language.SetLanguage("pt");
                Assert.Equal("pr", language.GetLanguage());
                language.SetLanguage("en");
                language.SetLanguage("pr");
                Assert.Equal("pr", language.GetLanguage());
                reader.Disconnect();
            }
        }
    }

    public class ReaderBluetoothTests
    {
        [Theory]
        [InlineData("LPR")]
        [InlineData("HPR-Lite")]
        [InlineData("GPR+")]
        public void RadioAddressDiscoveryAndPower(string model)
        {
            using (SimulatedReader sim = new SimulatedReader("COM7", model))
            {
                ReaderProtocol reader = Reader.Find();
                IReaderBluetooth radio = (IReaderBluetooth)reader;
                // The radio address is reported with colons.
                Assert.Equal("00:11:AA:BB:CC:DD", radio.BluetoothAddress);
                // Discovery returns the simulator's list of nearby devices.
                Assert.Equal(sim.Device.Nearby, radio.BluetoothDiscover());
                radio.BluetoothReset();
                // After a reset the radio is active; turning the power off makes it inactive, and
                // discovery then returns null rather than an empty list.
                Assert.True(radio.BluetoothActive);
                radio.BluetoothPower = false;
                Assert.False(radio.BluetoothPower);
                Assert.False(radio.BluetoothActive);
                Assert.Null(radio.BluetoothDiscover());
                reader.Disconnect();
            }
        }
    }

    public class Rs430ListTests
    {
        [Fact]
        public void ProfileIsSavedListedLoadedAndDeleted()
        {
            using (new SimulatedReader("COM7", "RS430"))
            {
                ReaderProtocol reader = Reader.Find();
                IReaderProfiles profiles = (IReaderProfiles)reader;
                IReaderConfig config = (IReaderConfig)reader;
                // With no profiles saved, the list is null, not empty.
                Assert.Null(profiles.GetProfileList());
                Assert.True(profiles.SaveProfile("Barn"));
                // Variable 333 is changed to 2 between the two saves, so "Barn" holds its earlier
                // value; loading "Barn" must bring back "1 (Single)".
                ConfigVariable scan = config.GetVariables().Single(v => (int)v.ID == 333);
                scan.Value = "2";
                Assert.True(config.SetVariable(scan));
                Assert.True(profiles.SaveProfile("Field"));
                Assert.Equal(new[] { "Barn", "Field" }, profiles.GetProfileList());
                Assert.True(profiles.LoadProfile("Barn"));
                Assert.True(config.GetVariable(scan));
                Assert.Equal("1 (Single)", scan.Value);
                Assert.True(profiles.DeleteProfile("Barn"));
                Assert.Equal(new[] { "Field" }, profiles.GetProfileList());
                reader.Disconnect();
            }
        }

        [Fact]
        public void DataEntryListIsCreatedFilledReadAndCleared()
        {
            using (new SimulatedReader("COM7", "RS430"))
            {
                ReaderProtocol reader = Reader.Find();
                IDataEntryList lists = (IDataEntryList)reader;
                // List index 1, "Colour", with two entries.
                DataEntryList colour = new DataEntryList(1, "Colour");
                colour.DataEntries.AddRange(new[] { "Red", "Black" });
                Assert.True(lists.CreateDataEntryList(colour));
                Assert.True(lists.SetActiveDataEntryLists(new[] { 1 }));
                lists.DataEntryEnabled = true;
                Assert.True(lists.DataEntryEnabled);
                DataEntryList header = lists.GetDataEntryListHeaders().Single();
                // The header's short name is "COL" for "Colour", and the list is active after
                // SetActiveDataEntryLists.
                Assert.Equal(new object[] { 1, "Colour", "COL", true }, new object[] { header.Index, header.Name, header.ShortName, header.Active });
                List<string> items = lists.ReadDataEntryList(1);
                // Reading a list gives 16 slots, the filled entries first and empty strings after
                // them.
                Assert.Equal(16, items.Count);
                Assert.Equal(new[] { "Red", "Black", "" }, items.Take(3));
                Assert.True(lists.ClearDataEntryLists());
                Assert.Empty(lists.GetDataEntryListHeaders());
                reader.Disconnect();
            }
        }

        [Fact]
        public void SessionNameIsAddedAndListed()
        {
            using (new SimulatedReader("COM7", "RS430"))
            {
                ReaderProtocol reader = Reader.Find();
                ISessionNames names = (ISessionNames)reader;
                // The simulator starts with two session names; after a clear, new names are listed
                // in the order they were added.
                Assert.Equal(new[] { "Pen 1", "Pen 2" }, names.GetSessionNames());
                Assert.True(names.ClearSessionNames());
                Assert.True(names.AddSessionName("Sale ring"));
                Assert.True(names.AddSessionName("Yard"));
                Assert.Equal(new[] { "Sale ring", "Yard" }, names.GetSessionNames());
                reader.Disconnect();
            }
        }
    }

    public class LiveTagTests
    {
        [Fact]
        public void ScannedTagArrivesThroughLiveTag()
        {
            using (SimulatedReader sim = new SimulatedReader("COM7", "GPR+"))
            {
                ReaderProtocol reader = Reader.Find();
                BlockingCollection<string> lines = new BlockingCollection<string>();
                // LiveTag hands over each scanned line as a string; the BlockingCollection lets
                // this thread wait for it with a timeout.
                reader.LiveTag += lines.Add;
                reader.StartLiveRecording();
                System.Threading.Thread.Sleep(500); // the listener first drops what is already waiting
                sim.Device.Scan("982000123456799");
                string line;
                // The scan must arrive within five seconds.
                Assert.True(lines.TryTake(out line, 5000));
                Assert.Equal("982000123456799", line);
                reader.StopLiveRecording();
                Assert.Equal(4, reader.GetFile(reader.GetFileList().Single()).Length);
                reader.Disconnect();
            }
        }
    }

    public class TagFormatTests
    {
        /// <summary>
        /// Rows: format, expected text, and whether that text parses back to the same tag; the Hex
        /// text does not.
        /// </summary>
        [Theory]
        [InlineData(RfidDisplayFormat._15Digit, "982000123456789", true)]
        [InlineData(RfidDisplayFormat._16Digit, "982 000123456789", true)]
        [InlineData(RfidDisplayFormat._27Digit, "A 00000 0 982 000123456789", true)]
        [InlineData(RfidDisplayFormat.Hex, "8000F580075BCD15", false)]
        public void TagNumberIsShownAndReadInEachFormat(RfidDisplayFormat format, string text, bool reads_back)
        {
            RFIDTag tag = RFIDTag.FromString("982000123456789");
            Assert.Equal(text, tag.ToString(format));
            Assert.Equal(reads_back, RFIDTag.FromString(text) == tag);
        }

        [Fact]
        public void FdxaTrvAndDashedNumbersReadBackFromTheirText()
        {
            // FDXA text is the hex digits of the value; TRV text is "TR" followed by the hex
            // digits grouped 2-4-4 with dashes.
            RFIDTag fdxa = new RFIDTag(0xA123456789, eTagType.FDXA), trv = new RFIDTag(0x28DF540076, eTagType.TRV);
            Assert.Equal("A123456789", fdxa.ToString());
            Assert.True(RFIDTag.FromString(fdxa.ToString()) == fdxa);
            Assert.Equal("TR 28-DF54-0076", trv.ToString());
            Assert.True(RFIDTag.FromString(trv.ToString()) == trv);
            // Dashes in a decimal number are ignored when parsing.
            Assert.True(RFIDTag.FromString("982-000123456789") == RFIDTag.FromString("982000123456789"));
        }

        [Fact]
        public void IdCodeFormatComparesWithNull()
        {
            ConfigIdCodeFormat hex = PredefinedConfigs._hex();
            // The == and != operators must handle null on either side, and two separately built
            // hex configs compare equal.
            Assert.True(hex != null && !(hex == null) && hex == PredefinedConfigs._hex());
        }

        [Fact]
        public void PackedSettingsNotifyAgainAfterABatchOfEdits()
        {
            ReaderSettings set = new ReaderSettings();
            List<string> changed = new List<string>();
            set.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
            // The change made between BeginUpdate and EndUpdate raises no notification, not even
            // at EndUpdate, while the later TimeStamp change does.
            set.BeginUpdate();
            set.LeadingZero = true;
            set.EndUpdate();
            set.TimeStamp = true;
            Assert.Equal(new[] { "TimeStamp" }, changed);
        }

        [Fact]
        public void PackedSettingsRoundTrip()
        {
            ReaderSettings set = new ReaderSettings();
            set.InitialCharacter = InitialCharacterValues.init_G;
            set.RecordDelimiterCharacter = RecordDelimiterCharacterValues.none;
            set.TagTypeIdentifier = TagTypeIdentifierValues.TIRIS;
            set.SendDuplicatesNew = SendDuplicatesNew.Send_Upond_ReRead;
            set.LeadingZero = set.TimeStamp = true;
            set.BluetoothOn = set.ContinuousReading = true;
            set.SearchDuplicates = SearchDuplicatesLevel.Last_200;
            // The setters pack the fields into three values, and each setter marks the value it
            // changed.
            Assert.True(set.IdCodeFormat_HasChanged && set.VariousSettings_HasChanged && set.IdCodeMemorySetings_HasChanged);

            // Copying the three packed values into new settings unpacks every field, and assigning
            // them directly leaves all the changed flags false.
            ReaderSettings read = new ReaderSettings { IdCodeFormat = set.IdCodeFormat, VariousSettings = set.VariousSettings, IdCodeMemorySetings = set.IdCodeMemorySetings };
            Assert.Equal(InitialCharacterValues.init_G, read.InitialCharacter);
            Assert.Equal(RecordDelimiterCharacterValues.none, read.RecordDelimiterCharacter);
            Assert.Equal(TagTypeIdentifierValues.TIRIS, read.TagTypeIdentifier);
            Assert.Equal(SendDuplicatesNew.Send_Upond_ReRead, read.SendDuplicatesNew);
            Assert.True(read.LeadingZero && read.TimeStamp && read.BluetoothOn && read.ContinuousReading);
            // Fields that were never set must stay false after the round trip.
            Assert.False(read.RawFormat || read.PowerOnReading || read.BluetoothPairing);
            Assert.Equal(SearchDuplicatesLevel.Last_200, read.SearchDuplicates);
            Assert.False(read.IdCodeFormat_HasChanged || read.VariousSettings_HasChanged || read.IdCodeMemorySetings_HasChanged);
        }
    }
}
