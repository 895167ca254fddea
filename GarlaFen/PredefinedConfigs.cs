/*
 * Static factory methods each build a new ConfigIdCodeFormat that pairs one
 * PredefinedConfigOptions value with a localized display name, a description, a sample of the
 * reader's output and a group number. Groups used here: 0 for factory defaults, 1 for ID code
 * formats, 2 for connection targets and 3 for country settings. Each call returns a fresh
 * instance, but because ConfigIdCodeFormat equality looks only at id, two calls to the same method
 * compare equal with ==. VersionStringCompare is an IComparer that orders dotted numeric version
 * strings.
 */
using GarlaFen.Localization;
using System;

namespace GarlaFen
{
	/// <summary>
	/// Predefined configuration options shown to the user
	/// </summary>
	public static class PredefinedConfigs
	{
		/// <summary>
		/// Factory default entries sit in group 0 and have an empty example, since resetting the
		/// reader has no sample ID output to show.
		/// </summary>
		public static ConfigIdCodeFormat FactoryDefaults()
		{
			return new ConfigIdCodeFormat(PredefinedConfigOptions.FactoryDefaults, Translations.Factory_Defaults, Translations.Set_reader_to_Factory_defaults, "", 0);
		}

		public static ConfigIdCodeFormat FactoryDefaults_6000()
		{
			// The model variants differ from the plain entry only in their option value and the
			// model suffix appended to the translated name; all of them share one description.
			return new ConfigIdCodeFormat(PredefinedConfigOptions.FactoryDefaults_6000, Translations.Factory_Defaults + "(6000)", Translations.Set_reader_to_Factory_defaults, "", 0);
		}

		public static ConfigIdCodeFormat FactoryDefaults_8030()
		{
			return new ConfigIdCodeFormat(PredefinedConfigOptions.FactoryDefaults_8030, Translations.Factory_Defaults + "(8030/50)", Translations.Set_reader_to_Factory_defaults, "", 0);
		}

		public static ConfigIdCodeFormat FactoryDefaults_9030()
		{
			return new ConfigIdCodeFormat(PredefinedConfigOptions.FactoryDefaults_9030, Translations.Factory_Defaults + "(9030/50)", Translations.Set_reader_to_Factory_defaults, "", 0);
		}

		public static ConfigIdCodeFormat FactoryDefaults_9060()
		{
			return new ConfigIdCodeFormat(PredefinedConfigOptions.FactoryDefaults_9060, Translations.Factory_Defaults + "(9060)", Translations.Set_reader_to_Factory_defaults, "", 0);
		}

		/// <summary>
		/// Group 1 entries carry a literal sample of the ID code as the reader would send it in
		/// that format.
		/// </summary>
		public static ConfigIdCodeFormat _15digit()
		{
			return new ConfigIdCodeFormat(PredefinedConfigOptions.Digit_15, "15 "+Translations.digits, Translations.Set_ID_code_format_to+" 15 "+Translations.digits, "999000012345678", 1);
		}

		public static ConfigIdCodeFormat _16digit()
		{
			return new ConfigIdCodeFormat(PredefinedConfigOptions.Digit_16, "16 "+Translations.digits, Translations.Set_ID_code_format_to+" 16 "+Translations.digits, "999 000012345678", 1);
		}

		public static ConfigIdCodeFormat _27digit()
		{
			return new ConfigIdCodeFormat(PredefinedConfigOptions.Digit_27, "27 "+ Translations.digits, Translations.Set_ID_code_format_to+" 27 "+Translations.digits, "A 00000 0 0982 000079862582", 1);
		}

		public static ConfigIdCodeFormat _hex()
		{
			// Unlike most names here, this display name is a fixed English literal rather than a
			// translation.
			return new ConfigIdCodeFormat(PredefinedConfigOptions.Hex, "hex format", Translations.Set_ID_code_format_to+" hex", "8000F9C0075BCD15", 1);
		}

		public static ConfigIdCodeFormat _iso_time()
		{
			return new ConfigIdCodeFormat(PredefinedConfigOptions.Iso_time, "ISO 24631-6 "+Translations.with_timestamp, Translations.format_to_ISO_246316+" ("+Translations.with_timestamp+")", "(STX)11040009990000123456781208311840", 1);
		}

		public static ConfigIdCodeFormat _iso_notime()
		{
			return new ConfigIdCodeFormat(PredefinedConfigOptions.Iso_notime, "ISO 24631-6", Translations.format_to_ISO_246316, "(STX)1104000999000012345678", 1);
		}

		public static ConfigIdCodeFormat _rs3x0_default()
		{
			return new ConfigIdCodeFormat(PredefinedConfigOptions.Rs3x0_default, Translations.RS3x0_default_ID_code_format, Translations.Set_to_default_format_RS320_RS340, "LA FRA 000012345678", 1);
		}

		public static ConfigIdCodeFormat _computer()
		{
			// Connection entries in group 2 have an empty example where no ID sample applies.
			return new ConfigIdCodeFormat(PredefinedConfigOptions.Computer, Translations.Computer, Translations.Configure_the_reader_to_connect_to_a_computer_in_Slave_mode, "", 2);
		}

		public static ConfigIdCodeFormat _tru_test15()
		{
			return new ConfigIdCodeFormat(PredefinedConfigOptions.Tru_test15, "Tru-Test XR3000BT - 15 "+Translations.digits, Translations.Adjust_Bluetooth_settings_to_connect_to_XR3000BT_msg, "999000012345678", 2);
		}

		public static ConfigIdCodeFormat _tru_test16()
		{
			return new ConfigIdCodeFormat(PredefinedConfigOptions.Tru_test16, "Tru-Test XR3000BT - 16 "+Translations.digits, Translations.Adjust_Bluetooth_settings_to_connect_to_XR3000BT_msg, "999 000012345678", 2);
		}

		public static ConfigIdCodeFormat _zebra_printer()
		{
			return new ConfigIdCodeFormat(PredefinedConfigOptions.Zebra_printer, Translations.Zebra_Printer, Translations.This_configuration_prepare_the_reader_to_Zebra_printer_msg, "", 2);
		}

		public static ConfigIdCodeFormat _country_uruguay()
		{
			// Country presets form group 3.
			return new ConfigIdCodeFormat(PredefinedConfigOptions.Country_uruguay, "Uruguay", Translations.Set_ID_code_format_used_in_Uruguay, "#858000012345678", 3);
		}

		public static ConfigIdCodeFormat _country_us()
		{
			return new ConfigIdCodeFormat(PredefinedConfigOptions.Country_us, "US Standard Configuration", Translations.Set_equivalent_settings_used_with_RS320_RS340HD_readers, "999000012345678", 3);
		}
	}

	public class VersionStringCompare : System.Collections.Generic.IComparer<string>
	{
		/// <summary>
		/// Index of the first dotted part to compare; parts before it never affect the result.
		/// </summary>
		private int skip = 0; // number of leading version parts to skip
		public VersionStringCompare(int skip_parts = 0) { skip = skip_parts; }

		public int Compare(string x, string y)
		{
			// The text is cut at the first comma only when that comma is past position 0, so
			// "1.2.3,45" becomes "1.2.3", while a string that starts with a comma is kept whole.
			if (x.IndexOf(',') > 0) { x = x.Substring(0, x.IndexOf(',')); }
			if (y.IndexOf(',') > 0) { y = y.Substring(0, y.IndexOf(',')); }

			string[] a = x.Split('.');
			string[] b = y.Split('.');
			// Parts are compared as far as both strings have them; when those are equal, the
			// string with more parts is the greater, so "1.2" sorts before "1.2.1".
			// Starts at skip, so the first skip parts are ignored; with skip 1, "5.2.0" and
			// "7.2.0" compare equal.
			for (int i = skip; i < Math.Min(a.Length, b.Length); i++)
			{
				// int.Parse throws FormatException on any compared part that is not a plain
				// integer, including the empty part produced by "1..2".
				int part_x = int.Parse(a[i]);
				int part_y = int.Parse(b[i]);
				// The sign of the difference gives the order: comparing "1.3" with "1.10" returns
				// 3 - 10 = -7.
				if (part_x != part_y) return part_x - part_y;
			}
			// If skip is at least the shorter part count, the loop never runs and only the part
			// counts decide; with skip 3, "1.2" and "1.3" return 0.
			return a.Length - b.Length;
		}
	}
}
