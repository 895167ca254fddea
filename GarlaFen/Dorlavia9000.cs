/*
 * Drives a reader that speaks a text command set over the inherited _connection: each operation
 * sends a carriage-return-terminated command with a timeout, then checks the reply for an "OK"
 * prefix or unwraps an OK(...) value. Identity properties, session listing and deletion, clock
 * access, remote connection and format presets all follow this send-then-parse pattern, and
 * GetClock, SetClock and RemoteConnect call GetAuth before their own commands. RemoteConnect owns
 * the remote-link flag, which closing_connection clears. Two IReaderReprogram classes hold a
 * reader instance to report its versions and start an external flashing process, and a comparer
 * orders two-digit, dot, three-digit version strings numerically.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using System.Threading;
using System.IO;
using System.Diagnostics;
using System.Windows.Forms;

namespace GarlaFen
{
	// version specific subclass of DorlaviaProtocol for Dorlavia 9000 command set
	public class Dorlavia9000 : DorlaviaProtocol, IReaderClock, IReaderDeleteFile 
	{
		public override string ProtocolName 
		{ 
			get { return "Dorlavia 9000"; } 
		}
		public override string DeviceID 
		{ 
			get {
                string response;
				if (!_connection.Command("i\r", 500, out response, 50))
					return string.Empty;
                // Drops the line end and the leading character of the reply; an empty reply
                // would throw here.
                response = response.Trim().Substring(1);
                return response;
			} 
		}
		public override string DeviceName 
		{ 
			get {
				string response;
                // Stays empty unless the reply to vr 1 is an OK(...) value other than "Default";
                // for OK("North") the Substring drops "OK(" and ")", the quote trim leaves North,
                // and the suffix becomes " (North)".
                string reader_id = "";
				string model_name = "";
				// authenticate for admin
				_connection.Command("auth 4500\r",500,out response,50);
				if (!_connection.Command("vr 1\r",500,out response,50))
					return null;
				
				response = response.Trim();
				if (response != "OK(\"Default\")" && response.StartsWith("OK(") && response.EndsWith(")"))
					reader_id = " (" + response.Substring(3,response.Length-4).Trim(new[]{'\"'}) + ")";

				if (!_connection.Command("vr 119\r",500,out response,50))
					return null;

				response = response.Trim();
				// "Not Set" or an unexpected reply leaves just "Dorlavia " with a trailing space, so
				// the result is never empty once both commands succeed.
				if (response != "OK(\"Not Set\")" && response.StartsWith("OK(") && response.EndsWith(")"))
					model_name = "Dorlavia " + response.Substring(3,response.Length-4).Trim(new[]{'\"'});
                else
                    model_name = "Dorlavia ";

                return model_name + reader_id;
			}
		}
		public override string SoftwareVersion 
		{ 
			get {
                string response;
				if (!_connection.Command("v\r",500,out response,50))
					return string.Empty;
				response = response.Trim();
				// Replies of six characters or fewer are returned whole; longer ones lose their
				// first six characters, so a ten-character reply yields its last four.
				if (response.Length > 6)
					return response.Substring(6);
				return response;
			} 
		}
		public string MajorSoftwareVersion
		{
			// Takes the first two characters of the version, for example "06" from "06.123". A
			// shorter version, such as the empty string returned when the command fails, is given
			// whole.
			get { string version = this.SoftwareVersion; return version.Substring(0,Math.Min(2,version.Length)); }
		}
		public override string BluetoothVersion 
		{ 
			get { return string.Empty; } 
		}
		public string RFMVersion
		{
			get {
                string response;
				if (!_connection.Command("rmv\r",500,out response,50))
					return string.Empty;
				return response.Trim();
			} 
		}
		
		
		// Only perform Version Query to validate connection
		protected override bool test_connection(ReaderConnection connection)
		{
			string response;
			if (!connection.Command("V\r", 500, out response, 50))
				return false;
			// The pattern is unanchored, so it may match anywhere in the reply: "02." then groups
			// of two, two and three digits, optional word characters, a comma and space, then
			// three slash-separated numbers of one or two, one or two and four digits.
			Regex expr = new Regex(@"02\.\d{2}\.\d{2}\.\d{3}\w*, \d{1,2}/\d{1,2}/\d{4}");
			bool is_dorlavia9000 = false;
			if (expr.IsMatch(response))
				is_dorlavia9000 = true;
			return is_dorlavia9000;
		}

		protected override void closing_connection()
		{
			// RemoteConnect(null) sends the escape sequence and clears the flag without connecting
			// again, so a remote link is dropped before closing proceeds.
			if (RemoteConnected)
				RemoteConnect(null);
		}
		
		// Clear any previous error conditions, and authenticate for administrator
		public override bool GetAuth()
		{
			string response;
			// retry up to 3 times
			for (int rep = 0; rep < 3; rep++)
			{
				if (rep > 0)
					Thread.Sleep(500);
				if (!_connection.Command("auth 4500\r",2000,out response,100))
					return false;
				if (response.Trim().StartsWith("OK"))
					return true;
			}
			return false;
		}
		
		// returns a string for the file number, or null if no file loaded
		public override object CurrentFileID()
		{
			string response;
			// When the selected header has at least six comma-separated fields, its first field is
			// returned as the ID; a shorter reply gives null.
			if (!_connection.Command("read_headers selected\r",500,out response,250))
				return false;
			string[] row = response.Trim().Split(new [] {','});
			if (row.Length >= 6)
				return row[0];
			
			return null;
		}
		
		// full list of entries must be available for program use
		// returns ReaderFile list, or throws exception if error or failed on a full list
		public override ReaderFile[] GetFileList()
		{
			string response;
			string cmd = "read_headers";
            // old_sessions is the option exposed by ReaderTasks; when set, the " cleared" argument
            // is appended to the listing command.
            if (old_sessions.Value)
                cmd += " cleared";
            if (!_connection.Command(cmd+"\r", 500, out response, 250))
			{
				connection_error();
				throw new Exception("Failed to send command");
			}
            response = response.Trim();
			// A reply that does not end in OK counts as cut short; connection_error is called
			// before throwing, as on a failed send.
			if (!response.EndsWith("OK"))
			{
				connection_error();
				throw new Exception("Response to command was incomplete");
			}
			response = response.Remove(response.Length-2).Trim(); // chop off "OK" from end
			
			// break up data into lines, convert each to an object
			List<ReaderFile> list = new List<ReaderFile>();
			string session_name;
			int tag_count;
			string[] fields;
			// Rows are split on carriage returns and columns on commas: column 0 is the file
			// number, 2 the tag count, 3 the quoted session name and 5 to 8 the four user fields.
			// Rows with fewer than six columns, such as blank lines, are skipped.
			foreach (string row in response.Split(new [] {'\r'}))
			{
				string[] columns = row.Trim().Split(new [] {','});
				if (columns.Length < 6)
				{
					continue;
                }
                tag_count=int.Parse(columns[2]);
                // Drops the first and last character, the surrounding quotes, so a column reading
                // "Pen A" with its quotes gives Pen A.
                session_name=columns[3].Substring(1,columns[3].Length-2);
                fields=new string[4];
                for (int count=0;count<4;count++)
                {
                    fields[count]=columns[5+count];
                    // Quotes are trimmed and each field cut to three characters, the same width
                    // write_session_header pads or cuts fields to.
                    fields [count]=fields[count].Trim(new[]{'\"'});
                    if (fields[count].Length > 3)
                        fields[count] = fields[count].Remove(3);
                }
                list.Add(new ReaderFile(session_name,
				                        columns[0].Trim(),null,//file number
				                        tag_count,//tag count
				                        fields));
            }

            // The inherited file_cache is cleared only after every row has parsed; any throw above
            // leaves it as it was.
            file_cache.Clear();
			return list.ToArray();
		}
		
		public bool DeleteFile(ReaderFile file)
		{
			string response;
			// The session argument is the string form of the file's ID, which GetFileList fills
			// from column 0. Only a failed send calls connection_error; a delivered reply that is
			// not OK just returns false.
			string cmd = "clear_session "+file.ID.ToString() + "\r";
			if (!_connection.Command(cmd,500,out response,250))
			{
				connection_error();
				return false;
			}
			response = response.Trim();
			if (!response.StartsWith("OK"))
				return false;
			return true;
		}

		public override bool ClearMemory()
		{
			string response;
            // Same pattern as DeleteFile with the argument all, but with a timeout of 10000
            // instead of 500, giving the reader longer to answer.
            if (!_connection.Command("clear_session all\r", 10000, out response, 250))
			{
				connection_error();
				return false;
			}
			response = response.Trim();
			if (!response.StartsWith("OK"))
				return false;
			return true;
		}




		#region IFileUpload Members

		public override int UploadUserfieldsMax
		{
			get { return 4; }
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
        /// Builds write_header 0,"name" followed by each field quoted and forced to exactly three
        /// characters, so "AB" becomes "AB " and "Weight" becomes "Wei". A reply of OK(x) returns
        /// x, which UploadFile passes as the session id to every write_tag; a failed send or any
        /// other reply throws. A null Fields array sends the name alone.
        /// </summary>
        protected override string write_session_header(string SessionName, string []Fields)
        {
            string line_cmd = "write_header 0,\"" + SessionName + "\"";
            string response;

            for (int count = 0; (Fields != null && count < Fields.Length); count++)
            {
                string field = Fields[count];
                if (field.Length > 3)
                    field = field.Substring(0, 3);
                else if (field.Length < 3)
                    field = field.PadRight(3, ' ');
                line_cmd += ",";
                line_cmd += "\"" + field + "\"";
            }

            if (!_connection.Command(line_cmd + "\r",1000,out response,100))
				throw new Exception("write_header command failed");
			response = response.Trim();
			Console.WriteLine("xCreateHeader result is "+response);
			if (response.StartsWith("OK(") && response.EndsWith(")"))
			{
                return response.Substring(3, response.Length - 4);
			}
			throw new Exception("write_header response error");
        }
		
		public override bool CompareSession(object file_id, CompareAction alert)
        {
            string Result;

            // vw 22 is sent with the session id and must answer OK before vw 25 sets the alert
            // mode; either failure returns false, and if only the second fails the first write
            // stays in place.
            if (!_connection.Command("vw 22 "+(string)file_id+"\r",500,out Result, 250))
                return false;
            if (!Result.Trim().StartsWith("OK"))
                return false;
            string alert_cmd = "vw 25 ";
            // None and any value not listed map to 4, Found to 2 and NotFound to 3.
            switch(alert)
            {
                case CompareAction.None: default: alert_cmd+="4"; break;// OFF
                case CompareAction.Found: alert_cmd+="2"; break;// Found
                case CompareAction.NotFound:
                alert_cmd+="3";break;
            }
            if (!_connection.Command(alert_cmd + "\r", 500, out Result, 250))
                return false;
            if (!Result.Trim().StartsWith("OK"))
                return false;
            return true;
		}
		
		public bool GetClock(ref DateTime dt)
        {
            if (!GetAuth())
                return false;

            string Result;
            if (!_connection.Command("time\r", 100, out Result, 250))
                return false;
            if (!Result.StartsWith("OK"))
                return false;

            char[] separators = new char[] { ':', ' ', '.', '(', ')' };
            // Parts are read as 0 the OK prefix, 1 hour, 2 minute, 3 seconds with AM or PM
            // attached, 4 day, 5 month, 6 year, so exactly one separator must sit between values;
            // an empty part from two adjacent separators shifts every index after it.
            string[] ResultParts = Result.Split(separators);

            // Converts 12-hour time to 24-hour time, so 3 PM becomes 15, 12 PM stays 12 and 12 AM
            // becomes 0.
            int Hour = Int32.Parse(ResultParts[1]) % 12;
            if (ResultParts[3].Contains("PM"))
                Hour += 12;
            ResultParts[1] = Hour.ToString();
            // Keeps the two seconds digits and drops the AM/PM suffix, so "07PM" becomes "07".
            ResultParts[3]=ResultParts[3].Substring(0,2);
            dt = new DateTime(Int32.Parse(ResultParts[6]),
                        Int32.Parse(ResultParts[5]),
                        Int32.Parse(ResultParts[4]),
                        Int32.Parse(ResultParts[1]),
                        Int32.Parse(ResultParts[2]),
                        Int32.Parse(ResultParts[3]));
            return true;
            
        }
		
		public bool SetClock(DateTime dt)
		{
			if (!GetAuth())
				return false;
			
			DateTime stampBase=new DateTime(1970,1,1,0,0,0,DateTimeKind.Utc);
			// Seconds since the Unix epoch. DateTime subtraction ignores Kind, so dt's clock
			// reading is counted from the epoch with no time-zone conversion.
			uint seconds = (uint)((dt-stampBase).TotalSeconds);
            
            string Result;
			if (!_connection.Command("time_set("+seconds.ToString()+")\r",500,out Result, 250))
				return false;
			if (!Result.StartsWith("OK"))
				return false;
			return true;
		}

		protected override string dorlavia_upload_timestamp_format(DateTime dt)
		{
			DateTime stampBase=new DateTime(1970,1,1,0,0,0,DateTimeKind.Utc);
			// Same epoch-seconds form as SetClock; DorlaviaProtocol places it in each write_tag
			// command as the tag's timestamp.
			uint seconds = (uint)((dt-stampBase).TotalSeconds);
			return seconds.ToString();
		}
		#endregion
		
		#region IRemoteReader Members

		public bool RemoteConnected
		{
			get { return _is_remote_connected; }
		}

		/// <summary>
		/// Sending three ESC characters and a carriage return comes first in every call; if that
		/// send fails the flag is left as it was. After it the flag is false, so a null address
		/// only disconnects. With an address, authentication, the rc command and a reply starting
		/// OK(Connected) must all succeed before the flag is set.
		/// </summary>
		public bool RemoteConnect(byte? address)
		{
			// Send three ESCs
			if (!_connection.Send(new String(Convert.ToChar(27),3)+"\r"))
				return false;
			
			_is_remote_connected = false;
			if (address.HasValue)
			{
				// attempt to authenticate
				if (!GetAuth())
					return false;
				string result;
				if (!_connection.Command("rc "+address.Value.ToString()+"\r", 5000, out result, 250))
					return false;
				if (!result.Trim().StartsWith("OK(Connected)"))
					return false;
				
				_is_remote_connected = true;
			}
			return true;
		}
		
		#endregion

        public override IList<ConfigVariable> GetBasicVariables()
        {
            // Variables are loaded through GetVariables when vars is null or empty; only those
            // whose ID is in basic_var_ids are returned, each copied into the "Reader Settings"
            // group.
            if (vars == null || vars.Count < 1)
                GetVariables();
            List<ConfigVariable> vars_out = new List<ConfigVariable>();
            foreach (DorlaviaConfigVariable var in vars)
            {
                if (basic_var_ids.Contains((int)var.ID))
                    vars_out.Add(DorlaviaConfigVariable.CopyToGroup(var,"Reader Settings"));
            }
            return vars_out;
        }

        public override ConfigIdCodeFormat[] GetAvailableFormats()
        {
            // The same sixteen presets as format_vars, in the same order; ApplyFormat looks the
            // chosen one up there.
            return new ConfigIdCodeFormat[] { 
                PredefinedConfigs.FactoryDefaults_6000(),
                PredefinedConfigs.FactoryDefaults_8030(),
                PredefinedConfigs.FactoryDefaults_9030(),
                PredefinedConfigs.FactoryDefaults_9060(),
                PredefinedConfigs._15digit(),
                PredefinedConfigs._16digit(),
                PredefinedConfigs._27digit(),
                PredefinedConfigs._iso_time(),
                PredefinedConfigs._iso_notime(),
                PredefinedConfigs._hex(),
                PredefinedConfigs._computer(),
                PredefinedConfigs._tru_test15(),
                PredefinedConfigs._tru_test16(),
                PredefinedConfigs._zebra_printer(),
                PredefinedConfigs._country_uruguay(),
                PredefinedConfigs._country_us() };
        }

        public override bool ApplyFormat(ConfigIdCodeFormat id)
        {
            string[] cmds=null;
            // The loop does not stop at a match, so the last entry equal to id by == supplies the
            // commands; no match returns false before anything is sent.
            foreach(Dorlavia9000PredefinedConigVars pv in format_vars)
            {
                if(pv.format==id)
                    cmds=pv.comm_str.Split(new[]{','});
            }
            if(cmds==null)
                return false;
            
            string response;
            // Commands go out in order with a 5000 timeout each and stop at the first failed send
            // or non-OK reply, leaving earlier ones applied; _tru_test15, for example, sends vw 95
            // 4, vw 124 3 and vw 29 1.
            foreach(string var_cmd in cmds)
            {
                if (!_connection.Command(var_cmd+"\r", 5000, out response, 250))
                    return false;
                if (!response.StartsWith("OK"))
                    return false;
            }
            return true;
        }

        public override Task[] ReaderTasks()
        {
            // old_sessions is the same OptionTask instance whose Value GetFileList reads, so the
            // option set here changes the next listing.
            return new Task[] { 
                new ActionTask(dorlavia_format,"Format File System",Localization.Translations.RS4x_maintenance_formatting_msg),
                new InformationTask(get_reader_info,Localization.Translations.Reader_Information,""),
                old_sessions};
        }

        void dorlavia_format()
        {
            // format_filesystem returns no result, so the reboot command, message and 2000 wait
            // follow even when the user declines or formatting does not start.
            format_filesystem("vf\r");
			_connection.Send("reboot\r");
            send_task_message("Rebooting the reader...");
            Thread.Sleep(2000);
		}
		
		public override IReaderReprogram[] Updateables()
		{
			List<IReaderReprogram> updates = new List<IReaderReprogram>();
			updates.Add(new Dorlavia9000SWUpdate(this));
			// MajorSoftwareVersion sends v to the reader each time it is read, so this check costs
			// a command; the RFM update is offered only for major version 06.
			if (this.MajorSoftwareVersion == "06")
				updates.Add(new Dorlavia9000RFMUpdate(this));
				
			return updates.ToArray();
		}

        OptionTask old_sessions = new OptionTask(null,"Download Old Sessions", false,"");

        bool _is_remote_connected = false;

		readonly List<int> basic_var_ids = new List<int>(new[]{1,4,95,23,24,119});

		public void EnterBootloader()
		{
			_connection.Send("boot\r");
		}

        internal class Dorlavia9000PredefinedConigVars
        {
            public ConfigIdCodeFormat format;
            public string comm_str;
        }

        static Dorlavia9000PredefinedConigVars[] format_vars = new Dorlavia9000PredefinedConigVars[]{
            new Dorlavia9000PredefinedConigVars{ format = PredefinedConfigs.FactoryDefaults_6000(), comm_str="load_defaults ns"},
            new Dorlavia9000PredefinedConigVars{ format = PredefinedConfigs.FactoryDefaults_8030(), comm_str="load_defaults nde"},
            new Dorlavia9000PredefinedConigVars{ format = PredefinedConfigs.FactoryDefaults_9030(), comm_str="load_defaults de"},
            new Dorlavia9000PredefinedConigVars{ format = PredefinedConfigs.FactoryDefaults_9060(), comm_str="load_defaults de"},
            new Dorlavia9000PredefinedConigVars{ format = PredefinedConfigs._15digit(), comm_str="vw 124 3"},
            new Dorlavia9000PredefinedConigVars{ format = PredefinedConfigs._16digit(), comm_str="vw 124 4"},
            new Dorlavia9000PredefinedConigVars{ format = PredefinedConfigs._27digit(), comm_str="vw 124 2"},
            new Dorlavia9000PredefinedConigVars{ format = PredefinedConfigs._iso_time(), comm_str="vw 124 7"},
            new Dorlavia9000PredefinedConigVars{ format = PredefinedConfigs._iso_notime(), comm_str="vw 124 6"},
            new Dorlavia9000PredefinedConigVars{ format = PredefinedConfigs._hex(), comm_str="vw 124 5"},
            new Dorlavia9000PredefinedConigVars{ format = PredefinedConfigs._computer(), comm_str="vw 95 4"},
            new Dorlavia9000PredefinedConigVars{ format = PredefinedConfigs._tru_test15(), comm_str="vw 95 4,vw 124 3,vw 29 1"},
            new Dorlavia9000PredefinedConigVars{ format = PredefinedConfigs._tru_test16(), comm_str="vw 95 4,vw 124 4,vw 29 1"},
            new Dorlavia9000PredefinedConigVars{ format = PredefinedConfigs._zebra_printer(), comm_str="vw 95 4,vw 124 4,vw 29 1"},
            new Dorlavia9000PredefinedConigVars{ format = PredefinedConfigs._country_uruguay(), comm_str="vw 124 3"},
            new Dorlavia9000PredefinedConigVars{ format = PredefinedConfigs._country_us(), comm_str="vw 124 3"}
        };
    }

	
	// Version Comparer for Dorlavia 9000 version numbers (Major.Minor)
	// Will not compare any strings that do not initially contain numeric digits, including those that contain other text
	public class Dorlavia9000VersionComparer : IComparer<string>
	{
		#region IComparer<string> Members

		/// <summary>
		/// The build ID after the first comma is cut off, so "06.123, build" becomes "06.123"; a
		/// comma at index 0 is left in place.
		/// </summary>
		public int Compare(string x, string y)
		{
			// trim off Build ID if present (string after first comma)
			if (x.IndexOf(',') > 0)
				x = x.Substring(0,x.IndexOf(',')).Trim();
			if (y.IndexOf(',') > 0)
				y = y.Substring(0,y.IndexOf(',')).Trim();
			// ensure that all versions match pattern Ww.Zzz, otherwise return 1 (will assume versions are different)
			Regex expr = new Regex(@"[0-9]{2}\.[0-9]{3}");
			// The pattern is unanchored, so the length check below is what limits a version to
			// Ww.Zzz; invalid input returns 1 from both Compare(x, y) and Compare(y, x).
			if (!expr.IsMatch(x) || !expr.IsMatch(y))
				return 1;
			// if either is longer than 6 characters, it is not Ww.Zzz
			if (x.Length > 6 || y.Length > 6)
				return 1;
			
			// Both parse as decimals, so "06.120" against "06.123" is 6.12 against 6.123 and
			// returns -1.
			double x_num = double.Parse(x);
			double y_num = double.Parse(y);
			if (x_num > y_num)
				return 1;
			if (x_num < y_num)
				return -1;
			return 0;
		}

		#endregion

	}
	
	// Reader firmware update
	public class Dorlavia9000SWUpdate : IReaderReprogram
	{
		public string Name
		{ get { return "Reader Firmware"; } }

		public string FolderName
		{ get { return "Dorlavia9000-" + reader.MajorSoftwareVersion; } }

		Dorlavia9000 reader = null;
		
		public Dorlavia9000SWUpdate(Dorlavia9000 unit)
		{ 
			reader = unit;
		}

		#region IReaderReprogram Members

		public string GetCurrentVersion()
		{
			return reader.SoftwareVersion;
		}

		public string GetCurrentBtVersion()
		{
			return reader.BluetoothVersion;
		}

        public string GetCurrentBtHw()
        {
            return reader.BluetoothHardware;
        }

		public IComparer<string> VersionComparer()
		{
			// 9000 uses some extended versioning system
			return new Dorlavia9000VersionComparer();
		}

		public bool StartReprogram(string filename)
		{
			// The port name is read while the connection is still open, since Disconnect follows.
			// The reader is sent into its bootloader and given 1000 before the port is released,
			// then the program's own executable is started elevated through the runas verb,
			// hidden, with -flashsimple, the port and the file. It returns true once the launch is
			// requested and does not wait for flashing; declining the elevation prompt makes
			// Process.Start throw instead.
			string port_name = reader.Connection.Name;
			// get into bootloader via command
			reader.EnterBootloader();
			Thread.Sleep(1000);
			// close down protocol and port
			reader.Disconnect(false); 
			ProcessStartInfo info = new ProcessStartInfo();
			info.FileName = Application.ExecutablePath;		// exe name
			info.Verb = "runas";			// run as admin
			info.WindowStyle = ProcessWindowStyle.Hidden;	// hidden
			info.UseShellExecute = true;
			info.Arguments = "-flashsimple \""+port_name+"\" \""+filename+"\"";
			Process.Start(info)?.Dispose();
			return true;
		}

		#endregion
	}
	
	// RFM firmware update
	public class Dorlavia9000RFMUpdate : IReaderReprogram
	{
		public string Name
		{ get { return "RFM Firmware"; } }

		public string FolderName
		{ get { return "Dorlavia"+reader.RFMVersion.Substring(0,3); } }

		Dorlavia9000 reader = null;
		
		public Dorlavia9000RFMUpdate(Dorlavia9000 unit)
		{ 
			reader = unit;
		}

		#region IReaderReprogram Members

		public string GetCurrentVersion()
		{
			// the build/checksum
			string build = reader.RFMVersion;
			// Keeps what follows the second dot, so "1.2.ABCD" gives ABCD; with fewer than two
			// dots the whole version is returned.
			int pos = build.IndexOf('.',build.IndexOf('.')+1);
			if (pos > 0)
				build = build.Substring(pos+1);
			return build;
		}

		public string GetCurrentBtVersion()
		{
			// no bluetooth on AL
			return null;
		}

		public string GetCurrentBtHw()
		{
			return reader.BluetoothHardware;
		}

		public IComparer<string> VersionComparer()
		{
			// match any string exactly
			return new VersionStringCompare(0);
		}

		public bool StartReprogram(string filename)
		{
			// Unlike the firmware update, no bootloader command is sent: the port is released,
			// 1000 passes, and RFMProgrammer.exe is started unelevated with the file and port,
			// without waiting for it to finish.
			string port_name = reader.Connection.Name;
			// close down protocol and port
			reader.Disconnect(false); 
			Thread.Sleep(1000);
			Process.Start("RFMProgrammer.exe","-f \""+filename+"\" -c \""+port_name+"\"")?.Dispose();
			return true;
		}

		#endregion
	}

}
