/*
 * Tests the legacy-protocol and file-packet reader classes against a simulated reader on COM7.
 * Each model must first be refused by another class and then be identified by its own class. Tests
 * also list and download sessions, which for the file readers includes one corrupted block, then
 * delete and clear them, upload a tag list and read it back from the simulator's store, and for
 * the AFX-100 set the clock and a variable. The last test runs the HPR protocol over a TCP
 * loopback connection instead of a serial port.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using GarlaFen;
using Stubs;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The legacy-protocol readers (AFX-100, RS320) and the file-packet readers (HPR, HPR logger, NX-M).
    /// </summary>
    public class LegacyAndFileReaderTests
    {
        /// <summary>
        /// Opens COM7 at 9600 and connects an instance of the given ReaderProtocol subclass; the
        /// test fails at once if either step fails, so a SimulatedReader must already be running.
        /// </summary>
        static ReaderProtocol connect(Type type)
        {
            ReaderCom link = new ReaderCom("COM7", 9600);
            Assert.True(link.Open());
            ReaderProtocol reader = (ReaderProtocol)Activator.CreateInstance(type);
            Assert.True(reader.Connect(link));
            return reader;
        }

        /// <summary>
        /// Renders each read as the 15-digit tag, a space, and the timestamp as yyMMddHHmmss, so a
        /// read at 2026-01-05 09:30:00 ends in "260105093000"; Timestamp.Value throws if a read has
        /// no timestamp.
        /// </summary>
        static string[] reads(TagRead[] tags)
        {
            return tags.Select(t => t.Tag.ToString(RfidDisplayFormat._15Digit) + " " + t.Timestamp.Value.ToString("yyMMddHHmmss")).ToArray();
        }

        /// <summary>
        /// Each row gives the model, its own class, a class that must refuse it, and the expected
        /// name, ID and version; the file-packet models report an empty ID.
        /// </summary>
        [Theory]
        [InlineData("AFX100", typeof(ValbelioAFX100), typeof(ValbelioRS320), "Valbelio AFX-100", "10077777", "2.14")]
        [InlineData("RS320", typeof(ValbelioRS320), typeof(ValbelioAFX100), "Valbelio RS320/RS340 (20)", "10054321", "3.07")]
        [InlineData("HPR", typeof(HPR), typeof(HPRLogger), "HPR 1200", "", "1.4.2")]
        [InlineData("HPRLogger", typeof(HPRLogger), typeof(DorlaviaNXM), "HPR Logger 200", "", "2.0.1")]
        [InlineData("NXM", typeof(DorlaviaNXM), typeof(HPR), "NX-M", "", "3.1.0")]
        public void ModelIsIdentifiedAfterAnotherRefused(string model, Type type, Type other, string name, string id, string version)
        {
            using (new SimulatedReader("COM7", model))
            {
                ReaderCom link = new ReaderCom("COM7", 9600);
                Assert.True(link.Open());
                // The refused attempt must leave the link usable, because the right class connects
                // on the same open link right after.
                Assert.False(((ReaderProtocol)Activator.CreateInstance(other)).Connect(link));
                ReaderProtocol reader = (ReaderProtocol)Activator.CreateInstance(type);
                Assert.True(reader.Connect(link));
                Assert.Equal(name, reader.DeviceName);
                Assert.Equal(id, reader.DeviceID);
                Assert.Equal(version, reader.SoftwareVersion);
                reader.Disconnect();
            }
        }

        [Theory]
        [InlineData("AFX100", typeof(ValbelioAFX100))]
        [InlineData("RS320", typeof(ValbelioRS320))]
        public void LegacySessionsAreListedDownloadedAndCleared(string model, Type type)
        {
            using (new SimulatedReader("COM7", model))
            {
                ReaderProtocol reader = connect(type);
                ReaderFile[] files = reader.GetFileList();
                // Two sessions are expected, holding 2 and 1 reads, in that order.
                Assert.Equal(new int?[] { 2, 1 }, files.Select(f => f.Count));
                Assert.Equal("5/1000", reader.MemoryLevel);
                TagRead[] tags = reader.GetFile(files[0]);
                Assert.Equal(new[] { "982000123456789 260105093000", "982000123456790 260105093512" }, reads(tags));
                // The second read carries "398" as its first extra field.
                Assert.Equal("398", tags[1].Fields[0]);
                Assert.True(reader.ClearMemory());
                // Clearing leaves no sessions at all, unlike the LPR, which keeps its single
                // session with a count of zero.
                Assert.Empty(reader.GetFileList());
                reader.Disconnect();
            }
        }

        [Theory]
        [InlineData("HPR", typeof(HPR))]
        [InlineData("HPRLogger", typeof(HPRLogger))]
        [InlineData("NXM", typeof(DorlaviaNXM))]
        public void FileSessionIsDownloadedPastACorruptBlockThenDeletedAndCleared(string model, Type type)
        {
            using (SimulatedReader sim = new SimulatedReader("COM7", model))
            {
                ReaderProtocol reader = connect(type);
                ReaderFile[] files = reader.GetFileList();
                Assert.Equal(new[] { "SESSION1", "SESSION2" }, files.Select(f => f.Name));
                Assert.Equal(new int?[] { 2, 1 }, files.Select(f => f.Count));
                // The simulator corrupts the next block it sends. Both reads must still arrive,
                // and the counter falling back to 0 shows that a corrupted block really was sent.
                sim.Device.CorruptBlocks = 1;
                Assert.Equal(new[] { "982000123456789 260105093000", "982000123456790 260105093512" }, reads(reader.GetFile(files[0])));
                Assert.Equal(0, sim.Device.CorruptBlocks);
                // The cast throws unless the reader class implements IReaderDeleteFile.
                Assert.True(((IReaderDeleteFile)reader).DeleteFile(files[0]));
                Assert.Equal("SESSION2", reader.GetFileList().Single().Name);
                Assert.True(reader.ClearMemory());
                // Clearing is checked against the simulator's own session store, not only through
                // the reader's listing.
                Assert.Empty(sim.Device.Sessions);
                reader.Disconnect();
            }
        }

        [Fact]
        public void NxmFileListCutInsideTheLastFieldGivesTheWholeRecords()
        {
            using (SimulatedReader sim = new SimulatedReader("COM7", "NXM"))
            {
                ReaderProtocol reader = connect(typeof(DorlaviaNXM));
                // CutListing is set to 13, the length of that string, so the listing ends inside
                // the last field of its final record; only the complete SESSION1 record may come
                // back.
                sim.Device.CutListing = "ght\0SESSION2\0".Length;
                Assert.Equal(new[] { "SESSION1" }, reader.GetFileList().Select(f => f.Name));
                reader.Disconnect();
            }
        }

        [Theory]
        [InlineData("HPR", typeof(HPR), "names.txt", "")]
        [InlineData("HPRLogger", typeof(HPRLogger), "names.txt", "")]
        [InlineData("NXM", typeof(DorlaviaNXM), "herd.csv", "Name\r\n")]
        public void TagListIsUploadedAndReadBack(string model, Type type, string file, string heading)
        {
            using (SimulatedReader sim = new SimulatedReader("COM7", model))
            {
                ReaderProtocol reader = connect(type);
                // Three tags, 982 000123456789 to 982 000123456791, each with one field "Cow 0" to
                // "Cow 2".
                TagRead[] tags = Enumerable.Range(0, 3).Select(i => new TagRead(new RFIDTag(982, 123456789 + (ulong)i), null, new[] { "Cow " + i })).ToArray();
                // UploadFile returns the name the reader stored the list under, which need not be
                // the requested "herd.csv": the HPR models give names.txt.
                Assert.Equal(file, ((IFileUpload)reader).UploadFile("herd.csv", new[] { "Name" }, tags));
                // The stored file is ASCII text with CRLF line ends; each line is the 16-digit tag
                // text followed by the field, and only NX-M writes the heading row first.
                Assert.Equal(heading + "982 000123456789,Cow 0\r\n982 000123456790,Cow 1\r\n982 000123456791,Cow 2\r\n", Encoding.ASCII.GetString(sim.Device.Files[file].ToArray()));
                reader.Disconnect();
            }
        }

        [Fact]
        public void Afx100ClockAndVariableAreWrittenAndReadBack()
        {
            using (new SimulatedReader("COM7", "AFX100"))
            {
                ValbelioAFX100 reader = (ValbelioAFX100)connect(typeof(ValbelioAFX100));
                // read starts at MinValue, so passing the range check proves GetClock wrote the
                // value.
                DateTime set = new DateTime(2025, 12, 24, 18, 30, 5), read = DateTime.MinValue;
                Assert.True(reader.SetClock(set));
                Assert.True(reader.GetClock(ref read));
                // Up to three seconds are allowed for the device clock running on between the set
                // and the get.
                Assert.InRange(read, set, set.AddSeconds(3));
                ConfigVariable language = reader.GetBasicVariables().Single(v => (int)v.ID == 202);
                // The variable's value is its number followed by the option label in parentheses.
                Assert.Equal("0 (English)", language.Value);
                language.Value = "7";
                // A bare "7" is refused, while the labelled form of option 2 is accepted and read
                // back unchanged.
                Assert.False(reader.SetVariable(language));
                language.Value = "2 (Espanõl)";
                Assert.True(reader.SetVariable(language));
                Assert.Equal("2 (Espanõl)", reader.GetVariables().Single(v => (int)v.ID == 202).Value);
                reader.Disconnect();
            }
        }

        [Fact]
        public void WifiLinkCarriesCommandAndReplyOnLoopback()
        {
            // Port 0 lets the system choose a free port, which is read back from LocalEndpoint.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            using (TcpClient device = new TcpClient())
            using (ReaderSimulator sim = new ReaderSimulator(null, "HPR"))
            {
                device.Connect(IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port);
                // The simulator talks on the client socket's stream and ReaderWifi wraps the
                // accepted server side, so every command and reply crosses the loopback
                // connection.
                sim.Start(device.GetStream());
                ReaderWifi link = new ReaderWifi(listener.AcceptTcpClient());
                // The listener stops after its single accept; the accepted connection stays open.
                listener.Stop();
                Assert.True(link.Open());
                HPR reader = new HPR();
                Assert.True(reader.Connect(link));
                Assert.Equal("HPR 1200", reader.DeviceName);
                // Address is the IP of the remote end of the accepted connection.
                Assert.Equal("127.0.0.1", link.Address);
                reader.Disconnect();
            }
        }
    }
}
