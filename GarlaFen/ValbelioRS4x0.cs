using System;
using System.Collections.Generic;
using GarlaFen;
using System.Linq;
using GarlaFen.Localization;

namespace GarlaFen
{
    /// <summary>
    /// Base driver for the RS4x0 family. Every reader command is a text line ending in a carriage
    /// return, and the timeout and poll interval are passed to Command on each call.
    /// </summary>
    public abstract class ValbelioRS4x0 : DorlaviaProtocol, IReaderClock, IReaderProfiles, IReaderDeleteFile, IDataEntryList, ISessionNames, IReaderLocalizable
    {
        protected abstract string[] UnitIds();
        /// <summary>
        /// The connection matches only if the trimmed reply to "id" equals one of the UnitIds
        /// entries exactly. A partial match or a different case does not count.
        /// </summary>
        protected override bool test_connection(ReaderConnection connection)
        {
            string rps;
            if (!connection.Command("id\r", 1000, out rps, 50))
                return false;
            return new List<string>(UnitIds()).Contains(rps.Trim());
        }

        public override string DeviceID
        {
            // Serial, Model, FW version, BT FW, BT HW and Used memory all come from the cached
            // reader-info key/value table.
            get { return cached_ri_value("Serial"); }
        }

        public override string DeviceName
        {
            get { return cached_ri_value("Model"); }
        }

        public override string SoftwareVersion
        {
            get { return cached_ri_value("FW version"); }
        }

        public override string BluetoothVersion
        {
            get
            {
                // Only the first 6 characters of the BT FW value are reported. A missing or empty
                // value gives an empty string.
                string s = cached_ri_value("BT FW");
                if (string.IsNullOrEmpty(s)) return string.Empty;
                return s.Substring(0, Math.Min(6, s.Length));
            }
        }

        public override string BluetoothHardware
        {
            get
            {
                string s = cached_ri_value("BT HW");
                if (string.IsNullOrEmpty(s)) return string.Empty;
                return s;
            }
        }

        public override string MemoryLevel
        {
            get { return cached_ri_value("Used memory"); }

        }
  
        public override bool GetAuth() { return true; }

        
        /// <summary>
        /// Retrieve the current reader session file id
        /// used to mark the UI for the session that is
        /// currently running
        /// </summary>
        /// <returns>(string)filename of the current session</returns>
        public override object CurrentFileID()
        {
            string rps;
            if (!_connection.Command("get_current\r", 500, out rps, 250))
                return null;

            // A reply of "OK(12)" gives "12". The first three characters and the last one are cut
            // off.
            rps = rps.Trim();
            if(rps.StartsWith("OK(") && rps.EndsWith(")"))
                return rps.Substring(3, rps.Length-4);

            //"ERR (32) -- Session not finished"
            //"ERR (50) -- Not reading"
            return null;
        }

        /// <summary>
        /// Fast retreive of the files summary. Includes name, date, and tag count.
        /// May return null or be incorrect if listing is not available. 
        /// File object used for GetFile calls.
        /// </summary>
        public override ReaderFile[] GetFileList()
        {
            if (_connection == null)
                return null;

            string rps;
            // Each header line is "ID, lot, count, file, shortname, date, fields...", and the
            // whole reply ends with "OK".
            if (!_connection.Command("read_headers_date\r", 2000, out rps, 250))
            {
                connection_error();
                throw new Exception("Sending command failed");
            }

            rps = rps.Trim();
            if (!rps.EndsWith("OK"))
            {
                connection_error();
                throw new Exception("Command response was incomplete");
            }

            // Strip the trailing "OK" so that only header lines remain for splitting.
            rps = rps.Remove(rps.Length - 2).Trim();
            List<ReaderFile> rtn = new List<ReaderFile>();
            //ID, lot, count, file, shortname, date, fields
            foreach (string file_line in rps.Split('\r'))
            {
                string[] vals = file_line.Trim().Split(',');
                // Lines with fewer than 6 values cannot hold a date, so they are skipped. This
                // also covers blank lines.
                if (vals.Length < 6)
                    continue;

                DateTime dt;
                // The date is yyMMddHHmm with the century assumed to be 20. "2403151030" becomes
                // 15 Mar 2024 10:30:00. Any parse failure uses the current time instead.
                try { dt = new DateTime(int.Parse("20"+vals[5].Substring(0,2)), int.Parse(vals[5].Substring(2, 2)), int.Parse(vals[5].Substring(4, 2)), int.Parse(vals[5].Substring(6, 2)), int.Parse(vals[5].Substring(8, 2)), 0); }
                catch { dt = DateTime.Now; }

                // The file name comes quoted, so the first and last characters are dropped:
                // "\"ABC\"" becomes "ABC".
                string filename = vals[3].Substring(1, vals[3].Length - 2);
                int tag_count = int.Parse(vals[2]);

                // Up to four user fields are kept. Each has its quotes removed and is cut to 3
                // characters.
                string[] fields = new string[] { "", "", "", "" };
                for (int i = 0; i < (vals.Length - 6); i++)
                {
                    fields[i] = vals[6 + i];
                    fields[i] = fields[i].Trim(new char[] { '"' });
                    if (fields[i].Length > 3)
                        fields[i] = fields[i].Remove(3);
                }
                rtn.Add(new ReaderFile(filename, vals[0].Trim(), dt, tag_count, fields));
            }
            // The file cache is cleared only after a full successful listing, so cached downloads
            // never outlive a fresh list.
            file_cache.Clear();
            return rtn.ToArray();
        }

        public bool DeleteFile(ReaderFile file)
        {
            string rps;
            // Sessions are deleted by their reader ID, not by their file name.
            string cmd = "clear_session " + file.ID.ToString() + "\r";
            if (!_connection.Command(cmd, 500, out rps, 250))
            {
                connection_error();
                return false;
            }

            rps = rps.Trim();
            if (!rps.StartsWith("OK"))
                return false;

            return true;
        }

        public override bool ClearMemory()
        {
            string rps;
            // Clearing every session is given up to two minutes to finish, far longer than the
            // other commands.
            if (!_connection.Command("clear_session all\r", 120000, out rps, 250))
            {
                connection_error();
                return false;
            }

            rps = rps.Trim();
            if (!rps.StartsWith("OK"))
                return false;

            return true;
        }

        public override int UploadUserfieldsMax
        {
            get { return 3; }
        }

        public override int UploadFilenameMaxLength
        {
            get { return 12; }
        }

        public override bool CanCompareSessions
        {
            get { return true; }
        }

        /// <summary>
        /// Returns the ID inside "OK(...)", which the upload then uses with write_tags.
        /// </summary>
        protected override string write_session_header(string SessionName, string[] Fields)
        {
            //write_header [[filename],[field1],[field2],[field3],[field4]][CR] 
            //[[OK(File ID for write_tags)|--ERR (error #)]][CR]

            string line_cmd = "write_header 0,\"" + SessionName + "\"";
            for (int i = 0; Fields != null && i < Fields.Length; i++)
            {
                // Every field is sent as exactly 3 characters: "AB" becomes "AB " and "Weight"
                // becomes "Wei".
                string str = Fields[i];
                if (str.Length > 3)
                    str = str.Substring(0, 3);
                else if (str.Length < 3)
                    str = str.PadRight(3, ' ');

                line_cmd += ",";
                line_cmd += "\"" + str + "\"";
            }

            string rps;
            if (!_connection.Command(line_cmd + "\r", 1000, out rps, 400))
                throw new Exception("write_header command failed");

            rps = rps.Trim();
            Console.WriteLine("xCreateHeader result is " + rps);
            if (rps.StartsWith("OK(") && rps.EndsWith(")"))
            {
                return rps.Substring(3, rps.Length - 4);
            }
            else
                throw new Exception("write_header response error");
        }

        /// <summary>
        /// Open the given session for comparison and set the compare alert
        /// </summary>
        /// <param name="file_id">ID of the session file on the reader</param>
        /// <param name="alert">Type of alert performed when tag not found or unscanned in loaded session file</param>
        /// <returns>True if compare successful, false otherwise</returns>
        public override bool CompareSession(object file_id, CompareAction alert)
        {
            string rps;
            // The session must be opened for compare before the alert variable is set. If either
            // step fails, the result is false.
            if (!_connection.Command("open_compare " + (string)file_id + "\r", 500, out rps, 250))
                return false;
            if(!rps.Trim().StartsWith("OK"))
                return false;
            // The reader's alert setting is one higher than the CompareAction value, so enum value
            // 0 is written as 1.
            if (!_connection.Command("vw 312 " + ((int)alert + 1).ToString() + "\r", 500, out rps, 250))
                return false;
            if(!rps.Trim().StartsWith("OK"))
                return false;
            return true;
        }

        //IReaderClock
        public virtual bool GetClock(ref DateTime dt)
        {
            string rps;
            // Date and time are two separate commands. A failure in either sending step is
            // reported as a connection error.
            if (!_connection.Command("get_date\r", 1000, out rps, 250))
            {
                connection_error();
                return false;
            }
            string rps2;
            if (!_connection.Command("get_time\r", 1000, out rps2, 250))
            {
                connection_error();
                return false;
            }

            rps = rps.Trim();
            if (rps.Length < 6)
                return false;
            rps2 = rps2.Trim();
            if (rps2.Length < 6)
                return false;

            // The date is yyMMdd and the time is HHmmss. "240315" with "103000" gives 15 Mar 2024
            // 10:30:00.
            dt = new DateTime(int.Parse("20" + rps.Substring(0, 2)), int.Parse(rps.Substring(2, 2)), int.Parse(rps.Substring(4, 2)),
                int.Parse(rps2.Substring(0, 2)), int.Parse(rps2.Substring(2, 2)), int.Parse(rps2.Substring(4, 2)));

            return true;
        }

        public virtual bool SetClock(DateTime dt)
        {
            //refresh the cache before testing "Model" to make sure its populated
            refresh_ri_values(60, 250);

            string rps;
            string ReaderModel = "";
            string pName = "Model";
            if (ri_values.ContainsKey(pName))
                ReaderModel = ri_values[pName];

            // AWL200 takes the whole clock in one bracketed, pipe-separated command. For example,
            // 15 Mar 2024 10:30:00 is sent as "[XSCLOCK|24|03|15|10|30|00]".
            if (ReaderModel == "AWL200")
            {
                string aDate = dt.ToString("yy|MM|dd|HH|mm|ss");
                if (!_connection.Command("[XSCLOCK|" + aDate + "]", 2000, out rps, 250) || !rps.Contains("OK"))
                {
                    connection_error();
                    return false;
                }
                else
                    return true;
            }
            else
            {
                // Other models set the date first and then the time. If the date fails, the time
                // is not sent.
                string aDate = dt.ToString("yyMMdd");
                string aTime = dt.ToString("HHmmss");
                if (!_connection.Command("set_date " + aDate + "\r", 500, out rps, 250) || !rps.Contains("OK"))
                {
                    connection_error();
                    return false;
                }
                else if (!_connection.Command("set_time " + aTime + "\r", 500, out rps, 250) || !rps.Contains("OK"))
                {
                    connection_error();
                    return false;
                }
                else
                    return true;
            }
        }

        //IReaderProfiles
		/// <summary>
		/// Gets the display language of the device as a 2-digit language code, e.g. "en"
		/// </summary>
		/// <returns>2-digit ISO 639-1 language code (except for Portuguese which is 2-char ESPRIT code)</returns>
		public string GetLanguage()
		{
			string value;
            if (!this.GetVariable((int)ValbelioDorlaviaReader.Variables.Output_Language, out value))
                return string.Empty;
			// The language is found by substring in the lower-cased value of variable 300.
			// Anything not recognised falls back to "en".
			value = value.ToLower();

			if(value.Contains("(en"))
				return "en";
			else if(value.Contains("(fr"))
				return "fr";
			else if(value.Contains("(es"))
				return "es";
			else if(value.Contains("por"))
				return "pr";

			return "en"; // default to english
		}
		
		/// <summary>
		/// Sets the display language of the device
		/// </summary>
		/// <param name="language">2-digit ISO 639-1 language code (except for Portuguese which is 2-char ESPRIT code)</param>
		public void SetLanguage(string language)
		{
			// Nothing is written when the requested language already matches the current one.
			string current_language = this.GetLanguage();
			if(current_language == language)
				return; // nothing to do
			
			// Variables are loaded on demand so that variable 300 can be looked up.
			if(vars == null || vars.Count < 1)
			{
				GetVariables();
			}
			ConfigVariable lang_var = null;
            if (vars.Find(n => (int)n.ID == (int)ValbelioDorlaviaReader.Variables.Output_Language) != null)
            {
                lang_var = vars.Find(n => (int)n.ID == (int)ValbelioDorlaviaReader.Variables.Output_Language);
            }
			else
				return; // variable doesn't exist
				
			// Codes 1 to 4 select the reader language. An unlisted code leaves the variable's
			// value as it was, but it is still written back.
			switch(language)
			{
				case "en":
					lang_var.Value = "1";
					break;
				case "fr":
					lang_var.Value = "2";
					break;
				case "es":
					lang_var.Value = "3";
					break;
				case "pt":
				case "pr":
					lang_var.Value = "4";
					break;
			}
			SetVariable(lang_var);
		}
        public string[] GetProfileList()
        {
            string rps;
            if (!_connection.Command("read_profiles\r", 500, out rps, 250))
            {
                connection_error();
                throw new Exception("sending command failed");
            }

            //If OK is not at the end of the response,
            //"OpenProfile: Asynchronous error: No comm with Profile DB(error_err)" </note>
            rps = rps.Trim();
            if (!rps.EndsWith("OK"))
            {
                connection_error();
                throw new Exception("Error in command read_profiles");
            }
            // Strip the trailing "OK". An empty remainder means no profiles and gives null, not an
            // empty array.
            rps = rps.Remove(rps.Length - 2).Trim();
            if (rps == "")
                return null;

            return rps.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries); //profile name delimited by line ends
        }

        public bool LoadProfile(string idx)
        {
            string rps;
            if (!_connection.Command("open_profile " + idx + "\r", 500, out rps, 250))
            {
                return false;
            }

            if (rps.Contains("OK"))
                return true;

            // A reply that only echoes the command name is also treated as success.
            return rps.StartsWith("open_profile");
        }

        public bool SaveProfile(string p_name)
        {
            string rps;
            string cmd_str = "save_profile";
            // With an empty name the command is sent without an argument.
            if (p_name.Length > 0)
                cmd_str += " \"" + p_name + "\"";
            cmd_str += "\r";
            if (!_connection.Command(cmd_str, 500, out rps, 250))
                return false;
            return rps.Contains("OK");
        }

        /// <summary>
        /// Delete the profile with the given name
        /// </summary>
        /// <returns>True if profile existed and was deleted, false otherwise</returns>
        public bool DeleteProfile(string name)
        {
            string rps;
            if (!_connection.Command("clear_profile " + name + "\r", 500, out rps, 250))
                return false;
            return rps.Contains("OK");
        }

        protected override string dorlavia_upload_timestamp_format(DateTime dt)
        {
            return dt.ToString("yyMMddHHmmss");
        }
        /// <summary>
        /// Variables in this list go into the Reader Settings group in GetBasicVariables.
        /// </summary>
        readonly List<int> basic_var_ids = new List<int>(new int[] 
            {1,     //use field names flag (dorlavia_cl-1:645; fdx_a-0:591)
              329,  //automatic download enable (dorlavia_cl-1:537; fdx_a-1:540)
              336,  //end session on inactivity (dorlavia_cl-415; tiris:8 fdx_a:10)
              332,  //rfid repeats (dorlavia_cl-3:371; fdx_a-2:369) 
              333,  //ability to scan (dorlavia_cl-1:15; fdx_a-0:75)
              306});//interface speed (dorlavia_cl-4:518; fdx_a-8:521)
        /// <summary>
        /// Variables in this list go into the Bluetooth group, unless they are also in
        /// basic_var_ids.
        /// </summary>
        readonly List<int> bluetooth_var_ids = new List<int>(new int[]
            {303,   //bluetooth enabled (dorlavia_cl-0:517; fdx_a-1:523)
              309,  //bluetooth mac address (dorlavia_cl-OFF; fdx_a-OFF) <note>Not implemented for Valbelio branded models</note>
              335,  //comm. inactivity timeout (dorlavia_cl-12:577; fdx_a-15:580)
              330,  //BLE comm on/off (dorlavia_cl-0:605; fdx_a-1:608)
              331});//BLE TX Power (dorlavia_cl-1:610; fdx_a-0:613)
        public override IList<ConfigVariable> GetVariables()
        {
            // The base call fills vars. Only the MAC entry is replaced afterwards.
            base.GetVariables();

            //adjust the type of mac value so that it gets displayed as a MAC value, rather than the default which is a string of chars
            for (int i = 0; i < vars.Count; i++)
            {
                DorlaviaConfigVariable var = (DorlaviaConfigVariable)vars[i];
                if ((int)var.ID == 309 && var.Type == ConfigVariableType.ByteArray)
                {
                    string mac_text = "";
                    for (int j = 0; j < vars[i].Value.Length; j++)
                    {
                        // A colon goes before every second character after the first, so "001122"
                        // becomes "00:11:22".
                        if (j > 0 && j % 2 == 0)
                            mac_text += ":";
                        mac_text += vars[i].Value[j].ToString();
                    }
                    // The variable is replaced with a MACAddress-typed copy. The loop stops after
                    // the first match.
                    vars[i] = new ValbelioConfigVariable(var, ConfigVariableType.MACAddress);
                    vars[i].Value = mac_text;
                    break;
                }
            }
            return vars;
        }

        public override IList<ConfigVariable> GetBasicVariables()
        {
            if (vars == null || vars.Count < 1)
                GetVariables();

            List<ConfigVariable> rv = new List<ConfigVariable>();
            // IDs in neither list are left out of the basic set. Reader Settings wins if an ID is
            // in both lists.
            foreach (DorlaviaConfigVariable var in vars)
            {
                //Reader settings group
                if (basic_var_ids.Contains((int)var.ID))
                {
                    rv.Add(DorlaviaConfigVariable.CopyToGroup(var, Translations.LPR_Group_Reader_Settings));
                }
                else
                    if (bluetooth_var_ids.Contains((int)var.ID))
                    {
                        //Bluetooth group
                        rv.Add(DorlaviaConfigVariable.CopyToGroup(var, Translations.LPR_Group_Bluetooth_Settings));
                    }
            }

            return rv;
        }

        //Predefined Formats
        internal class DorlaviaPredefinedConfigVars
        {
            public ConfigIdCodeFormat format;
            ///
            /// The matching config vars to update - there is 1 write_x command
            /// for a collection of vars, however, the different write_x commands
            /// update varying subsets of the vars, so we need to keep track of
            /// which subset each predefined format uses and send the matching
            /// set and order the command parameters values in the matching order
            /// See RS410_Labelist_3 doc for details and for write_x commands
            ///
            public int var_index;
            public string[] var_values;
        }
        /// <summary>
        /// The four ID subsets are selected by var_index 0 to 3. The order of each array is the
        /// order in which values are written.
        /// </summary>
        static int[] var_ids0 = new int[] {313, 314, 315, 316, 317, 318, 319, 320, 321, 322, 323, 324, 325, 326};
        static int[] var_ids1 = new int[] {303, 330, 331, 335};
        static int[] var_ids2 = new int[] {303, 330, 331, 313, 314, 315, 316, 317, 318, 319, 320, 321, 322, 323, 324, 326};
        static int[] var_ids3 = new int[] {303, 335, 330, 331, 313, 314, 315, 316, 317, 318, 319, 320, 321, 322, 323, 324, 326};
        /// <summary>
        /// Each var_values array must line up one-to-one with its var_ids array. ApplyFormat
        /// rejects an entry if the lengths differ.
        /// </summary>
        static DorlaviaPredefinedConfigVars[] format_vars = new DorlaviaPredefinedConfigVars[]
            {
                new DorlaviaPredefinedConfigVars{ format = PredefinedConfigs._15digit(),                
                    var_index=0,
                    var_values = new string[] {"0", "1 (Formatted)", "1 (Decimal)", "5 (None)", "3 (None)", "0", "0", "0", "0", "1", "2 (Numeric)","5 (None)", "2 (Retagging/User Code/Reserved)", "1"} },
                
                new DorlaviaPredefinedConfigVars{ format = PredefinedConfigs._16digit(),               
                    var_index=0,
                    var_values = new string[] {"0", "1 (Formatted)", "1 (Decimal)", "5 (None)", "3 (None)", "0", "0", "0", "0", "1", "2 (Numeric)","4 (Space)", "2 (Retagging/User Code/Reserved)", "1"} },
                
                new DorlaviaPredefinedConfigVars{ format = PredefinedConfigs._iso_time(),            
                    var_index=0,
                    var_values = new string[] {"1", "1 (Formatted)", "1 (Decimal)", "7 (STX)", "4 (Numeric)", "1", "1", "1", "1", "1", "2 (Numeric)","5 (None)", "2 (Retagging/User Code/Reserved)", "1"} },
                
                new DorlaviaPredefinedConfigVars{ format = PredefinedConfigs._iso_notime(),               
                    var_index=0,
                    var_values = new string[] {"0", "1 (Formatted)", "1 (Decimal)", "7 (STX)", "4 (Numeric)", "1", "1", "1", "1", "1", "2 (Numeric)","5 (None)", "2 (Retagging/User Code/Reserved)", "1"} },
                
                new DorlaviaPredefinedConfigVars{ format = PredefinedConfigs._rs3x0_default(),               
                    var_index=0,
                    var_values = new string[] {"0", "1 (Formatted)", "1 (Decimal)", "2 (L)", "2 (Tiris)", "0", "0", "0", "0", "1", "1 (ISO3166  Alphanumeric)","4 (Space)", "2 (Retagging/User Code/Reserved)", "1"} },
                
                new DorlaviaPredefinedConfigVars{ format = PredefinedConfigs._country_uruguay(),               
                    var_index=0,
                    var_values = new string[] {"0", "1 (Formatted)", "1 (Decimal)", "1 (#)", "3 (None)", "0", "0", "0", "0", "1", "2 (Numeric)","5 (None)", "2 (Retagging/User Code/Reserved)", "1"} },
                
                new DorlaviaPredefinedConfigVars{ format = PredefinedConfigs._computer(),               
                    var_index=1,
                    var_values = new string[] {"1", "0", "1 (Slave)", "\"1234\""} },
                
                new DorlaviaPredefinedConfigVars{ format = PredefinedConfigs._tru_test15(),               
                    var_index=2,
                    var_values = new string[] {"1", "0", "2", "0", "1 (Formatted)", "1 (Decimal)", "5 (None)", "3 (None)", "0", "0", "0", "0", "1", "2 (Numeric)", "5 (None)", "1"} },
                
                new DorlaviaPredefinedConfigVars{ format = PredefinedConfigs._tru_test16(),               
                    var_index=2,
                    var_values = new string[] {"1", "0", "2", "0", "1 (Formatted)", "1 (Decimal)", "5 (None)", "3 (None)", "0", "0", "0", "0", "1", "2 (Numeric)", "4 (Space)", "1"}},
                
                new DorlaviaPredefinedConfigVars{ format = PredefinedConfigs._zebra_printer(), 
                    var_index=3,
                    var_values = new string[] {"1", "\"1234\"", "0", "2", "0", "1 (Formatted)", "1 (Decimal)", "5 (None)", "3 (None)", "0", "0", "0", "0", "1", "2 (Numeric)", "4 (Space)", "1"}}
            };

        public override ConfigIdCodeFormat[] GetAvailableFormats()
        {
            return new ConfigIdCodeFormat[]
            {
                PredefinedConfigs.FactoryDefaults(),
                PredefinedConfigs._15digit(),
                PredefinedConfigs._16digit(),
                PredefinedConfigs._iso_time(),
                PredefinedConfigs._iso_notime(),
                PredefinedConfigs._rs3x0_default(),
                PredefinedConfigs._computer(),
                PredefinedConfigs._tru_test15(),
                PredefinedConfigs._tru_test16(),
                PredefinedConfigs._zebra_printer(),
                PredefinedConfigs._country_uruguay(),
                PredefinedConfigs._country_us()                   
            };
        }

        public override bool ApplyFormat(ConfigIdCodeFormat id)
        {
            string rps;
            // Factory defaults use a separate command, which succeeds only when the reply holds
            // OK.
            if (id == PredefinedConfigs.FactoryDefaults())
            {
                return _connection.Command("load_defaults\r", 1000, out rps, 250) && rps.Contains("OK");
            }

            DorlaviaPredefinedConfigVars config_vars = null;
            foreach (DorlaviaPredefinedConfigVars var in format_vars)
            {
                if (var.format == id)
                {
                    config_vars = var;
                    break;
                }
            }

            // A format offered by GetAvailableFormats but missing from format_vars cannot be
            // applied and returns false.
            if (config_vars == null)
                return false;

            string param_str = "";
            int i = 0;
            int[] var_ids = var_ids0;
            int var_index = config_vars.var_index;
            if (var_index == 1)
                var_ids = var_ids1;
            else
                if (var_index == 2)
                    var_ids = var_ids2;
                else
                    if (var_index == 3)
                        var_ids = var_ids3;
            
            // If the counts differ, the IDs and values would pair up wrongly, so nothing is
            // written.
            if (var_ids.Length != config_vars.var_values.Length)
            {
                return false;
            }

            // Each variable is written with its own "vw id value" command. On the first failure
            // the method stops, and variables already written keep their new values.
            foreach (int var in var_ids)
            {
                param_str = "vw ";
                param_str += var_ids[i].ToString() + " " + config_vars.var_values[i] + "\r";

                if (!_connection.Command(param_str, 1500, out rps, 500))
                    return false;

                rps = rps.Trim();
                if (!rps.Contains("OK"))
                    return false;
                i++;
            }

            return true;
        }

        public override Task[] ReaderTasks()
        {
            return new Task[]
            {
                new ActionTask(() => { format_filesystem("fsh_format\r"); }, Translations.Format_File_System, Translations.RS4x_maintenance_formatting_msg),
                new InformationTask(get_reader_info, Translations.Reader_Information, "")
            };
        }

        /// <summary>
        /// Get a list of all the data entry list headers
        /// *Requires firmware 4.1 or greater*
        /// </summary>
        /// <returns>List of DataEntryList headers populated with only the List description and name, on failure returns null</returns>
        public List<DataEntryList> GetDataEntryListHeaders()
        {
            // Each reply line is "index,name,shortname,flag". The list is active only when the
            // flag is exactly "1".
            List<DataEntryList> myList = new List<DataEntryList>();
            DataEntryList confList;
            string rps;
            if (!_connection.Command("read_de_headers\r", 2000, out rps , 250))
                return null;  //Unable to communicate with reader or not supported

            List<string> stringList = new List<string>(rps.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries));
            // A reply without a separate "OK" line is treated as an error, and null is returned.
            if (stringList.Contains("OK"))
                stringList.Remove("OK");
            else
                return null; //Unexpected response

            foreach (string str in stringList)
            {
                string[] pList = str.Split(',');
                //Minimum required paramaters not received
                if (pList.Length < 4)
                    continue;

                string myName = pList[1];
                // An empty name or short name discards the whole result, not just that line.
                if (myName.Length > 0)
                    myName = myName.Trim(new char[] { '\"' });
                else
                    return null; //Unknown error

                string myShortName = pList[2];
                if (myShortName.Length > 0)
                    myShortName = myShortName.Trim(new char[] { '\"' });
                else
                    return null; //Unknown error

                confList = new DataEntryList(int.Parse(pList[0]), myName, myShortName, pList[3].Equals("1"));
                myList.Add(confList);
            }
            return myList;
        }

        /// <summary>
        /// Create a new data entry list. 
        /// *Requires firmware 4.1 or greater*
        /// </summary>
        /// <param name="list">data entry list to create</param>
        /// <returns>true on success</returns>
        public bool CreateDataEntryList(DataEntryList list)
        {
            string rps;
            string cmd = String.Format("create_de_list \"{0}\" \"{1}\"\r", list.Name, list.ShortName);
            if (!_connection.Command(cmd, 2000, out rps, 250))
                return false; //Communication Error

            if (rps.IndexOf("OK") < 0)
                return false; //Something unexpected happened

            // Items are added one by one to list.Index after the list is created. Their results do
            // not affect the return value.
            foreach (string str in list.DataEntries)
                AddDataEntryItem(list.Index, str);

            return true;
        }

        /// <summary>
        /// Read the requested list returning the 16 memo fields.
        /// *Requires firmware 4.1 or greater*
        /// </summary>
        /// <param name="liste_index">list to request</param>
        /// <returns>List<> of 16 items on success or null if communication error</returns>
        public List<string> ReadDataEntryList(int liste_index)
        {
            List<string> strList = new List<string>();
            string rps;
            string cmd = String.Format("read_de_list {0}\r", liste_index);
            if (!_connection.Command(cmd, 2000, out rps, 250))
                return null; //Communication error

            List<string> rList = new List<string>(rps.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries));
            if (rList.Contains("OK"))
                rList.Remove("OK");
            else
                return null; //Unexpected response.

            // Only the first line of the reply is read. It holds all entries, comma-separated and
            // quoted.
            if(rList.Count > 0)
                strList.AddRange(rList[0].Split(','));
            for (int x = 0; x < strList.Count; x++)
            {
                strList[x] = strList[x].Trim(new char[] { '\"' });
            }

            return strList;
        }

        /// <summary>
        /// Add an entry to the selected list
        /// *Requires firmware 4.1 or greater*
        /// </summary>
        /// <param name="liste_index">list to add item</param>
        /// <param name="item">value to add</param>
        /// <returns>true if success</returns>
        public bool AddDataEntryItem(int liste_index, string item)
        {
            string rps;
            string cmd = String.Format("add_de {0} \"{1}\"\r", liste_index, item);
            if (!_connection.Command(cmd, 2000, out rps, 250))
                return false; //Communication error

            return rps.Contains("OK");
        }

        /// <summary>
        /// Clear all entry lists.
        /// *Requires firmware 4.1 or greater*
        /// </summary>
        public bool ClearDataEntryLists()
        {
            string rps;

            if (!_connection.Command("clear_de_lists\r", 2000, out rps, 250))
                return false; //Communication Error

            return rps.Contains("OK");
        }

        /// <summary>
        /// Define any data entry list that will be shown to the user after scanning a tag.
        /// Call GarlaFen.SetVariable(ConfigVariable.DataEntryList) to enable/disable DataEntry.
        /// Call GarlaFen.SetVariable(ConfigVariable.DataEntryListMaxMem) to set the max memory available.
        /// Note: This will not update the checksum for the downloaded file.
        /// *Requires firmware 4.1 or greater*
        /// </summary>
        /// <param name="active_list">Index's of the requested lists</param>
        /// <returns>True if success</returns>
        public bool SetActiveDataEntryLists(int[] active_list)
        {
            string rps;

            string cmd = "set_de_list";
            // List indexes are sent separated by spaces. An empty array sends the command with no
            // indexes.
            for (int i = 0; i < active_list.Length; i++)
                cmd = cmd + " " + active_list[i].ToString();
            cmd = cmd + "\r";

            if (!_connection.Command(cmd, 2000, out rps, 250))
                return false; //Communication error

            return rps.Contains("OK");
        }

        /// <summary>
        /// Enable/Disable data entry
        /// *Requires firmware 4.8 or greater*
        /// </summary>
        public bool DataEntryEnabled
        {
            set
            {
                string rps;
                // Variable 344 holds the data-entry switch. The result of the write is not
                // checked.
                _connection.Command(String.Format("vw 344 {0}\r", value ? "1" : "0"), 2000, out rps, 250);
            }
            get
            {
                string rps;
                if (!_connection.Command("vr 344\r", 2000, out rps, 250))
                    return false;
                // Only the exact reply "OK(1)" counts as enabled. Communication failures also read
                // as false.
                return rps.Contains("OK(1)");
            }
        }

        /// <summary>
        /// Return the list of Predefined Session names
        /// *Requires firmware 4.2 or greater*
        /// </summary>
        /// <returns>List of strings containing the Predefined Session names</returns>
        public List<string> GetSessionNames()
        {
            List<string> strList = new List<string>();
            string rps;
            if (!_connection.Command("get_session_names\r", 2000, out rps, 250))
                return null; //Communication error

            List<string> rList = new List<string>(rps.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries));
            if (rList.Contains("OK"))
                rList.Remove("OK");
            else
                return null; //Unexpected response.

            // All session names arrive on the first line, comma-separated and quoted.
            if(rList.Count > 0)
                strList.AddRange(rList[0].Split(','));
            for (int x = 0; x < strList.Count; x++)
                strList[x] = strList[x].Trim(new char[] { '\"' });

            return strList;
        }

        /// <summary>
        /// Add an entry to the Predefined Session names
        /// *Requires firmware 4.2 or greater*
        /// </summary>
        /// <param name="item">value to add</param>
        /// <returns>true if success</returns>
        public bool AddSessionName(string item)
        {
            string rps;
            string cmd = String.Format("add_session_name \"{0}\"\r", item);
            if (!_connection.Command(cmd, 2000, out rps, 250))
                return false; //Communication error

            return rps.Contains("OK");
        }

        /// <summary>
        /// Clear the Predefined Session names.
        /// *Requires firmware 4.2 or greater*
        /// </summary>
        public bool ClearSessionNames()
        {
            string rps;

            if (!_connection.Command("clear_session_names\r", 2000, out rps, 250))
                return false; //Communication Error

            return rps.Contains("OK");
        }
    }

    /// <summary>
    /// Copy of a config variable that keeps its values but changes the reported type, used to show
    /// a MAC address.
    /// </summary>
    public class ValbelioConfigVariable : DorlaviaConfigVariable
    {
        public ValbelioConfigVariable(DorlaviaConfigVariable copy, ConfigVariableType new_type) : base(copy)
        {
            _type = new_type;
        }
    }
}
