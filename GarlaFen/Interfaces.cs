using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.IO;
using System.Collections;
using System.Windows.Forms;
using GarlaFen.Localization;

using Microsoft.Win32;



namespace GarlaFen
{
	/// <summary>
	/// NOTE: This must match InitialCharacterValues in SpecialReaders directory
	/// </summary>
	public enum InitialCharacterValues : int
	{
		init_Sharp = 0,
		/// <summary>
		/// Values count up from init_Sharp at 0, so the order of members is the stored number;
		/// inserting a member shifts every later value.
		/// </summary>
		init_L,
		init_X,
		init_G,
		init_None,
	}

	/// <summary>
	/// NOTE: This must match RecordDelimiterCharacterValues in SpecialReaders directory
	/// </summary>
	public enum RecordDelimiterCharacterValues : int
	{
		Tabulator = 0,
		/// <summary>
		/// Record delimiters step by 8 (0, 8, 16, 24) and none is 128, so each value reads as a bit
		/// field rather than a plain index; renumbering breaks the match with SpecialReaders.
		/// </summary>
		Semicolon = 8,
		Comma = 16,
		Space = 24,
		none = 128,

	}

	/// <summary>
	/// NOTE: This must match SendDuplicatesLevelValues in SpecialReaders directory
	/// </summary>
	public enum SendDuplicatesNew : int
	{

		Do_Not_Send_Repeats,
		/// <summary>
		/// Do_Not_Send_Repeats is zero and the others are 0x1000 and 0x2000, so the choice sits in
		/// its own bits and zero means no repeat flag is set.
		/// </summary>
		Send_Repeats = 0x1000,
		Send_Upond_ReRead = 0x2000,

	}

	/// <summary>
    /// NOTE: This must match SearchDuplicatesLevelValues in SpecialReaders directory
	/// </summary>
	public enum SearchDuplicatesLevel : int
	{
        Last_Tag=0,
		/// <summary>
		/// After Last_Tag, each level is 32 above the one before (16, 48, 80 ... 240), so the
		/// values must be kept exactly as listed and not renumbered as a sequence.
		/// </summary>
		Last_25 = 16,
		Last_50 = 48,
		Last_75 = 80,
		Last_100 = 112,
		Last_200 = 144,
		Last_500 = 176,
		Last_1000 = 208,
        All_Tags = 240,

	}

	/// <summary>
	/// NOTE: This must match TagTypeIdentifierValues in SpecialReaders directory
	/// </summary>
	public enum TagTypeIdentifierValues : int
	{
		Valbelio = 0,
		/// <summary>
		/// Steps of 32 (0, 32, 64) place this choice in bits of its own, apart from the delimiter
		/// and duplicate fields.
		/// </summary>
		TIRIS = 32,
		none = 64,
	}



	/// <summary>
	/// NOTE: This must match RfidDisplayFormatValue in SpecialReaders directory
	/// </summary>
	public enum RfidDisplayFormat : int
	{
		_15Digit = 0,
		/// <summary>
		/// Implicit numbering from 0 makes member order the value, so new formats belong at the
		/// end.
		/// </summary>
		_16Digit,
		_27Digit,
		Hex,
	}


	/// <summary>
	/// The kinds of value a configuration variable may hold.
	/// </summary>
	public enum ConfigVariableType : int
	{
		Boolean = 1,
		/// <summary>
		/// Numbering starts at 1, not 0, so a zero value matches no member of this type.
		/// </summary>
		Byte,
		Short,
		Long,
		Header,
		ByteArray,
		Enumerate,
		EnumData,
		Time,
		String,
		MACAddress,
	}


	/// <summary>
	/// The predefined configurations that may be applied to a reader.
	/// </summary>
	public enum PredefinedConfigOptions : int
	{
		FactoryDefaults = 0,
		/// <summary>
		/// Each member after FactoryDefaults takes the next number, so reordering or inserting
		/// changes the value of every later option.
		/// </summary>
		FactoryDefaults_6000,
		FactoryDefaults_8030,
		FactoryDefaults_9030,
		FactoryDefaults_9060,
		Digit_15,
		Digit_16,
		Digit_27,
		Hex,
		Iso_time,
		Iso_notime,
		Rs3x0_default,
		Computer,
		Tru_test15,
		Tru_test16,
		Zebra_printer,
		Country_uruguay,
		Country_us,
	}


	/// <summary>
	/// Deletes one file from a reader, given the ReaderFile that names it.
	/// </summary>
	public interface IReaderDeleteFile
	{
		/// <summary>
		/// Delete a file from a reader, given a ReaderFile.
		/// </summary>
		/// <returns>
		/// TRUE if successful, FALSE otherwise.
		/// </returns>
		bool DeleteFile(ReaderFile file);
	}


	/// <summary>
	/// The kind of tag a read came from, numbered to match the firmware.
	/// </summary>
	public enum eTagType : int
	{
		//TagType values must match the Firmware MemoryController definitions
		Unknown=0,

		//ISO
		HDX,
		/// <summary>
		/// These values must match the firmware MemoryController numbering, so members are only
		/// ever added at the end and never reordered.
		/// </summary>
		FDXB,
		HDXIND,
		FDXBIND,

		//HID
		FDXA,

		//other
		AVID,
		/// <summary>
		/// TRV takes the last implicit value; new tag types go after it so existing numbers stay
		/// put.
		/// </summary>
		TRV
	}


	/// <summary>
	/// Reads the reader's firmware and Bluetooth versions and reprograms the reader from a firmware
	/// file.
	/// </summary>
	public interface IReaderReprogram
	{
		/// <summary>
		/// Display name of the reader being reprogrammed.
		/// </summary>
		string Name { get; }

        /// <summary>
		/// Gets a name of folder inside the currently installed firmware
		/// folder that provides firmware for the reader.  (e.g. Afx110)
		/// </summary>
		string FolderName { get; }


		/// <summary>
		/// Gets the current firmware version running on the attached reader.
		/// </summary>
		string GetCurrentVersion();


		/// <summary>
		/// Gets the current version of the firmware running in the reader's
		/// Bluetooth module if available.
		/// </summary>
		string GetCurrentBtVersion();

		/// <summary>
		/// Gets the current hardware version running in the reader's
		/// Bluetooth module if available.
		/// </summary>
		string GetCurrentBtHw();


		/// <summary>
		/// Get an IComparer 
		/// </summary>
		IComparer<string> VersionComparer();


		/// <summary>
		/// Performs an in-place upgrade.
		/// </summary>
		bool StartReprogram(string filename);
	}


	/// <summary>
	/// Interface for the management software Profile interface.
	/// </summary>
	public interface IReaderProfiles
	{
		/// <summary>
		/// Retrieves the list of available names.
		/// </summary>
		string[] GetProfileList();

		/// <summary>
		/// Saves a new profile name.
		/// </summary>
		/// <param name="name">
		/// The name of the profile to use.
		/// </param>
		/// <returns>
		/// <c>true</c> on success, <c>false</c> otherwise.
		/// </returns>
		bool SaveProfile(string name);

		/// <summary>
		/// Loads an existig profile.
		/// </summary>
		/// <param name="name">
		/// The exact name of the profile as given by GetProfileList.
		/// </param>
		/// <returns>
		/// <c>true</c> on success, <c>false</c> otherwise.
		/// </returns>
		bool LoadProfile(string name);

		/// <summary>
		/// Deletes an existing profile.
		/// </summary>
		/// <param name="name">
		/// The name to delete.
		/// </param>
		/// <returns>
		/// <c>true</c> on success, <c>false</c> otherwise.
		/// </returns>
		bool DeleteProfile(string name);
	}


	/// <summary>
	/// The Wireless Bluetooth interface.
	/// </summary>
	public interface IReaderBluetooth
	{
		/// <summary>
		/// The Device Bluetooth address in FW standard form (no colons)
		/// </summary>
		string BluetoothAddress
		{
			// No colons are included, so code that expects a colon-separated address has to format
			// this value first.
			get;
		}

		/// <summary>
		/// Read or write the power state of the reader's radio.  When the reader is in POWERDOWN state the 
        /// Bluetooth radio is off; in MAXIMUM POWER state the Bluetooth radio is on.
		/// </summary>
        bool BluetoothPower
		{
			get;
			// Setting this switches the radio between the power-down and maximum-power states.
			set;
		}

		/// <summary>
        /// When true the communications medium (i.e. wireless or tethered) has been activated and so is able to communicate.
        /// </summary>
		bool BluetoothActive
		{
			// Read-only, so callers can check whether the link is up but cannot bring it up here.
			get;
		}

		/// <summary>
		/// Gets the Bluetooth delegate version.
		/// </summary>
		string BluetoothVersion
		{
			get;
		}

		/// <summary>
		/// Gets the Bluetooth delegate hardware type/version.
		/// </summary>
		string BluetoothHardware
		{
			get;
		}

		/// <summary>
		/// Resets the Bluetooth subsystem (and disconnects any
		/// exisitng connection).
		/// </summary>
		void BluetoothReset();

		/// <summary>
		/// Performs a Bluetooth inquiry.
		/// </summary>
		/// <returns>
		/// A new dictionary containing name-&gt;address keypairs or
		/// <c>null</c> on failure.
		/// </returns>
		Dictionary<string, string> BluetoothDiscover();
	}


	/// <summary>
    /// External Communications Subsystem.
	/// </summary>
	public interface ISessionNames
	{
		/// <summary>
        /// Gets the List of Library Names to assist with File Upload.
		/// </summary>
		/// <returns>
		/// The list of library names.
		/// </returns>
		List<string> GetSessionNames();

        /// <summary>
        /// Adds a Library Name.
        /// </summary>
        /// <param name="item">
        /// The string to be added.
        /// </param>
        /// <returns>
        /// <c>true</c> if the library may be addeed <c>false</c> otherwise.
        /// </returns>
        bool AddSessionName(string item);


        /// <summary>
        /// Clears all factory-supplied session names.
        /// </summary>
        /// <returns>
        /// Returns <c>false</c> to forbid and <c>true</c> to allow.
        /// </returns>
		bool ClearSessionNames();

	}


	/// <summary>
	/// The Data Entry Language List services.
	/// </summary>
	public interface IDataEntryList
	{
		/// <summary>
		/// Retrieves the list of all DataEntryList structures.
		/// </summary>
		/// <returns>
		/// A list of headers.  If there are no available Data-Entry Lists, this returns an empty list.
		/// </returns>
		List<DataEntryList> GetDataEntryListHeaders();

		/// <summary>
		/// Creates a Data-Entry List for language items.
		/// </summary>
		/// <param name="list">
		/// The DataEntryList to create.  The <see cref="DataEntryList.Index" /> is
        /// ignored.
		/// </param>
		/// <returns>
		/// <c>true</c> on success, <c>false</c> otherwise.
		/// </returns>
		bool CreateDataEntryList(DataEntryList list);


		/// <summary>
		/// Reads a Data-Entry List's items.
		/// </summary>
		/// <param name="liste_index">
		/// The index of the list.
		/// </param>
		/// <returns>
		/// The list of items. If there are no available Data-Entry Lists, this returns an empty list.
		/// </returns>
		List<string> ReadDataEntryList(int liste_index);

		/// <summary>
		/// Adds a string item to a Date-Entry List (by index).
		/// </summary>
		/// <param name="liste_index">
		/// The index of the target list.
		/// </param>
		/// <param name="item">
		/// The item to add.
		/// </param>
		/// <returns>
		/// <c>true</c> on success, <c>false</c> otherwise.
		/// </returns>
		bool AddDataEntryItem(int liste_index, string item);

		/// <summary>
		/// Clears all data-entry lists in the reader.
		/// </summary>
		/// <returns>
		/// <c>true</c> on success, <c>false</c> otherwise.
		/// </returns>
		bool ClearDataEntryLists();

		/// <summary>
		/// Switches the reader to use a selected array of active
		/// data-entry lists.
		/// </summary>
		/// <param name="active_list">
		/// The array of data-entry list index values representing
		/// the active lists to select.  At most, zero to five (inclusive)
		/// of these lists may be supplied and specify data list index
		/// numbers in the range eihter 1-10 (inclusive).  List index values
		/// may be repeated in the same array, and the active_list may be
		/// zero-length to clear the list.
		/// </param>
		bool SetActiveDataEntryLists(int[] active_list);


		/// <summary>
		/// Enables Data Entry Processing
		/// </summary>
		bool DataEntryEnabled
		{
			// Turns data-entry processing on the reader on or off.
			get;
			set;
		}
	}


	/// <summary>
	/// The clock subsystem.
	/// </summary>
	public interface IReaderClock
	{
		/// <summary>
		/// Gets reader date and time
		/// </summary>
		/// <param name="dt">
		/// Destination for the date.
		/// </param>
		/// <returns>
		/// Returns TRUE on success, FALSE otherwise.
		/// </returns>
		bool GetClock(ref DateTime dt);


		/// <summary>
		/// Sets reader date and time
		/// </summary>
		/// <param name="dt">
		/// The date to set.
		/// </param>
		/// <returns>
		/// Returns TRUE on success, FALSE otherwise.
		/// </returns>
		bool SetClock(DateTime dt);

	}


	/// <summary>
	/// Starts the configurator for a reader.
	/// </summary>
	public interface IConfigurator
	{
		void start_configurator();

	}


	/// <summary>
	/// Gets and sets the language a reader uses.
	/// </summary>
	public interface IReaderLocalizable
	{
		/// <summary>
		/// Returns the language currently set.
		/// </summary>
		string GetLanguage();
		/// <summary>
		/// Sets the language to use.
		/// </summary>
		void SetLanguage(string language);
	}
}
