/*
 * Drives an RS320/RS340 stick reader through short text commands. The reader is recognised by the
 * text Valbelio Stick Reader in its V reply, and the ID and firmware fields are cut from that same
 * reply. It can also release the device to an external configurator program.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;

namespace GarlaFen
{
    #region RS320

    public class ValbelioRS320 : ValbelioLegacyProtocol, IConfigurator
    {
        public override string ProtocolName { get { return "Valbelio RS320/RS340"; } }
        protected override bool test_connection(ReaderConnection connection)
        {
            string response;

            // Accepts the reader only if the V command succeeds and its reply contains the stick
            // reader text.
            if (!connection.Command("V\r", 500, out response, 50)) return false;

            if (response.Contains("Valbelio Stick Reader")) return true;
            else return false;
        }

        public override object CurrentFileID()
        {
            return null;
        }

        public override string DeviceID
        {
            get
            {
                string response;

                if (!_connection.Command("V\r", 500, out response, 250)) return null;

                if (response.Contains("Valbelio Stick Reader"))
                {
                    string[] resp = response.Split(new char[] { '*' });
                    // The V reply is split on '*'; the third field is the ID and the fourth is the
                    // firmware version, so a*b*C1*2.0 gives C1 here and 2.0 in SoftwareVersion.
                    return resp[2].Trim();
                }
                else return null;
            }
        }

        public override string DeviceName
        {
            get
            {
                string response;

                // Sent without a carriage return; the two characters after N- become the model
                // suffix, so N-40 gives Valbelio RS320/RS340 (40).
                if (!_connection.Command("n", 500, out response, 250)) return null;

                response = response.Trim();
                int pos = response.IndexOf("N-");
                if (pos >= 0)
                {
                    return "Valbelio RS320/RS340 (" + response.Substring(pos + 2, 2) + ")";
                }
                else return null;
            }
        }

        public override string SoftwareVersion
        {
            get
            {
                string response;

                if (!_connection.Command("V\r", 500, out response, 250)) return null;

                if (response.Contains("Valbelio Stick Reader"))
                {
                    string[] resp = response.Split(new char[] { '*' });
                    return resp[3].Trim();
                }
                else return null;
            }
        }

        public override string BluetoothVersion { get { return null; } }

        public void start_configurator()
        {
            // Disconnects first and blocks until Configurator.exe exits; it does not reconnect
            // afterwards.
            Disconnect(false);
            using (Process p = new Process())
            {
                p.StartInfo = new ProcessStartInfo("Configurator.exe");
                p.Start();
                p.WaitForExit();
            }
        }
    }
    #endregion
}
