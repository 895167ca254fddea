/*
 * Checks the LPR reader class against the default simulated reader on COM7. The tests cover
 * identification, a send from a buffer offset under the link lock, and reading, grouping and
 * writing variables, including a factory-defaults reset. They also cover downloading and clearing
 * the single session. Each test opens its own link through connect, which only works inside a
 * SimulatedReader block.
 */
using System.Linq;
using GarlaFen;
using Xunit;

namespace Tests
{
    public class LprReaderTests
    {
        /// <summary>
        /// Opens COM7 at 9600 and identifies an LPR on it; the assertions fail the test if the port
        /// does not open or the reader refuses.
        /// </summary>
        static ValbelioLpr connect()
        {
            ReaderCom link = new ReaderCom("COM7", 9600);
            Assert.True(link.Open());
            ValbelioLpr reader = new ValbelioLpr();
            Assert.True(reader.Connect(link));
            return reader;
        }

        [Fact]
        public void ConnectOnListedPortIdentifiesReader()
        {
            using (new SimulatedReader())
            {
                // COM7 is listed because SimulatedReader registers it under the registry's serial
                // device map.
                Assert.Contains("COM7", ReaderCom.AvailableConnections());
                ValbelioLpr reader = connect();
                Assert.Equal("10012345", reader.DeviceID);
                Assert.Equal("1.2.3", reader.SoftwareVersion);
                Assert.Equal("7.1.15", reader.BluetoothVersion);
                reader.Disconnect();
            }
        }

        [Fact]
        public void LinkSendsFromAnOffsetAndIsFreeAfterANestedLock()
        {
            using (new SimulatedReader())
            {
                ReaderCom link = new ReaderCom("COM7", 9600);
                Assert.True(link.Open());
                using (link.LockAccess())
                    Assert.True(link.Send(System.Text.Encoding.ASCII.GetBytes("..i\r"), 2));
                // Another thread must be able to take and release the lock within 2 seconds once
                // the lock taken around Send has been disposed; a lock still held would make Wait
                // time out.
                Assert.True(System.Threading.Tasks.Task.Run(() => link.LockAccess().Dispose()).Wait(2000));
                link.Close();
            }
        }

        [Fact]
        public void VariablesAreReadGroupedAndWrittenBack()
        {
            using (SimulatedReader sim = new SimulatedReader())
            {
                ValbelioLpr reader = connect();
                // The reader must report exactly as many variables as the simulator holds.
                Assert.Equal(sim.Device.Variables.Count, reader.GetVariables().Count);
                var basic = reader.GetBasicVariables();
                // Variable 124 belongs to "Reader Settings", has four options, and shows its value
                // as the number and the label.
                ConfigVariable format = basic.Single(v => (int)v.ID == 124);
                Assert.Equal("Reader Settings", format.Group);
                Assert.Equal(4, format.Options.Count);
                Assert.Equal("1 (15 Digits)", format.Value);
                Assert.Equal("LPR-0001", basic.Single(v => (int)v.ID == 342).Value);
                Assert.Equal("Bluetooth Settings", basic.Single(v => (int)v.ID == 309).Group);
                // The output-language variable must not appear among the basic variables.
                Assert.DoesNotContain(basic, v => (int)v.ID == (int)ValbelioDorlaviaReader.Variables.Output_Language);

                ConfigVariable name = basic.Single(v => (int)v.ID == 342);
                name.Value = "Barn 2";
                format.Value = "3 (ISO 24631-6)";
                Assert.True(reader.SetVariable(name));
                Assert.True(reader.SetVariable(format));
                // The ConfigVariable overload refreshes the object in place, while the ID overload
                // below returns the text through its out parameter.
                Assert.True(reader.GetVariable(name));
                Assert.Equal("Barn 2", name.Value);
                string value;
                Assert.True(reader.GetVariable(124, out value));
                Assert.Equal("3 (ISO 24631-6)", value);

                // Applying factory defaults brings variable 342 back from "Barn 2" to "LPR-0001".
                Assert.True(reader.ApplyFormat(PredefinedConfigs.FactoryDefaults()));
                Assert.Equal("LPR-0001", reader.GetVariables().Single(v => (int)v.ID == 342).Value);
                reader.Disconnect();
            }
        }

        [Fact]
        public void SessionIsDownloadedAndCleared()
        {
            using (new SimulatedReader())
            {
                ValbelioLpr reader = connect();
                ReaderFile session = reader.GetFileList().Single();
                Assert.Equal(2, session.Count);
                TagRead[] tags = reader.GetFile(session);
                Assert.Equal("982000123456789", tags[0].Tag.ToString(RfidDisplayFormat._15Digit));
                // The second read is stamped 2031-01-05 09:35:12.
                Assert.Equal(new System.DateTime(2031, 1, 5, 9, 35, 12), tags[1].Timestamp);
                Assert.True(reader.ClearMemory());
                // After clearing, the LPR still lists one session, now with a count of zero.
                Assert.Equal(0, reader.GetFileList().Single().Count);
                reader.Disconnect();
            }
        }
    }
}
