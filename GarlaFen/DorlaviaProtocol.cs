/*
 * Adds session upload to the basic protocol: UploadFile has the subclass create a session header
 * through write_session_header, then sends one write_tag command per tag carrying the tag number
 * packed into a 64-bit value in hex, a subclass-formatted timestamp, quoted user fields and a hex
 * sum of the command text. WriteSessionTags either returns true or throws, so an upload error
 * leaves UploadFile as an exception. A confirm-then-format helper serves the subclasses'
 * maintenance tasks.
 */
using System;
using System.Xml.Serialization;
using System.Threading;
using System.Windows.Forms;

namespace GarlaFen
{
	// subclass of DorlaviaProtocolBasic for subset of tasks required for Dorlavia protocols
	public abstract class DorlaviaProtocol : DorlaviaProtocolBasic, IFileUpload
	{
        #region IFileUpload Members

		public abstract bool CompareSession(object file_id, CompareAction alert);

        public abstract int UploadUserfieldsMax { get; }
		public int UploadUserfieldsMaxLength { get { return 16; } }
        public abstract int UploadFilenameMaxLength { get; }
        public abstract bool CanCompareSessions { get; }
		// returns the session id
		public object UploadFile(string file_name, string[] field_names, TagRead[] tags)
		{
            string Id;
            int TagsCount = 0;
			Id = write_session_header(file_name, field_names);
			
			int total=tags.Length;
            DateTime Timestamp;
            string TagNumber="";
			int failed=0;
			// Tags without a timestamp are stamped with DateTime.Now when sent; progress is
			// reported after each tag with the running count and the array length.
			for (int count = 0; count < tags.Length; count++)
			{
				TagNumber = tags[count].Tag.ToString();
				string[] Fields = tags[count].Fields;
				if(tags[count].Timestamp.HasValue)
					Timestamp=tags[count].Timestamp.Value;
				else
					Timestamp=DateTime.Now;
				if (WriteSessionTags(Id, TagNumber, Timestamp,Fields))
				{
					TagsCount++;
                    Console.WriteLine("Upload file progress " + TagsCount.ToString() + " total " + total.ToString());
					send_progress(TagsCount,total);
				}
				else
				{
					failed++;
					break;
				}
			}
			
			return Id;
		}

        private string CheckSum(string Command)
        {
            int ByteSum;
            // Sums the UTF-16 values of every character once the command word is removed and
            // prints at least four upper-case hex digits, so "AB" gives 65 + 66 = 131, written
            // 0083.
            string ActualCommand = Command.Replace("write_tag ", "");
            ByteSum = 0;
            for (int count = 0; count < ActualCommand.Length; count++)
            {
                ByteSum = ByteSum
                    + ActualCommand[count];
            }
            return String.Format("{0:X4}", ByteSum);
        }
        private string ConvertDec_Hex(string Number)
        {
            // Number needs at least 16 characters: 0 to 2 are the country code, 3 is skipped and 4
            // to 15 the animal ID, so "123 000000000042" packs country 123 and ID 42 with the top
            // bit set, printed as hex without leading zeros.
            return String.Format("{0:X}", GetTagValue("1", "0", "0", "0", "0", Number.Substring(0, 3), Number.Substring(4, 12)));
        }
        /// <summary>
        /// Each part is shifted to its bit position and added without masking: top bit 63, then 60,
        /// 55, 49, 48, country at 38 and the ID in the low bits. A part that fails to parse counts
        /// as 0. Country 1, ID 42 and the top bit give 800000400000002A.
        /// </summary>
        private ulong GetTagValue(string animalBit, string retag, string usercode, string reserved, string datablock, string countrycode, string animalid)
        {
            ulong part = 0;
            ulong tag_value = 0;
            ulong.TryParse(animalBit, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.CurrentCulture, out part);
            tag_value += part << 63;
            ulong.TryParse(retag, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.CurrentCulture, out part);
            tag_value += part << 60;
            ulong.TryParse(usercode, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.CurrentCulture, out part);
            tag_value += part << 55;
            ulong.TryParse(reserved, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.CurrentCulture, out part);
            tag_value += part << 49;
            ulong.TryParse(datablock, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.CurrentCulture, out part);
            tag_value += part << 48;
            ulong.TryParse(countrycode, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.CurrentCulture, out part);
            tag_value += part << 38;
            ulong.TryParse(animalid, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.CurrentCulture, out part);
            tag_value += part;

            return tag_value;
        }

        protected abstract string dorlavia_upload_timestamp_format(DateTime dt);

        protected abstract string write_session_header(string SessionName, string[] Fields);

        /// <summary>
        /// Builds write_tag id,hexnumber,timestamp, then a comma and quoted value per field, a
        /// closing comma and the checksum; a null entry leaves an empty field, and a null Fields
        /// array sends four single-space fields.
        /// </summary>
        private bool WriteSessionTags(string Id, string Number,DateTime dt, string[] Fields)
		{
            string Result = "";
            string tag_command = "write_tag " + Id;
            string AnimalId;
            string fields_text = "";
            AnimalId = ConvertDec_Hex(Number);

            tag_command = tag_command + "," + AnimalId + ",";
			tag_command+=dorlavia_upload_timestamp_format(dt);
            if (Fields != null)
            {
                for (int count = 0; count < Fields.Length; count++)
                {
                    fields_text += ",";
                    if (Fields[count] != null)
                    {
                        // Over-long fields are cut to UploadUserfieldsMaxLength and written back
                        // into the caller's array, so the tag's own Fields change too.
                        if (Fields[count].Length > UploadUserfieldsMaxLength)
                            Fields[count] = Fields[count].Substring(0, UploadUserfieldsMaxLength);
                        fields_text += "\"" + Fields[count] + "\"";
                    }
                }
            }
            else
            {
                for (int count = 0; count < 4; count++)
                {
                    fields_text += ",";
                    fields_text += " ";
                }
            }
            tag_command = tag_command
                + fields_text
                + ",";

            tag_command += CheckSum(tag_command);

            // A failed send throws. The reply may arrive in pieces, so text keeps being appended
            // while bytes remain, 50 apart; a reply never starting with OK is resent after 500,
            // three tries in all, before the final throw.
            for (int attempt = 0; attempt < 3; attempt++)
            {
				if (!_connection.Command(tag_command + "\r",1000,out Result, 100))
					throw new Exception("write_tag command failed");
                do
                {
                    Result += _connection.ReceivedString(-1);
                    Result=Result.Trim();
                    if (Result.StartsWith("OK"))
                    {
                        return true;
                    }
                    Thread.Sleep(50);
                } while (_connection.ReceivedLength()>0);
                Thread.Sleep(500);
            }
            throw new Exception("write_tag response error");
        }
        #endregion


		#region dorlavia-specific format option support

		protected void format_filesystem(string cmd)
		{
			// Nothing is sent unless the user answers Yes. The return of Command is not checked;
			// success is judged only by Formatting appearing in the reply, and on success no
			// message is sent and the method does not wait for the format to finish.
			if (MessageBox.Show(GarlaFen.Localization.Translations.RS4x_maintenance_formatting_msg+"\r\n\r\n"+GarlaFen.Localization.Translations.Are_you_sure_you_want_to_continue,
			                    GarlaFen.Localization.Translations.Format_File_System,MessageBoxButtons.YesNo) != DialogResult.Yes)
				return;
			
			send_task_message("Starting format...");
			string result;
			_connection.Command(cmd,1000,out result, 250);
			if (!result.Trim().Contains("Formatting"))
			{
				send_task_message("Failed to start formatting.");
				return;
			}
		}
		
		#endregion
	}
}
