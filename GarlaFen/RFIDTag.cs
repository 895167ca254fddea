using InTheHand.Net.Bluetooth;
using InTheHand.Net.Sockets;
using System;
using System.Globalization;
using System.Linq;
using System.Management;
using System.Windows.Forms;
using HIDBootLoader.USB;
using USB;

namespace GarlaFen
{
    #region RFID Tag Class
    /// <summary>
    /// RFID tag Data Object
    /// </summary>
    public struct RFIDTag
    {
        private ulong rfid;
        private eTagType type;
        private DateTime? timestamp;

        /// <summary>
        /// Creates RFID tag object from an Byte Array
        /// </summary>
        /// <param name="tagBytes">Array of 8 bytes</param>
        /// <param name="tagType">Type of RFID tag (if known)</param>
        /// <param name="ts">Reader's timestamp from the RFID tag data</param>
        public RFIDTag(byte[] tagBytes, eTagType tagType = eTagType.Unknown, DateTime? ts = null) // array ordered low-to_high bytes
        {
            rfid = 0;
            // Reads exactly tagBytes[0..7], with index 0 least significant. A shorter array throws
            // IndexOutOfRangeException and extra bytes are ignored. Example: {0x01, 0x02, 0, 0, 0,
            // 0, 0, 0} gives 0x0201 = 513.
            for (int i=0; i<8; i++)
            {
                rfid += ((ulong)tagBytes[i] << (8 * i));
            }

            // This is the same 40-bit mask the ulong constructor applies, so both paths give equal
            // values for FDXA and TRV. The cleared bits include the animal bit.
            if (tagType == eTagType.FDXA || tagType == eTagType.TRV)
            {
                rfid = rfid & 1099511627775; // turn off the code country blanked bits (upper 24 bits)
            }
            type = tagType;
            timestamp = ts;
        }

        /// <summary>
        /// Creates RFID tag object from actual Tag RFID number and type
        /// </summary>
        /// <param name="tagValue">ISO 11784/5 64-bit tag number (only lower 40 bits used)</param>
        /// <param name="tagType">Filter tag type flag</param>
        /// <param name="ts">Reader's timestamp from the RFID tag data</param>
        public RFIDTag(ulong tagValue, eTagType tagType = eTagType.Unknown, DateTime? ts = null)
        {
            rfid = tagValue;
            if (tagType == eTagType.FDXA || tagType == eTagType.TRV)
            {
                rfid = rfid & 1099511627775; // turn off the code country blanked bits
            }
            type = tagType;
            timestamp = ts;
        }

        /// <summary>
        /// Creates RFID tag object from Country code and Tag number
        /// </summary>
        /// <param name="CCode">3 Decimal digits country code</param>
        /// <param name="ID">12 decimal digis tag number</param>
        /// <param name="tagType">Filter tag type flag</param>
        /// <param name="ts">Reader's timestamp from the RFID tag data</param>
        public RFIDTag(UInt16 CCode, ulong ID, eTagType tagType = eTagType.Unknown, DateTime? ts = null)
        {
            // Layout: bit 63 is the animal flag, bits 38–47 the country code and bits 0–37 the tag
            // number. Inputs are not masked, so CCode must be at most 1023 and ID at most
            // 274877906943, or they spill into other fields. Example: 276 and 123000456789 read
            // back unchanged through CCode and ID.
            rfid = 0x8000000000000000 | ((ulong)CCode << 38) | ID;
            type = tagType;
            timestamp = ts;
        }

        public UInt16 CCode
        {
            get
            {
                return (ushort)((rfid >> 38) & 0x3FF); // Country Code 10 Bits
            }
        }

        public ulong ID
        {
            get
            {
                // 0x3FFFFFFFFF is 2^38 − 1 = 274877906943, so not every 12-digit number fits.
                return rfid & 0x3FFFFFFFFF; // Tag number 38 Bits
            }
        }

        public bool AnimalBit // (this is also truly the last HDX bit), FDXA does not have an animal bit
        {
            get { return (rfid & 0x8000000000000000) != 0; }
        }

        public eTagType Type
        {
            get { return type; }
        }

        public DateTime? Timestamp
        {
            get { return timestamp; }
        }

        public bool HasTimestamp
        {
            get { return timestamp != null; }
        }

        /// <summary>
        /// Implicit Convert to Long
        /// </summary>
        /// <param name="tag">RFIDTag</param>
        public static implicit operator long(RFIDTag tag) { return (long)tag.rfid; }

        /// <summary>
        /// Implicit Convert from Long
        /// </summary>
        /// <param name="tag">RFIDTag</param>
        public static implicit operator RFIDTag(long tag) { return new RFIDTag { rfid = (ulong)tag }; }

        /// <summary>
        ///  Equlity operator for two RFID tags
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns>True if the two tag numbers are equal</returns>
        public static bool operator == (RFIDTag a, RFIDTag b)
        {
            // Type, Timestamp and bits 48–62 are ignored, so tags that differ only there are
            // equal. Empty matches any value with the animal bit set, country code 1023 and all 38
            // ID bits set.
            return (a.AnimalBit == b.AnimalBit) && (a.ID == b.ID) && (a.CCode == b.CCode); // just compare the HDX FDXB portions
        }

        /// <summary>
        /// Inequality operator for two RFID tags
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns>True if the tags are not equal</returns>
        public static bool operator != (RFIDTag a, RFIDTag b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return ((obj is RFIDTag) && (RFIDTag)obj == this);
        }

        public override int GetHashCode()
        {
            // Uses only fields that == compares, so equal tags hash alike. The int cast keeps the
            // low 32 ID bits, which overlap CCode from bit 22 and only add collisions.
            return (CCode << 22) | ((int)this.ID);
        }

        /// <summary>
        /// String representation of RFID tag ex "276 123000456789" or "A 32768 1 000123456789"
        /// </summary>
        /// <returns>15-16 digit display of RFID tag</returns>
        public override string ToString()
        {
            return ToString(RfidDisplayFormat._16Digit);
        }

        public string ToString(RfidDisplayFormat format)
        {
            // This uses == above, so any tag equal to Empty prints as an empty string whatever its
            // type.
            if (this == Empty) return string.Empty;
            switch (type)
            {
                case eTagType.FDXA:
                    return string.Format("{0:X10}", rfid).ToUpper();
                case eTagType.Unknown:
                case eTagType.HDX:
                case eTagType.FDXB:
                case eTagType.HDXIND:
                case eTagType.FDXBIND:
                    switch (format)
                    {
                        case RfidDisplayFormat._15Digit:
                            return string.Format("{0:d3}{1:d12}", CCode, ID);
                        case RfidDisplayFormat._27Digit:
                            // With the animal bit set the output is bits 49–62, bit 48, CCode and
                            // ID. Example: CCode 276, ID 123000456789 gives "A 00000 0 276
                            // 123000456789". Otherwise it is the top 12 bits and the low 52 bits.
                            if ((rfid & 0x8000000000000000) != 0)
                                return string.Format("A {0:d5} {1:d1} {2:d3} {3:d12}", (rfid >> 49) & 0x3fff, (rfid >> 48) & 0x01, CCode, ID);
                            else
                                return string.Format("R {0:d4} {1:d16}", rfid >> 52, rfid & 0xfffffffffffff);
                        case RfidDisplayFormat.Hex:
                            return string.Format("{0:X16}", rfid).ToUpper();
                        default: // 16 digit
                            return string.Format("{0:d3} {1:d12}", CCode, ID);
                    }
                case eTagType.AVID:
                    byte[] AVIDbyte;
                    // Nine decimal digits are split into groups of three, e.g. 123456789 gives
                    // "AVID*123*456*789". Larger values print byte pairs 1–2, 3–4 and 6–7 of the
                    // little-endian bytes, leaving bytes 0 and 5 out.
                    if (this.rfid > 999999999) // then 10 digit + AVID
                    {
                        AVIDbyte = BitConverter.GetBytes(this.rfid);
                        return (string.Format("AVID*{0:D3}*{1:D3}*{2:D3}", (AVIDbyte[1] << 8) + AVIDbyte[2], (AVIDbyte[3] << 8) + AVIDbyte[4], (AVIDbyte[6] << 8) + AVIDbyte[7]));
                    }
                    else
                    {
                        string AVID = String.Format("{0:D9}", this.rfid);
                        return (string.Format("AVID*{0:D3}*{1:D3}*{2:D3}", AVID.Substring(0, 3), AVID.Substring(3, 3), AVID.Substring(6, 3)));
                    }
                case eTagType.TRV:
                    return string.Format("TR {0:X2}-{1:X4}-{2:X4}", (byte)(rfid >> 32), (ushort)((rfid >> 16) & 0xFFFF), (ushort)(rfid & 0xFFFF)).ToUpper();
            }
            return string.Empty;
        }

        /// <summary>
        /// Get Binary Representation of RFID tag
        /// </summary>
        /// <returns>Array of 8 Bytes, Low to High Order</returns>
        public byte[] ToArray()
        {
            // Same low-to-high order the byte-array constructor reads on little-endian hosts, as
            // with .NET Framework on Windows.
            return BitConverter.GetBytes(rfid);
        }

        /// <summary>
        /// Create RFIDTag from a string
        /// </summary>
        /// <param name="txt">The input string (see remarks for format)</param>
        /// <returns>RFIDTag</returns>
        /// <remarks>
        /// Format details and samples:
        ///     10 Digit FDXA with prefix "F6085AD514" or "#H085AD514" or "ILAX#H085AD514"
        ///     12 Digit TRV type prefix "TR28DF5400765F" or "TR 28-DF54-00765F" or "TR 28 DF54 00765F" or "TR-28-DF54-00765F" or "#H28DF5400765F"
        ///     9 Digit AVID with prefix "AVID000123456" (note 000 is fixed in AVID and always followed by 3-digit Manuf Code and 
        ///         a 3-digit serial number
        ///     15 Digit HDX or legacy prefix followed by msb first 3 digit country code and 12 digit tag "273001234567890" or "#H273001234567890"
        ///     27 Digit unambiguous format "R 4065 1 000 0000123456789" or "R 4065   000  0000123456789"
        ///         "A 32768 1 136 000123456789" or "A32768 1 000123456789"
        ///     16 Digit "276 123000456789" or "276123000456789" or "276-123000456789"
        ///     15 Digit "276123000456789" prefixed with "#H"
        ///     A reader timestamp can be included at the end with 12 more digits in the form yyMMddHHmmss
        /// </remarks>

        public static RFIDTag FromString(string txt, bool strict_length = true)
        {
            DateTime? timestamp = null;
            bool has_timestamp = false;

            // Resolve Reader Timestamps
            txt = txt.TrimStart(new char[] { (char)2, 'I' });
            // Spaces and dashes are removed before any length check, so "276 123000456789" and
            // "276-123000456789" are seen as 15 characters.
            txt = txt.Replace(" ", "").Replace("-", "");
            // Lengths 21 and 22 leave a 9- or 10-character tag in front of a 12-digit yyMMddHHmmss
            // suffix. Longer strings are also tried.
            if (txt.Length == 21 || txt.Length == 22 || txt.Length >= 26)
            {
                string sts = txt.Substring(txt.Length - 12);
                string fmt = "yyMMddHHmmss";

                try
                {
                    // A suffix that does not parse leaves has_timestamp false and the string
                    // unchanged, except in the 34-character case below.
                    timestamp = DateTime.ParseExact(sts, fmt , CultureInfo.InvariantCulture);
                    has_timestamp = true;
                }
                catch
                {

                }

                if (has_timestamp)
                {
                    txt = txt.Substring(0, txt.Length - 12);
                }
                else if (txt.Length == 34)
                {
                    // A string of exactly 34 characters always loses its last 12, even when they
                    // are not a valid time. Timestamp then stays null.
                    txt = txt.Substring(0, txt.Length - 12);
                }
                else
                {
                    timestamp = null;
                }
            }

            if (txt.StartsWith("TR")) // Legacy 12 Digit TRV
            {
                txt = txt.Replace("TR", "").Replace("-", "");
                // Any remainder other than 10 characters gives Empty. Non-hex characters throw
                // from Convert.ToUInt64 instead.
                return (txt.Length == 10) ? new RFIDTag(Convert.ToUInt64(txt, 16), eTagType.TRV, timestamp) : Empty;
            }

            // This must come before the prefix trim below, which would strip the leading A and
            // leave "VID…".
            if (txt.StartsWith("AVID")) // Legacy 9 Digit AVID
            {
                txt = txt.Replace("AVID", "").Replace("*", "");
                return (txt.Length == 9) ? new RFIDTag(UInt64.Parse(txt), eTagType.AVID, timestamp) : Empty;
            }

            // FDXA and HDX formats used to have a potential 3-8 char prefix
            string fdxa = (txt.Length >= 10) ? txt.Substring(txt.Length - 10) : "";
            txt = txt.TrimStart(new char[] { (char)2, 'I', 'L', 'A', 'X', '#', 'H', 'F' });
            // The trim also takes an FDXA's leading hex digits A and F, so its last ten
            // characters are kept when they are all hex.
            if (txt.Length < 10 && fdxa.Length == 10 && fdxa.All(Uri.IsHexDigit)) txt = fdxa;

            // Nine digits always fit a uint; any parse failure yields Empty.
            if (txt.Length == 9) // AVID
            {
                uint value;
                try
                {
                    value = uint.Parse(txt);
                }
                catch
                {
                    return Empty;
                }
                return new RFIDTag(value, eTagType.AVID, timestamp);
            }

            // Ten hex digits are exactly the 40 bits kept for FDXA.
            if (txt.Length == 10) // FDXA
            {
                ulong value;
                try
                {
                    value = Convert.ToUInt64(txt, 16);
                }
                catch
                {
                    return Empty;
                }
                return new RFIDTag(value, eTagType.FDXA, timestamp);
            }

            // Lengths 11 to 14, and anything shorter than 9, match no format.
            if (txt.Length < 15) return Empty;

            // HDX formats - use only 15 digit in case there was a reader timestamp on the string
            txt = txt.Substring(txt.Length - 15);
            try
            {
                // The result is always typed Unknown, with the animal bit set by the country-code
                // constructor. Example: "276123000456789" gives CCode 276, ID 123000456789.
                return new RFIDTag(UInt16.Parse(txt.Substring(0, 3)), UInt64.Parse(txt.Substring(3, 12)), eTagType.Unknown, timestamp);
            }
            catch (FormatException) { }
            return Empty;
        }

        /// <summary>
        /// All 64 bits are set, so it converts to the long −1. Type is Unknown and Timestamp is
        /// null.
        /// </summary>
        public static readonly RFIDTag Empty = new RFIDTag { rfid = 0xffff_ffff_ffff_ffff, type = eTagType.Unknown };
    }
    #endregion
}
