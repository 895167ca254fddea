/*
 * Holds one reader's configuration in three packed integer registers (IdCodeFormat,
 * VariousSettings, IdCodeMemorySetings), plus an antenna TimeOn value, two Bluetooth strings and
 * two computed memory levels. Typed properties read and rewrite bitfields inside those registers,
 * and each bitfield setter takes the register's own lock. Whole-register setters and the Set_
 * methods load a value into both the working copy and a baseline copy. Bitfield and plain setters
 * change only the working copy, so each _HasChanged property reports whether edits now differ from
 * the last load. Every setter notifies through OnPropertyChanged, which stays silent while the
 * constructor runs and between BeginUpdate and EndUpdate.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Text.RegularExpressions;

namespace GarlaFen
{
    public class ReaderSettings : INotifyPropertyChanged
    {
        /// <summary>
        /// Used only by the BluetoothPairingID setter. It accepts exactly 12 characters, each a hex
        /// digit or '?', in either case; an empty or null value never reaches it.
        /// </summary>
        private Regex m_oValidateBluetoothPairingID;
        /// <summary>
        /// Read by OnPropertyChanged on every notification. It is false while the constructor runs
        /// and between BeginUpdate and EndUpdate; otherwise it is true.
        /// </summary>
        private bool m_bCanRaiseEvent;


        /// <summary>
        /// Raised with the name of the derived property whose value may have changed. A
        /// whole-register setter raises it once per field in that register.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        //============================================================================================

        private object m_oLock_VariousSettings       = new object();
        /// <summary>
        /// Each packed register has its own lock object, taken by bitfield setters around their
        /// read-modify-write. Getters, whole-register setters and the _HasChanged checks read or
        /// write the fields without locking.
        /// </summary>
        private object m_oLockIdCodeMemorySetings    = new object();
        private object m_oLockIdCodeFormat           = new object();

        /// <summary>
        /// Working copy of the ID code format register, kept to its low 24 bits by the IdCodeFormat
        /// setter. Every IdCodeFormat bitfield property reads and edits this field.
        /// </summary>
        private int m_iIdCodeFormat                  = 0; // 0 Factory default value
        /// <summary>
        /// Baseline of the last whole-register load, compared by IdCodeFormat_HasChanged. Bitfield
        /// setters never update it.
        /// </summary>
        private int m_iIdCodeFormat_Orig             = 0;
        /// <summary>
        /// The constructor overwrites this with -1 through IdBufferFreeLevel. It has no baseline
        /// copy, so its _HasChanged property is fixed at false.
        /// </summary>
        private int m_iIdBufferFreeLevel             = 0; // 0 Not readable from reader, But automatically computed

        /// <summary>
        /// Working copy of the various-settings register, kept to its low 16 bits by the
        /// VariousSettings setter.
        /// </summary>
        private int m_iVariousSettings               = 0;  // 0 Factory default value
        private int m_iVariousSettings_Orig          = 0;
        /// <summary>
        /// The constructor overwrites this with -1 through IdMemoryFillLevel, and it has no
        /// baseline.
        /// </summary>
        private int m_iIdMemoryFillLevel             = 0;  // 0 Not readable from reader, But automatically computed

        /// <summary>
        /// Working copy of the 8-bit code memory register, whose upper nibble is the
        /// SearchDuplicates field.
        /// </summary>
        private int m_iIdCodeMemorySetings           = 0;
        private int m_iIdCodeMemorySetings_Orig      = 0;

        /// <summary>
        /// The constructor does not touch TimeOn, so both copies stay at 0 until Set_TimeOn or the
        /// TimeOn setter runs.
        /// </summary>
        private int m_iTimeOn                       = 0;
        private int m_iTimeOn_Orig                  = 0;

        /// <summary>
        /// Stored in upper case by both the property setter and Set_BluetoothPairingID. It becomes
        /// string.Empty in the constructor, so it is null only if a Set_ call passes null before
        /// that.
        /// </summary>
        private string m_sBluetoothPairingID        = null;
        private string m_sBluetoothPairingID_Orig   = null;

        /// <summary>
        /// Stored exactly as given, with no case change or validation.
        /// </summary>
        private string m_sBluetoothReaderName       = null;
        private string m_sBluetoothReaderName_Orig  = null;

        /// <summary>
        /// Loads factory defaults with notifications off, so no handler runs. Each register is
        /// loaded through its whole-register setter or Set_ method, which also fills the baseline,
        /// so every _HasChanged property starts false.
        /// </summary>
        public ReaderSettings() {

            // Notifications must be off before the loads below, because each load calls
            // OnPropertyChanged.
            m_bCanRaiseEvent = false;
            // => Bluetooth Address is empty or exactly 12 hexa characters
            m_oValidateBluetoothPairingID = new Regex(@"^[0-9A-F?]{12}$", RegexOptions.IgnoreCase);

            // Going through the property writes both m_iIdCodeFormat and m_iIdCodeFormat_Orig, so
            // IdCodeFormat_HasChanged starts false.
            IdCodeFormat              = 0;      // 0: Factory default value
            // Replaces the field's initializer of 0 with -1 until a computed level is stored
            // through IdBufferFreeLevel or Set_IdBufferFreeLevel.
            IdBufferFreeLevel         = -1;     // -1: Not readable from reader, But automatically computed

            VariousSettings           = 0;      // 0: Factory default value
            // Like IdBufferFreeLevel, -1 stays until Set_IdMemoryFillLevel or the
            // IdMemoryFillLevel setter stores a computed value.
            IdMemoryFillLevel         = -1;     // -1: Not readable from reader, But automatically computed

            IdCodeMemorySetings       = 0;

            // Set_ methods write both copies and skip the regex check, so the empty string is
            // stored and both Bluetooth _HasChanged properties start false.
            Set_BluetoothPairingID(string.Empty);
            Set_BluetoothReaderName(string.Empty);

            // From here on every setter that changes a value raises PropertyChanged.
            m_bCanRaiseEvent = true;
        } 

        /// <summary>
        /// Suppresses notifications until EndUpdate, for example while several registers are loaded
        /// in a row. There is no nesting counter, so the first EndUpdate re-enables events even if
        /// BeginUpdate was called more than once.
        /// </summary>
        public void BeginUpdate() {
            m_bCanRaiseEvent = false;
        }

        /// <summary>
        /// Only turns notifications back on. Changes made while they were off raise no catch-up
        /// events, so listeners must reread whatever they display.
        /// </summary>
        public void EndUpdate() {
            m_bCanRaiseEvent = true;
        }
        
        /// <summary>
        /// Lets callers see whether notifications are currently on.
        /// </summary>
        public bool CanRaiseEvents {
            get {
                return m_bCanRaiseEvent;
            }
        }

        //============================================================================================

        #region DATA IdCodeFormat  (6 Bytes)
        
        // =============================================================================
        //  Initial character.
        //  Default Value = Filled with '0':

        private const int MASK_InitialCharacter      = 7; // Mask to keep only initial char.

        /// <summary>
        /// Low three bits of IdCodeFormat, mask 7, giving values 0 to 7 cast to
        /// InitialCharacterValues. The setter ORs the enum value in without masking it, so the
        /// enum's values must lie within those three bits or they will also set bits of
        /// neighbouring fields.
        /// </summary>
        public InitialCharacterValues InitialCharacter
        {
            get
            {
                return (InitialCharacterValues)(m_iIdCodeFormat & MASK_InitialCharacter);
            }
            set
            {
                // The comparison runs before the lock is taken, and the event is raised after the
                // lock is released, so handlers never run while the lock is held.
                if (this.InitialCharacter != value)
                {
                    int iBitsToSet = (int)value;
                    // Example: with register 26 (binary 11010) and value 5, the step computes 26 &
                    // ~7 = 24, then 24 | 5 = 29. Bits 3 and 4 are kept and the low three bits
                    // become 101.
                    lock (m_oLockIdCodeFormat)
                    {
                        // (x & MASK_NOT_InitialCharacter): Clear bitfield
                        // replace it with iBitsToSet.
                        m_iIdCodeFormat = m_iIdCodeFormat & ~MASK_InitialCharacter | iBitsToSet; // Bits 24,22,21 are preserved
                    }
                    // Raised only when the field really changed. IdCodeFormat_HasChanged then
                    // turns true unless the register is back at its baseline.
                    OnPropertyChanged("InitialCharacter");
                }
            }
        }

        // =============================================================================
        //  RecordDelimiterCharacter.
        //  Default Value = Output a cr + lf (new line):
        private const int MASK_RecordDelimiter       = 24 + 128;

        /// <summary>
        /// The field covers bits 3, 4 and 7 (8 + 16 + 128 = 152), which are not contiguous: bits 5
        /// and 6 belong to TagTypeIdentifier in between. Enum values must be combinations of those
        /// three bits.
        /// </summary>
        public RecordDelimiterCharacterValues RecordDelimiterCharacter
        {
            get
            {
                return (RecordDelimiterCharacterValues)(m_iIdCodeFormat & MASK_RecordDelimiter);
            }
            set
            {
                if (this.RecordDelimiterCharacter != value)
                {
                    int iBitsToSet = (int)value;
                    // Example: register 153 (128+16+8+1) reads as 152. Setting value 8 gives 153 &
                    // ~152 = 1, then 1 | 8 = 9, so bit 0 of InitialCharacter survives.
                    lock (m_oLockIdCodeFormat)
                    {
                        // (x & MASK_NOT_InitialCharacter): Clear bitfield
                        // replace it with iBitsToSet.
                        m_iIdCodeFormat = m_iIdCodeFormat & ~MASK_RecordDelimiter | iBitsToSet; // Bits 24,22,21 are preserved
                    }
                    OnPropertyChanged("RecordDelimiterCharacter");
                }
            }
        }

        // =============================================================================
        // TagTypeIdentifierRecordDelimiterCharacter.
        private const int MASK_TagTypeIdentifierStyle = 64 + 32; // 

        /// <summary>
        /// Bits 5 and 6 of IdCodeFormat (32 + 64 = 96), cast to TagTypeIdentifierValues. The setter
        /// uses the same clear-and-OR step as the other multi-bit fields.
        /// </summary>
        public TagTypeIdentifierValues TagTypeIdentifier
        {
            get
            {
                return (TagTypeIdentifierValues)(m_iIdCodeFormat & MASK_TagTypeIdentifierStyle);
            }
            set
            {
                if (this.TagTypeIdentifier != value)
                {
                    int iBitsToSet = (int)value;
                    // Example: register 24 with value 64 becomes 24 & ~96 = 24, then 24 | 64 = 88.
                    lock (m_oLockIdCodeFormat)
                    {
                        // (x & MASK_NOT_InitialCharacter): Clear bitfield
                        // replace it with iBitsToSet.
                        m_iIdCodeFormat = m_iIdCodeFormat & ~MASK_TagTypeIdentifierStyle | iBitsToSet; // Bits 24,22,21 are preserved
                    }
                    OnPropertyChanged("TagTypeIdentifier");
                }
            }
        }

        // =============================================================================
        // IdCodeFormat: CountryCodeIsNumeric.
        private const int MASK_CountryCodeIsNumeric       = 256; // 

        /// <summary>
        /// Bit 8 of IdCodeFormat. Like the other boolean fields below, the getter tests the single
        /// mask bit, and the setter ORs it in for true or ANDs its complement for false, leaving
        /// every other bit alone.
        /// </summary>
        public bool CountryCodeIsNumeric
        {
            get
            {
                return ((m_iIdCodeFormat & MASK_CountryCodeIsNumeric) == MASK_CountryCodeIsNumeric);
            }
            set
            {
                if (this.CountryCodeIsNumeric != value)
                {
                    // Example: register 0 with value true becomes 256, and setting it back to
                    // false returns 0.
                    lock (m_oLockIdCodeFormat)
                    {
                        if (value)
                            m_iIdCodeFormat |= MASK_CountryCodeIsNumeric; // Bits 24,22,21 are preserved
                        else
                            m_iIdCodeFormat &= ~MASK_CountryCodeIsNumeric; // Bits 24,22,21 are preserved
                    }
                    OnPropertyChanged("CountryCodeIsNumeric");
                }
            }
        }

        // =============================================================================
        // IdCodeFormat: LeaddingZero.
        private const int MASK_LeadingZero       = 512; // 

        /// <summary>
        /// Bit 9 of IdCodeFormat (512).
        /// </summary>
        public bool LeadingZero
        {
            get
            {
                return ((m_iIdCodeFormat & MASK_LeadingZero) == MASK_LeadingZero);
            }
            set
            {
                if (this.LeadingZero != value)
                {
                    lock (m_oLockIdCodeFormat)
                    {
                        if (value)
                            m_iIdCodeFormat |= MASK_LeadingZero; // Bits 24,22,21 are preserved
                        else
                            m_iIdCodeFormat &= ~MASK_LeadingZero; // Bits 24,22,21 are preserved
                    }
                    OnPropertyChanged("LeadingZero");
                }
            }
        }

        // =============================================================================
        // IdCodeFormat: RawFormat.
        private const int MASK_RawFormat        = 1024; // 

        /// <summary>
        /// Bit 10 of IdCodeFormat (1024).
        /// </summary>
        public bool RawFormat
        {
            get
            {
                return ((m_iIdCodeFormat & MASK_RawFormat) == MASK_RawFormat);
            }
            set
            {
                if (this.RawFormat != value)
                {
                    lock (m_oLockIdCodeFormat)
                    {
                        if (value)
                            m_iIdCodeFormat |= MASK_RawFormat; // Bits 24,22,21 are preserved
                        else
                            m_iIdCodeFormat &= ~MASK_RawFormat; // Bits 24,22,21 are preserved
                    }
                    OnPropertyChanged("RawFormat");
                }
            }
        }

        // =============================================================================
        // IdCodeFormat: SendCommandPrompt.
        private const int MASK_SendCommandPrompt      = 2048; 

        /// <summary>
        /// Bit 11 of IdCodeFormat (2048).
        /// </summary>
        public bool SendCommandPrompt
        {
            get
            {
                return ((m_iIdCodeFormat & MASK_SendCommandPrompt) == MASK_SendCommandPrompt);
            }
            set
            {
                if (this.SendCommandPrompt != value)
                {
                    lock (m_oLockIdCodeFormat)
                    {
                        if (value)
                            m_iIdCodeFormat |= MASK_SendCommandPrompt;
                        else 
                            m_iIdCodeFormat &= ~MASK_SendCommandPrompt;
                    }
                    OnPropertyChanged("SendCommandPrompt");
                }
            }
        }
        // =============================================================================
        // IdCodeFormat: SendDuplicates new.
        private const int MASK_SendDuplicatesNew       = 4096 + 8192; 

        /// <summary>
        /// Two-bit field at bits 12 and 13 of IdCodeFormat (4096 + 8192 = 12288), cast to the
        /// SendDuplicatesNew enum. It is independent of the single-bit SendDuplicates flag at bit
        /// 18, and both can be set at once.
        /// </summary>
        public SendDuplicatesNew SendDuplicatesNew {

            get {
                return (SendDuplicatesNew) (m_iIdCodeFormat & MASK_SendDuplicatesNew);
            }
            set {
                if (this.SendDuplicatesNew != value) {

                    int iBitsToSet = (int)value;
                    // Example: register 12289 reads as 12288. Setting value 4096 gives 12289 &
                    // ~12288 = 1, then 1 | 4096 = 4097.
                    lock (m_oLockIdCodeFormat) {

                        // (x & MASK_NOT_InitialCharacter): Clear bitfield
                        // replace it with iBitsToSet.
                        m_iIdCodeFormat = m_iIdCodeFormat & ~MASK_SendDuplicatesNew | iBitsToSet; // Bits 24,22,21 are preserved
                    }
                    OnPropertyChanged("SendDuplicatesNew");
                }
            }
        }

        // =============================================================================
        // IdCodeFormat: TransmitHexa.
        private const int MASK_TransmitHexa      = (1 << 16); 

        /// <summary>
        /// Bit 16 of IdCodeFormat (65536). Bits 14, 15 and 17 have no property in this class but
        /// are kept by every setter and by the 24-bit load.
        /// </summary>
        public bool TransmitHexa
        {
            get
            {
                return ((m_iIdCodeFormat & MASK_TransmitHexa) == MASK_TransmitHexa);
            }
            set
            {
                if (this.TransmitHexa != value)
                {
                    lock (m_oLockIdCodeFormat)
                    {
                        if (value)
                            m_iIdCodeFormat |= MASK_TransmitHexa;
                        else
                            m_iIdCodeFormat &= ~MASK_TransmitHexa;
                    }
                    OnPropertyChanged("TransmitHexa");
                }
            }
        }

        // =============================================================================
        // IdCodeFormat: SendDuplicates.
        private const int MASK_SendDuplicates      = (1 << 18); 

        /// <summary>
        /// Bit 18 of IdCodeFormat (262144). It is a separate flag from the SendDuplicatesNew field
        /// at bits 12 and 13.
        /// </summary>
        public bool SendDuplicates
        {
            get
            {
                return ((m_iIdCodeFormat & MASK_SendDuplicates) == MASK_SendDuplicates);
            }
            set
            {
                if (this.SendDuplicates != value)
                {
                    lock (m_oLockIdCodeFormat)
                    {
                        if (value) 
                            m_iIdCodeFormat |= MASK_SendDuplicates;
                        else
                            m_iIdCodeFormat &= ~MASK_SendDuplicates;
                    }
                    OnPropertyChanged("SendDuplicates");
                }
            }
        }


        // =============================================================================
        // IdCodeFormat: TimeStamp.
        private const int MASK_TimeStamp       = (1 << 19);

        /// <summary>
        /// Gets or sets if time stamp feature is active.
        /// When active in reader, Firmware will append the time difference between two consecutive tags to tag ID.
        /// </summary>
        public bool TimeStamp
        {
            // Bit 19 of IdCodeFormat (524288), still inside the low 24 bits that the IdCodeFormat
            // setter keeps.
            get
            {
                return ((m_iIdCodeFormat & MASK_TimeStamp) == MASK_TimeStamp);
            }
            set
            {
                if (this.TimeStamp != value)
                {
                    lock (m_oLockIdCodeFormat) {

                        if (value)
                            m_iIdCodeFormat |= MASK_TimeStamp;
                        else
                            m_iIdCodeFormat &= ~MASK_TimeStamp;                        
                    }
                    OnPropertyChanged("TimeStamp");
                }
            }
        }

        // =============================================================================
        /// <summary>
        /// Gets the Memory Free level, that determines how many Tag Ids can be stored in the internal reader memory.
        /// </summary>        
        public int MemoryFreeLevel
        {
            // Returns the same field as IdBufferFreeLevel. Changes raise PropertyChanged only
            // under the name IdBufferFreeLevel, never MemoryFreeLevel.
            get
            {
                return m_iIdBufferFreeLevel;
            }
        }
        
        #endregion

        #region DATA VariousSetting  (2 Octets)
        /// <summary>
        /// Covers bits 4 to 7 (240) and is applied to m_iIdCodeMemorySetings by SearchDuplicates,
        /// not to m_iVariousSettings. Its 64 and 128 coincide numerically with the Bluetooth
        /// master-mode and pairing masks, but those act on another register.
        /// </summary>
        private const int MASK_SearchDuplicates       = 16 + 32 + 64 + 128; 

        // =============================================================================
        // VariousSetting: PowerOnReading.
        private const int MASK_PowerOnReading       = 1;

        /// <summary>
        /// Bit 0 of VariousSettings. It uses the same single-bit set and clear pattern as the
        /// IdCodeFormat flags, under m_oLock_VariousSettings.
        /// </summary>
        public Boolean PowerOnReading
        {
            get
            {
                return ((m_iVariousSettings & MASK_PowerOnReading) == MASK_PowerOnReading);
            }
            set
            {
                if (this.PowerOnReading != value) {

                    lock (m_oLock_VariousSettings)
                    {
                        if (value)
                            m_iVariousSettings |= MASK_PowerOnReading;
                        else
                            m_iVariousSettings &= ~MASK_PowerOnReading;
                    }
                    OnPropertyChanged("PowerOnReading");
                }
            }
        }

        // =============================================================================
        // VariousSetting: BluetoothOn.
        private const int MASK_BluetoothOn       = 4;

        /// <summary>
        /// Bit 2 of VariousSettings (4). Bit 1 has no property here but is kept by every setter.
        /// </summary>
        public Boolean BluetoothOn
        {
            get
            {
                return ((m_iVariousSettings & MASK_BluetoothOn) == MASK_BluetoothOn);
            }
            set
            {
                if (this.BluetoothOn != value) {

                    lock (m_oLock_VariousSettings)
                    {
                        if (value)
                            m_iVariousSettings |= MASK_BluetoothOn;
                        else
                            m_iVariousSettings &= ~MASK_BluetoothOn;
                    }
                    OnPropertyChanged("BluetoothOn");
                }
            }
        }

        // =============================================================================
        // VariousSetting: BluetoothMasterMode.
        private const int MASK_BluetoothMasterMode       = 64;

        /// <summary>
        /// Bit 6 of VariousSettings (64).
        /// </summary>
        public Boolean BluetoothMasterMode
        {
            get
            {
                return ((m_iVariousSettings & MASK_BluetoothMasterMode) == MASK_BluetoothMasterMode);
            }
            set
            {
                if (this.BluetoothMasterMode != value) {

                    lock (m_oLock_VariousSettings)
                    {
                        if (value)
                            m_iVariousSettings |= MASK_BluetoothMasterMode;
                        else
                            m_iVariousSettings &= ~MASK_BluetoothMasterMode;
                    }

                    OnPropertyChanged("BluetoothMasterMode");
                }
            }
        }

        // =============================================================================
        // VariousSetting: BluetoothPairing.
        private const int MASK_BluetoothPairing       = 128;

        /// <summary>
        /// Bit 7 of VariousSettings (128).
        /// </summary>
        public Boolean BluetoothPairing {

            get {
                return (m_iVariousSettings & MASK_BluetoothPairing) == MASK_BluetoothPairing;
            }
            set {
                if (this.BluetoothPairing != value) {

                    lock (m_oLock_VariousSettings) {

                        if (value)
                            m_iVariousSettings |= MASK_BluetoothPairing;
                        else
                            m_iVariousSettings &= ~MASK_BluetoothPairing;
                    }

                    OnPropertyChanged("BluetoothPairing");
                }
            }
        }

        // =============================================================================
        // VariousSetting: ContinuousReading.
        private const int MASK_ContinuousReading       = 1024;

        /// <summary>
        /// Bit 10 of VariousSettings (1024), inside the low 16 bits the VariousSettings setter
        /// keeps.
        /// </summary>
        public Boolean ContinuousReading
        {
            get
            {
                return (m_iVariousSettings & MASK_ContinuousReading) == MASK_ContinuousReading;
            }
            set
            {
                if (this.ContinuousReading != value)
                {
                    lock (m_oLock_VariousSettings) {

                        if (value)
                            m_iVariousSettings |= MASK_ContinuousReading;
                        else
                            m_iVariousSettings &= ~MASK_ContinuousReading;
                    }
                    OnPropertyChanged("ContinuousReading");
                }
            }
        }


        #endregion


        #region DATA IdMemoryFillLevel (2 Octets) Not readable from reader, But automatically computed
        /// <summary>
        /// Gets the Memory Fill level, that determines how many Tag Ids are stored in the internal reader memory.
        /// </summary>        
        public int MemoryFillLevel
        {
            // Same field as IdMemoryFillLevel. Notifications use only the name IdMemoryFillLevel.
            get
            {
                return m_iIdMemoryFillLevel;
            }
        }
        #endregion


        #region DATA IdCodeMemorySetings  (1 Octet)

        /// <summary>
        /// Upper nibble of the 8-bit code memory register, cast to SearchDuplicatesLevel. Enum
        /// values must lie within mask 240 because they are ORed in unmasked.
        /// </summary>
        public SearchDuplicatesLevel SearchDuplicates
        {
            get
            {
                return (SearchDuplicatesLevel)(m_iIdCodeMemorySetings & MASK_SearchDuplicates);
            }
            set
            {
                if (this.SearchDuplicates != value)
                {
                    int iBitsToSet = (int)value;
                    // Example: register 37 (0x25) reads as 32. Setting value 64 gives 37 & ~240 =
                    // 5, then 5 | 64 = 69, so the low nibble survives.
                    lock (m_oLockIdCodeMemorySetings)
                    {
                        // (x & MASK_NOT_InitialCharacter): Clear bitfield
                        // replace it with iBitsToSet.
                        m_iIdCodeMemorySetings = m_iIdCodeMemorySetings & ~MASK_SearchDuplicates | iBitsToSet; // Bits 24,22,21 are preserved
                    }
                    OnPropertyChanged("SearchDuplicates");
                }
            }
        }
        #endregion

        // =========================================================
        // Class data access methods
        // =========================================================
        public int IdCodeFormat
        {
            get
            {
                return m_iIdCodeFormat;
            }
            // Treats the value as a fresh load: it keeps the low 24 bits in both copies, which
            // resets IdCodeFormat_HasChanged to false. For example, 0x7F000123 is stored as
            // 0x000123. It takes no lock and has no equality check, so it always raises events for
            // every field of the register but none named IdCodeFormat.
            set
            {
                m_iIdCodeFormat = value & 0x00FFFFFF;
                m_iIdCodeFormat_Orig = value & 0x00FFFFFF;
                OnPropertyChanged("InitialCharacter");
                OnPropertyChanged("RecordDelimiterCharacter");
                OnPropertyChanged("TagTypeIdentifier");
                OnPropertyChanged("CountryCodeIsNumeric");
                OnPropertyChanged("LeadingZero");
                OnPropertyChanged("RawFormat");
                OnPropertyChanged("SendCommandPrompt");
                OnPropertyChanged("SendDuplicatesNew");
                OnPropertyChanged("TransmitHexa");
                OnPropertyChanged("SendDuplicates");
                OnPropertyChanged("TimeStamp");
            }
        }
        /// <summary>
        /// Gets if IdCodeFormat has changed
        /// </summary>
        public bool IdCodeFormat_HasChanged
        {
            get
            {
                // Compares whole registers, so flipping a bit and flipping it back reports no
                // change.
                return m_iIdCodeFormat != m_iIdCodeFormat_Orig;
            }
        }


        /// <summary>
        /// Gets or sets the Id buffer free level.
        /// </summary>
        public int IdBufferFreeLevel
        {
            get
            {
                return m_iIdBufferFreeLevel;
            }
            // Has no equality check, so every assignment raises an event, and it keeps no
            // baseline.
            set
            {                
                m_iIdBufferFreeLevel = value;                
                OnPropertyChanged("IdBufferFreeLevel");
            }
        }

        /// <summary>
        /// Gets if Id buffer free level has changed. always return false - Not readable from reader, But automatically computed
        /// </summary>
        public bool IdBufferFreeLevel_HasChanged
        {
            get
            {
                // Fixed at false because this level has no baseline copy to compare with.
                return false; 
            }
        }

        /// <summary>
        /// Same effect as the IdBufferFreeLevel setter.
        /// </summary>
        public void Set_IdBufferFreeLevel(int new_IdBufferFreeLevel) {

            m_iIdBufferFreeLevel = new_IdBufferFreeLevel;
            OnPropertyChanged("IdBufferFreeLevel");
        }

    
        /// <summary>
        /// Gets or sets the Various setting of the reader bluetooth module. 
        /// </summary>
        public int VariousSettings
        {
            get
            {
                return m_iVariousSettings;
            }
            // Loads the register: the low 16 bits go into both copies, so 0x12345 is stored as
            // 0x2345 and VariousSettings_HasChanged becomes false. Events are raised for the five
            // bitfield properties only.
            set
            {
                m_iVariousSettings = value & 0x0000FFFF;
                m_iVariousSettings_Orig = value & 0x0000FFFF;
                OnPropertyChanged("PowerOnReading");
                OnPropertyChanged("BluetoothOn");
                OnPropertyChanged("BluetoothMasterMode");
                OnPropertyChanged("BluetoothPairing");
                OnPropertyChanged("ContinuousReading");
            }
        }
        /// <summary>
        /// Gets if VariousSetting setting has changed
        /// </summary>
        public bool VariousSettings_HasChanged
        {
            get
            {
                // True once any bitfield setter has left the working value different from the last
                // load.
                return m_iVariousSettings != m_iVariousSettings_Orig;
            }
        }


        /// <summary>
        /// Gets the Memory Fill level. not readable from reader, use the method ' Set_IdMemoryFillLevel(int new_iIdMemoryFillLevel)' to set the value
        /// </summary>
        public int IdMemoryFillLevel
        {
            get
            {
                return m_iIdMemoryFillLevel;
            }
            // Has no equality check, so it always notifies, and it keeps no baseline.
            set
            {
                m_iIdMemoryFillLevel = value;
                OnPropertyChanged("IdMemoryFillLevel");
            }
        }
        /// <summary>
        /// Gets if Memory Fill level has changed. Not readable from reader, always returns False.
        /// </summary>
        public bool IdMemoryFillLevel_HasChanged
        {
            get
            {
                // Fixed at false because there is no baseline for this level.
                return false;
            }
        }
        /// <summary>
        /// Same effect as the IdMemoryFillLevel setter.
        /// </summary>
        public void Set_IdMemoryFillLevel(int new_iIdMemoryFillLevel)
        {
            m_iIdMemoryFillLevel = new_iIdMemoryFillLevel;
            OnPropertyChanged("IdMemoryFillLevel");

        }


        /// <summary>
        /// Gets or sets the Code memory setting.
        /// </summary>
        public int IdCodeMemorySetings
        {
            get
            {
                return m_iIdCodeMemorySetings;
            }
            // Loads the low 8 bits into both copies, so 0x1F0 is stored as 0xF0, and raises only
            // SearchDuplicates.
            set
            {
                m_iIdCodeMemorySetings = value & 0x000000FF;
                m_iIdCodeMemorySetings_Orig = value & 0x000000FF;
                OnPropertyChanged("SearchDuplicates");
            }
        }
        /// <summary>
        /// Gets if code memory setting has changed
        /// </summary>
        public bool IdCodeMemorySetings_HasChanged
        {
            get
            {
                // True after SearchDuplicates changes the register away from its last load.
                return m_iIdCodeMemorySetings != m_iIdCodeMemorySetings_Orig;
            }
        }

        /// <summary>
        /// Gets or sets the Antenna TimeOn
        /// </summary>
        public int TimeOn
        {
            get
            {
                return m_iTimeOn;
            }
            // Stores the value unclamped and changes only the working copy, so TimeOn_HasChanged
            // turns true. Values outside 0 to 255 pass through here.
            set
            {
                if (m_iTimeOn != value)
                {
                    m_iTimeOn = value;
                    OnPropertyChanged("TimeOn");
                }
            }
        }
        /// <summary>
        /// Gets if TimeOn has changed
        /// </summary>
        public bool TimeOn_HasChanged
        {
            get
            {
                // Compares against the value last stored by Set_TimeOn, which is 0 after
                // construction.
                return m_iTimeOn != m_iTimeOn_Orig;
            }
        }
        /// <summary>
        /// Loads a value clamped to 0..255 into both copies, so TimeOn_HasChanged becomes false.
        /// For example, 300 is stored as 255 and -5 as 0. It notifies even when the value is
        /// unchanged.
        /// </summary>
        public void Set_TimeOn(int new_TimeOn)
        {
            if (new_TimeOn < 0)
                new_TimeOn = 0;
            else
                if (new_TimeOn > 255)
                    new_TimeOn = 255;

            m_iTimeOn = new_TimeOn;
            m_iTimeOn_Orig = new_TimeOn;
            OnPropertyChanged("TimeOn");
        }

        /// <summary>
        /// Gets or sets the id of the bluetooth reader to pair with
        /// </summary>
        public string BluetoothPairingID
        {
            get
            {
                return m_sBluetoothPairingID;
            }
            set
            {
                // The comparison ignores case, so assigning the lower-case form of the stored
                // address is treated as no change and raises nothing.
                if (string.Compare(m_sBluetoothPairingID, value, true) != 0)
                {
                    // Null or empty clears the address. Any other value must match the
                    // 12-character pattern, or an ArgumentOutOfRangeException is thrown and the
                    // stored value is left as it was.
                    if (!string.IsNullOrEmpty(value) && !m_oValidateBluetoothPairingID.IsMatch(value))
                        throw new System.ArgumentOutOfRangeException("BluetoothPairingID", "This is not a valid Bluetooth device address");

                    // A null value is stored as string.Empty and everything else in upper case,
                    // keeping the comparison in BluetoothPairingID_HasChanged case-consistent.
                    m_sBluetoothPairingID = (value ?? string.Empty).ToUpper();
                    OnPropertyChanged("BluetoothPairingID");
                }
            }
        }
        /// <summary>
        /// Gets if BluetoothPairingID has changed
        /// </summary>
        public bool BluetoothPairingID_HasChanged
        {
            get
            {
                // Uses ordinal string equality. That works because both copies are stored
                // upper-cased.
                return m_sBluetoothPairingID != m_sBluetoothPairingID_Orig;
            }

        }
        /// <summary>
        /// Loads both copies and skips the regex check, so any text is accepted. The argument must
        /// not be null, since ToUpper is called on it.
        /// </summary>
        public void Set_BluetoothPairingID (string new_BluetoothPairingID) {

            m_sBluetoothPairingID = new_BluetoothPairingID.ToUpper();
            m_sBluetoothPairingID_Orig = new_BluetoothPairingID.ToUpper();
            OnPropertyChanged("BluetoothPairingID");
        }


        /// <summary>
        /// Gets or sets the name of the bluetooth reader to pair with
        /// </summary>
        public string BluetoothReaderName {
            get {
                return m_sBluetoothReaderName;
            }
            set {
                // Unlike the pairing ID, the comparison is case-sensitive, there is no validation,
                // and null is stored as given.
                if (string.Compare(m_sBluetoothReaderName, value, false) != 0) {

                    m_sBluetoothReaderName = value;
                    OnPropertyChanged("BluetoothReaderName");
                }
            }
        }
        /// <summary>
        /// Gets if BluetoothReaderName has changed
        /// </summary>
        public bool BluetoothReaderName_HasChanged
        {
            get
            {
                // Ordinal equality, so a change of case alone counts as a change.
                return m_sBluetoothReaderName != m_sBluetoothReaderName_Orig;
            }

        }
        /// <summary>
        /// Loads both copies as given, which resets BluetoothReaderName_HasChanged, and always
        /// notifies.
        /// </summary>
        public void Set_BluetoothReaderName(string new_sBluetoothReaderName)
        {
            m_sBluetoothReaderName = new_sBluetoothReaderName;
            m_sBluetoothReaderName_Orig = new_sBluetoothReaderName;
            OnPropertyChanged("BluetoothReaderName");
        }

        //============================================================================================

        protected void OnPropertyChanged(string propertyName)
        {
            // Skips notification when events are disabled or nobody is subscribed. An exception
            // from a handler is caught and written to Debug output, so it never reaches the
            // setter, whose field is already updated. Handlers later in the invocation list are
            // not called in that case.
            if (m_bCanRaiseEvent && PropertyChanged != null)
            {
                try
                {
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
                }
                catch (Exception ex)
                {
                    Debug.WriteLine(ex.Message);
                }
            }
        }
        //============================================================================================

    }//END class ReaderSettings
}//END namespace Reader
