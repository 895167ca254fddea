/*
 * Implements the older line-based Valbelio protocol: device identity and versions come from a
 * cached ping reply, stored tags are downloaded with "G", and short letter commands are exchanged
 * through GetParam/SetParam. GetFileList must be called before GetFile. It counts stored lines,
 * then streams the "G" dump byte by byte, splitting it into sessions at zero-ID marker tags. The
 * session_data, files and session fields hold that download until the next GetFileList call
 * replaces them. Ping values are cached in ping_values for a fixed interval so repeated property
 * reads do not re-query the device.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace GarlaFen
{
    public abstract class ValbelioLegacyProtocol : ReaderProtocol
    {
        #region Ping

        // cache ping value for a minute
        private System.DateTime last_ping_read = System.DateTime.MinValue;
        /// <summary>
        /// With the default expiry of -1 the cache check always fails, because the elapsed time is
        /// never negative, so the device is queried again. Callers pass 60 to reuse values younger
        /// than a minute.
        /// </summary>
        protected bool refresh_ping_values(int expiry_seconds = -1)
        {
            string data,d;
            // cache the ping values
            if (expiry_seconds > System.DateTime.Now.Subtract(last_ping_read).TotalSeconds)
                return true;

            // The timestamp is reset and the values cleared before querying. A failed "P" command
            // therefore leaves an empty, expired cache rather than stale values.
            last_ping_read = System.DateTime.MinValue;
            ping_values.Clear();

            if (!_connection.Command("P\r", 500, out data, 250)) return false;
            // Each line is either the identity line containing "Valbelio" or a key/value pair split
            // on '-' (or on a space when there is no '-'). Lines that do not split into exactly
            // two parts are ignored.
            foreach (string v in data.Split('\r'))
            {
                d = v.Trim().TrimStart(new char[] { '*' });
                if (d.Contains("Valbelio"))
                {
                    // A second identity line would make Add throw on the duplicate "id" key; the
                    // same applies to repeated keys below.
                    ping_values.Add("id", d);
                }
                else
                {
                    string[] vals;
                    if (d.Split('-').Length > 1)
                        vals = d.Split('-');
                    else
                        vals = d.Split(' ');

                    // For example, "SW-V" followed by digits is stored under key "SW". Lines with
                    // extra dashes split into more than two parts and are skipped.
                    if (vals.Length == 2) ping_values.Add(vals[0].Trim(), vals[1].Trim());
                }
            }

            last_ping_read = System.DateTime.Now;
            return true;
        }

        protected Dictionary<string, string> ping_values = new Dictionary<string, string>();

        /// <summary>
        /// Returns an empty string when the ping fails or the key was not in the reply, so callers
        /// always get a non-null string.
        /// </summary>
        protected string cached_ping_value(string key)
        {
            if (!refresh_ping_values(60)) return string.Empty;
            if (ping_values.ContainsKey(key))
                return ping_values[key];

            return string.Empty;
        }
        #endregion
        #region Files

        /// <summary>
        /// Holds the connection lock for the whole download so no other command interleaves with
        /// the dump. The lock is released in finally even when an exception is thrown.
        /// </summary>
        private bool ReadSessionAndData(int totalLine)
        {
            const int timeout = 2000;

            string data = "";
            bool received = false;
            int line = 0;

            // Request data
            if (!_connection.Send("G\r")) { connection_error(); throw new Exception("Sending 'G' command failed"); }

            // Wait for serial access
            ConnectionLock c = _connection.LockAccess();
            try
            {
                char m;
                Stopwatch sw = new Stopwatch();



                sw.Reset(); sw.Start();
               
                // Wait for incoming data up to timeout
                while (_connection.ReceivedLength() <= 0 && sw.ElapsedMilliseconds < timeout) { } 
                    
                sw.Stop();
                if (sw.ElapsedMilliseconds > timeout-1) { connection_error(); throw new Exception("no response to G command"); } // Timeout?

                do
                {
                    if (_connection.ReceivedLength() > 0)
                    {
                        received = true;
                        while (_connection.ReceivedLength() > 0)
                        {
                            m = (char)_connection.ReadByte();
                            switch (m)
                            {
                                // A carriage return ends one text line. Only lines that decode to
                                // a tag or session marker advance the progress count against
                                // totalLine.
                                case '\r':
                                    if (data != "")
                                    {
                                        if (GetFileFromLine(data))
                                        {
                                            line++;
                                            send_progress(line, totalLine);
                                        }
                                    }
                                    data = "";
                                    break;
                                case '\n':
                                    break;
                                case '\0':
                                    break;

                                default:
                                    data += m.ToString();
                                    break;
                            }

                            // When fewer than 5 bytes remain buffered, it waits up to 250 ms for
                            // more so a brief gap in the stream does not end the download early.
                            if (_connection.ReceivedLength() < 5)
                            {
                                sw.Reset(); sw.Start();

                                // Wait for incoming data up to timeout
                                while (_connection.ReceivedLength() <= 0 && sw.ElapsedMilliseconds < 250) { }
                                sw.Stop();
                            }
                        }
                    }
                    else
                    {
                        // The outer loop ends once the buffer is still empty after a 250 ms wait
                        // following received data. A final line without a trailing '\r' is not
                        // processed.
                        if (received)
                        {
                            sw.Reset(); sw.Start();

                            // Wait for incoming data up to timeout
                            while (_connection.ReceivedLength() <= 0 && sw.ElapsedMilliseconds < 250) { }
                            sw.Stop();
                        }                        
                        
                        received = false;
                    }                    
                } while (_connection.ReceivedLength() > 0);
            }
            finally { if (c != null) c.Dispose(); }
            return true;
        }

        /// <summary>
        /// Each line is "tag[,extra...]". The first field is decoded as the tag and the rest are
        /// copied in order into the four-slot extras array. The device's echo of "G" and
        /// undecodable lines return false so they are not counted as progress.
        /// </summary>
        private bool GetFileFromLine(string line)
        {
            DateTime? dateTime = null;
            string[] extras;
            extras = new string[4];

            var tokens = new List<string>(line.Split(','));
            line = tokens[0];

            // ignore G command result
            if (line == "G") return false;

            // decode a tag read from the line
            RFIDTag tag = RFIDTag.FromString(line, true);
            if (tag == RFIDTag.Empty)
            {
                Debug.WriteLine("invalid tag line " + line);
                return false;
            }
            
            // A read with CCode 0 and ID 0 closes the current session. The session becomes a
            // ReaderFile with a 1-based ID equal to its position in session_data.
            if (tag.CCode == 0 && tag.ID == 0)
            {
                // this is a session breaker
                session_data.Add(session);
                files.Add(new ReaderFile("Session "+session_data.Count, session_data.Count, null, session.Count));
                session = new List<TagRead>();
            }
            else
            {
                dateTime = tag.Timestamp;
                if (tokens.Count > 1)
                {
                    for (int i = 0; i < tokens.Count - 1; i++)
                    {
                        // retain leading zeros in additional data fields
                        extras[i] = tokens[i + 1];
                    }
                }

                TagRead current = new TagRead(tag, dateTime, extras);
                session.Add(current);
            }

            return true;
        }
        
        /// <summary>
        /// Sends "l" and reads four digits after "L-", so "L-0123" gives 123. Replies without "L-"
        /// give 0, which GetFileList treats as nothing to download.
        /// </summary>
        private int GetTagLineCount()
        {
            string data;
            if (!_connection.Command("l", 500, out data,250)) { connection_error(); return 0; }

            int intNumOfLines = 0;
            data = data.Trim();
            // seek the l-xxxx tag if it is present (fw 2.14)
            int pos = data.IndexOf("L-");
            if (pos >= 0)
            {
                intNumOfLines = Convert.ToUInt16(data.Substring(pos + 2, 4));
            }
            return intNumOfLines;
        }


        List<List<TagRead>> session_data = null;
        List<ReaderFile> files = null;
        List<TagRead> session = null;

        public override ReaderFile[] GetFileList()
        {
            int tag_line_count = GetTagLineCount();
            if (tag_line_count <= 0) return new ReaderFile[0];
                        
            files = new List<ReaderFile>();
            session = new List<TagRead>();
            session_data = new List<List<TagRead>>();
            ReadSessionAndData(tag_line_count);            
            // Reads after the last session marker form a final session.
            if (session.Count > 0)
            {
                session_data.Add(session);
                files.Add(new ReaderFile("Session "+session_data.Count, session_data.Count, null, session.Count));
            }            
            return files.ToArray();
        }

        public override TagRead[] GetFile(ReaderFile file)
        {
            if (session_data == null) throw new Exception("AFX-100 file data not downloaded");
            // file.ID is the 1-based session number, so ID 2 returns session_data[1]. IDs beyond
            // the downloaded sessions return null.
            if (session_data.Count >= (int)file.ID)
                return session_data[(int)file.ID - 1].ToArray();

            return null;
        }
        #endregion

        #region Clear Memory

        /// <summary>
        /// Sends "C" and returns true whenever the exchange succeeds, whatever the reply says; a
        /// failed exchange throws.
        /// </summary>
        public override bool ClearMemory()
        {
            string data;
            if (!_connection.Command("C\r", 2000, out data, 250)) throw new Exception("Sending 'C' command failed");
            return true;
        }
        #endregion

        private int memory_capacity = 0;
        /// <summary>
        /// Capacity is worked out once, as the stored line count ("l") plus the free count ("f").
        /// It is cached in memory_capacity, and later calls re-read only "l". For example l=100 and
        /// f=900 give "100/1000", and a later l=150 gives "150/1000". If parsing fails both counts
        /// fall to 0, and capacity stays 0 so it is recomputed next time.
        /// </summary>
        public override string MemoryLevel
        {
            get
            {
                int fileEntries=0;
                int remainCapacity=0;
                try
                {
                    fileEntries = int.Parse(GetParam("l"));
                    if (memory_capacity == 0)
                    {
                        remainCapacity = int.Parse(GetParam("f"));
                    }
                }
                catch
                {
                    fileEntries = 0;
                    remainCapacity=0;
                }
                
                if(memory_capacity==0)
                {
                    // store number of tags that the reader can hold
                    memory_capacity = fileEntries + remainCapacity;
                }               
                return string.Format("{0}/{1}", fileEntries, memory_capacity);
            }
        }
                

        #region Device Information

        public override string DeviceID { get { return cached_ping_value("id"); } }

        /// <summary>
        /// Returns the text after the first 'V' in the ping "SW" value. With no 'V', IndexOf gives
        /// -1 and the whole value is returned.
        /// </summary>
        public override string SoftwareVersion
        {
            get
            {
                string resp = cached_ping_value("SW");
                return resp.Substring(resp.IndexOf('V') + 1);
            }
        }

        public override string BluetoothVersion { get { return string.Empty; } }

        public override string HardwareVersion
        {
            get
            {
                string resp = cached_ping_value("HW");
                return resp.Substring(resp.IndexOf('V') + 1);
            }
        }
        #endregion

        #region Utility

        /// <summary>
        /// Sends the lower-case letter and returns the text after "X-", where X is its upper-case
        /// form, up to the next carriage return. The Substring(pos+2) offset assumes a
        /// single-letter parameter. Returns an empty string on failure or when the marker is
        /// absent.
        /// </summary>
        protected string GetParam(string param)
        {
            string data;
            if (!_connection.Command(param.ToLower(), 500, out data,250)) { connection_error(); return string.Empty; }

            data = data.Trim();
            int pos = data.IndexOf(param.ToUpper() + "-");
            if (pos >= 0)
            {
                return data.Substring(pos+2).Split('\r')[0];                
            }
            return string.Empty;
        }

        /// <summary>
        /// Sends the upper-case letter followed by the value, then returns the device's echo after
        /// "X-". SetClock compares that echo with what was written.
        /// </summary>
        protected string SetParam(string param, string value)
        {
            string data;
            if (!_connection.Command(param.ToUpper() + value + "\r", 500, out data, 250)) { connection_error(); return string.Empty; }            
            data = data.Trim();
            int pos = data.IndexOf(param.ToUpper() + "-");
            if (pos >= 0)
            {
                return data.Substring(pos + 2);
            }
            return string.Empty;
        }

        #endregion
    }
}
