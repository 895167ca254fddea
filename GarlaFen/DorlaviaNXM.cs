using System;
using System.Collections.Generic;
using System.Text;
using GarlaFen;

namespace GarlaFen
{
    public class DorlaviaNXM : HPR
    {
        /// <summary>
        /// A reader counts as an NX-M only if its reply to "rut" starts with this text.
        /// </summary>
        protected override bool test_connection(ReaderConnection connection)
        {
            string r;
            if (!connection.Command("rut\r", 500, out r, 250))
                return false;

            r = r.Trim();
            return r.StartsWith("Dorlavia NX-M");
        }

        public override object UploadFile(string name, string[] field_names, TagRead[] tags)
        {
            
            StringBuilder rv = new StringBuilder();
            // The first line lists the field names, comma-separated.
            for (int i = 0; i < field_names.Length; i++)
            {
                if (i != 0)
                    rv.Append(",");
                rv.Append(field_names[i]);
            }
            rv.Append("\r\n");
            // Each following line is the tag, a comma, and at most the first user field, ending in
            // CR LF.
            for (int i = 0; i < tags.Length; i++)
            {
                rv.Append(tags[i].Tag.ToString());
                rv.Append(",");
                //Note: only supports 1 user field
                if (tags[i].Fields.Length > 0)
                    rv.Append(tags[i].Fields[0]);
                rv.Append("\r\n");
            }
            return upload_file(name, Encoding.ASCII.GetBytes(rv.ToString()));
        }

        public override ReaderFile[] GetFileList()
        {
            List<byte> rx = new List<byte>();
            List<ReaderFile> files = new List<ReaderFile>();
            //command request file list, wait for data to finish coming
            if (!_connection.Command(new byte[] { 0x00, (byte)'f', (byte)'l' }, 30000, rx, 250))
            {
                return files.ToArray();
            }

            /*
             * AA 55 00 00 00 00 00 00 00 02 00 00 03 00 00 04 // header for file
             * 00 00 00 00 00 00 00 50 00 00 00 2A 00 00 80 o // tag
             * 31 35 34 31 52 2D 35 00 00 00 00 00 00 00 // second tag
             * 31 35 34 31 52 2D 35 00 00 04 // file name
            */
            
            while (rx.Count > 0)
            {
                // Bytes are dropped until a 0x00 marker, since each record starts with 0x00.
                while (rx.Count > 0 && rx[0] != 0)
                    rx.RemoveAt(0);

                if (rx.Count < 3)
                {
                    break;
                }

                // Only a sequence 0x00 'l' 'a' starts a file record. For any other sequence one
                // byte is dropped and the scan moves on.
                if (!(rx[1] == (byte)'l')) //file
                {
                    rx.RemoveAt(0);
                }
                else
                {
                    int offset;
                    ReaderFile f = new ReaderFile();
                    if (rx[2] == (byte)'a')
                    {
                        offset = parse_tag_file(rx, ref f);
                        if (offset > 0)
                            files.Add(f);
                    }
                    else //Not a file ID. Only data we care for is file ID
                    {
                        rx.RemoveAt(0); //clear the leading 0x00
                        continue; //skip the code below (only clear the 0x00 for non-detected data)
                    }


                    if (offset > 0)
                    {
                        // The parsed record is removed, up to the name's terminating null, which
                        // the next scan drops.
                        rx.RemoveRange(0, offset);
                    }
                    else if(offset < 0)
                    {
                        //we probably got all the data we ever going to get
                        break;
                    }
                            
                    
                }
            }
            return files.ToArray();
        }

        /* AA 55 00 00 00 00 00 00 00 02 00 00 03 00 00 04 // header for file
             * 00 00 00 00 00 00 00 50 00 00 00 2A 00 00 80 o // tag
             * 31 35 34 31 52 2D 35 00 00 00 00 00 00 00 // second tag
             * 31 35 34 31 52 2D 35 00 00 04 // file name
                */
        int parse_tag_file(List<byte> rx, ref ReaderFile f)
        {
            // 15 bytes cover the 3-byte prefix and three 4-byte counters. A shorter buffer returns
            // -1, and the caller stops scanning.
            if (rx.Count < 15)
                return -1;

            int ptr = 3; //skip cmd letter and null
            string file_name = "";
            uint file_header_length = 0;
            uint tag_count = 0;
            uint field_count = 0;
            string[] fields = null;

            // The counters are little-endian: the bytes 02 00 00 00 give 2.
            for (int i = 0; i < 4; i++) file_header_length |= ((uint)rx[ptr++]) << 8 * i;
            for (int i = 0; i < 4; i++) tag_count |= ((uint)rx[ptr++]) << 8 * i;
            for (int i = 0; i < 4; i++) field_count |= ((uint)rx[ptr++]) << 8 * i;

            //each field takes at least its terminating null in the received data
            if (field_count > (uint)(rx.Count - ptr))
                return -1;

            if (field_count > 0)
            {
                fields = new string[field_count];
                for (int i = 0; i < field_count; i++)
                {
                    while (ptr < rx.Count && rx[ptr] != 0)
                        fields[i] += ((char)rx[ptr++]).ToString();
                    // Each field ends in a null byte, which is skipped before the next field is
                    // read.
                    ptr++; //skip null for the string
                }
                // The reply ended inside the last field, before its null: the record is incomplete.
                if (ptr > rx.Count)
                    return -1;
            }

            while (ptr < rx.Count && rx[ptr] != 0)
                file_name += ((char)rx[ptr++]).ToString();

            f = new ReaderFile(file_name, file_name, null, (int)tag_count, fields);
            // Returns the position of the byte after the file name, which the caller removes.
            return ptr;
        }

        public override TagRead[] GetFile(ReaderFile file)
        {
           return get_file(file, true);
        }
    }
}
