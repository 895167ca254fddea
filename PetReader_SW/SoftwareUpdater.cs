/*
 * Checks a remote or local versions.xml catalogue for newer application or Bluetooth packages,
 * downloads a chosen package and reports completed updates. The base location comes from GetUri,
 * which reads the first line of eid_update.config beside the executable and keeps it in a numeric
 * form through Encode and Decode. FindUpdate and FindBtUpdate parse the catalogue with
 * CheckxmlReaders and narrow it with GetNewVersion. When the remote read fails they fall back to a
 * firmware folder under the startup path, and they judge "newer" through the caller's comparer.
 * StartDownload then fetches a file asynchronously, and its completion handler renames the
 * temporary file and raises DownloadComplete, while TimeToCheck and UpdateLastCheckDate use the
 * persisted settings to decide how often checks run.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using System.Xml;
using System.Xml.XPath;

namespace PetReader_SW
{
    /// <summary>
    /// Stored by name in user settings; TimeToCheck treats Always and Never as fixed answers and
    /// any other value as a 7-day (Weekly) or 30-day interval.
    /// </summary>
    public enum Update_freq
    {
        Update_Never = 0,
        Update_Weekly = 1,
        Update_Monthly = 2,
        Update_Always = 3
    }
 

    /// <summary>
    /// Filename is the renamed package path on success and the temporary download path on failure,
    /// where Error carries the exception message.
    /// </summary>
    public class DownloadCompleteEventArgs : EventArgs
    {
        public bool Successful { get; private set; }
        public string Filename { get; private set; }
        public string Error { get; private set; }

        public DownloadCompleteEventArgs(bool success, string filename, string err)
        {
            Successful = success;
            Filename = filename;
            Error = err;
        }
    }

    /// <summary>
    /// One instance serves one product: its name selects the catalogue folder, and the stored
    /// current versions and hardware string decide which catalogue entry applies and whether it is
    /// newer.
    /// </summary>
    public class SoftwareUpdater
    {
        /// <summary>
        /// Folder name placed between the base URI and versions.xml, and between the base URI and
        /// each version folder.
        /// </summary>
        string softwarename;
        /// <summary>
        /// Set by StartDownload and read by the completion handler, so an instance should run one
        /// download at a time; a second call overwrites these before the first finishes.
        /// </summary>
        string download_uri;
        string download_filename;
        /// <summary>
        /// Supplied by the caller; a positive Compare(a, b) is read as a being newer than b.
        /// </summary>
        IComparer<string> version_compare;
        string current_ver;
        string current_bt_ver;
        /// <summary>
        /// Empty means no hardware constraint; otherwise it must be at least 9 characters, because
        /// GetNewVersion reads positions 0 to 4 and 7 to 8.
        /// </summary>
        string hardware_ver;

        public static bool TimeToCheck()
        {
            Update_freq frequency = Properties.Settings.Default.Application_Update;

            if (frequency == Update_freq.Update_Always)
                return true;
            else if (frequency == Update_freq.Update_Never)
                return false;
            else
            {
                DateTime dt = DateTime.Now;
                DateTime dtCheck = Properties.Settings.Default.Updates_LastCheck;

                // Example: weekly, with the last check 6 days 23 hours ago, gives diff.Days 6, so
                // no check is due; one hour later it is 7 and a check is due.
                int numDaysAllowed = frequency == Update_freq.Update_Weekly ? 7 : 30;
                TimeSpan diff = dt - dtCheck;
                // Days counts whole days only, and a last-check time in the future gives a
                // negative value, which never triggers a check.
                if (diff.Days >= numDaysAllowed)
                    return true;
            }
            return false;
        }


        /// <summary>
        /// Only assigns the setting; ApplicationSettingsBase writes it to storage when Save is
        /// called.
        /// </summary>
        public static void UpdateLastCheckDate(DateTime date)
        {
            Properties.Settings.Default.Updates_LastCheck = date;
        }

        /// <summary>
        /// Both events are raised without a null check, so a handler must be attached before
        /// StartDownload for the download callbacks to complete.
        /// </summary>
        public event DownloadProgressChangedEventHandler Progress;
        public event EventHandler<DownloadCompleteEventArgs> DownloadComplete;

        /// <summary>
        /// current_bt_version defaults to six zeros, the same width as the Bluetooth version that
        /// CheckxmlReaders cuts from BTFILE names; an empty hardware string disables hardware
        /// matching.
        /// </summary>
        public SoftwareUpdater(string software_name, string current_version, IComparer<string> version_rank, 
            string hardware = "",string current_bt_version = "000000" ) 
        {
            softwarename = software_name;
            current_ver = current_version;
            current_bt_ver = current_bt_version;
            hardware_ver = hardware;
            version_compare = version_rank;
        }

        /// <summary>
        /// Uploads one comma-separated line (short date in the current culture, serial, versions,
        /// hardware) to a new file named by a fresh GUID under Logs/ at the update location, so two
        /// reports never share a file name.
        /// </summary>
        public static void ReportUpdate(string serial, string sw_version, string old_fw_version, string new_fw_version, string hw_version)
        {
            string downloadUrl = GetUri(Application.StartupPath);
            try
            {
                using (WebClient w = new WebClient())
                using (Stream s = w.OpenWrite(string.Format("{0}Logs/{1}.txt", downloadUrl, Guid.NewGuid())))
                using (StreamWriter writer = new StreamWriter(s))
                {
                    writer.WriteLine("{0},{1},{2},{3},{4},{5}", DateTime.Now.ToShortDateString(), serial, sw_version, old_fw_version, new_fw_version, hw_version);

                    writer.Close();
                    s.Close();
                }
            }
            catch (Exception e)
            {
                // Reporting is best effort: any network or configuration error is only written to
                // debug output and never reaches the caller.
                Debug.WriteLine("Failed to report update on server: " + e.Message);
            }
        }

        /// <summary>
        /// Message holds the release-notes text after a successful lookup; after a failed one it
        /// may hold an exception message.
        /// </summary>
        public struct UpdateInformation
        {
            public string Version { get; set; }
            public string VersionBt { get; set; }
            public string FileUri { get; set; }
            public string FileUriBt { get; set; }
            public string Message { get; set; }
        }

        /// <summary>
        /// Returns true only when a compatible catalogue entry is found, its release notes
        /// download, and its version is newer than current_ver by the comparer; update is filled as
        /// far as the lookup got.
        /// </summary>
        public bool FindUpdate(out SoftwareUpdater.UpdateInformation update)
        {
            bool useLocalFirmware = false;
            string downloadUrl = GetUri(Application.StartupPath);
            List<NewVersion> newVersionList = null;
            NewVersion new_version = null;

            update = default(SoftwareUpdater.UpdateInformation);

            try
            {
                WebClient w = new WebClient();
                Stream s = w.OpenRead(downloadUrl + softwarename + "/versions.xml");
                newVersionList = CheckxmlReaders(s);
                // A single-entry catalogue is used as it is, without hardware matching; otherwise
                // GetNewVersion picks the first entry whose file name fits the hardware, or null.
                if (newVersionList.Count() == 1)
                {
                    new_version = newVersionList[0];
                }
                else
                {
                    new_version = GetNewVersion(newVersionList);
                }

                s.Close();
            }
            catch (Exception e)
            {
                // Any exception while reading the remote catalogue switches to the bundled
                // catalogue under the startup folder.
                useLocalFirmware = true;
                update.Message = e.Message;
                Console.WriteLine(update.Message);
            }
            if (useLocalFirmware)
            {
                //If we catch, hard code to the firmware directory that is known
                downloadUrl = Application.StartupPath + "/firmware/";
                // WebClient also opens local file paths, so the same parser serves the fallback
                // folder.
                try
                {
                    WebClient w = new WebClient();
                    Stream s = w.OpenRead(downloadUrl + softwarename + "/versions.xml");
                    newVersionList = CheckxmlReaders(s);
                    if (newVersionList.Count() == 1)
                    {
                        new_version = newVersionList[0];
                    }
                    else
                    {
                        new_version = GetNewVersion(newVersionList);
                    }
                    s.Close();
                    // The fallback path rejects non-newer versions here, early; the remote path
                    // reaches the same comparison only at the end. A null entry here throws into
                    // the catch and returns false with that message.
                    if (!(version_compare.Compare(new_version.version, current_ver) > 0))
                    {
                        new_version = null;
                        return false;
                    }
                }
                catch (Exception e)
                {
                    update.Message = e.Message;
                    return false;
                }
            }

            if (new_version != null)
            {
                update.Version = new_version.version;
                update.VersionBt = new_version.btVersion;

                // Entries whose file name contains the fixed text MMS bypass the compatibility
                // check below.
                if (!new_version.filename.Contains("MMS"))
                {
                    // Hardware compatibility counts only when a hardware string was given.
                    // Software compatibility always counts, and an entry without SWMIN is treated
                    // as incompatible, because compatible_sw then stays false.
                    if (((hardware_ver.Length > 0 && !new_version.compatible_hw) || !new_version.compatible_sw))
                    {
                        return false;
                    }
                }

                // Package URI layout is base + softwarename/version/filename;
                // client_DownloadFileCompleted later names the saved file from the first segment
                // after a marker in this path.
                update.FileUri = downloadUrl + softwarename + "/" + new_version.version + "/" + new_version.filename;
                try
                {
                    WebClient w = new WebClient();
                    // Release notes come from the same version folder; failing to fetch them fails
                    // the whole lookup even when a newer version exists.
                    update.Message = w.DownloadString(downloadUrl + softwarename + "/" + new_version.version + "/" + new_version.releaseNotes);
                }
                catch (Exception e)
                {
                    update.Message = e.Message;
                    return false;
                }
            }
            else
            {
                return false;
            }
            // On the remote path an older or equal version still returns false here, after Message
            // was already filled with release notes.
            return (version_compare.Compare(update.Version, current_ver) > 0);
        }

        /// <summary>
        /// Bluetooth counterpart of FindUpdate: it uses the same catalogue and fallback, but always
        /// applies the compatibility check, fills FileUriBt and the Bluetooth release notes, and
        /// decides on btVersion against current_bt_ver.
        /// </summary>
        public bool FindBtUpdate(out SoftwareUpdater.UpdateInformation update)
        {
            bool useLocalFirmware = false;
            string downloadUrl = GetUri(Application.StartupPath);
            List<NewVersion> newVersionList = null;
            NewVersion new_version = null;

            update = default(SoftwareUpdater.UpdateInformation);

            try
            {
                WebClient w = new WebClient();
                Stream s = w.OpenRead(downloadUrl + softwarename + "/versions.xml");
                newVersionList = CheckxmlReaders(s);
                if (newVersionList.Count() == 1)
                {
                    new_version = newVersionList[0];
                }
                else
                {
                    new_version = GetNewVersion(newVersionList);
                }

                s.Close();
            }
            catch (Exception e)
            {
                useLocalFirmware = true;
                update.Message = e.Message;
            }
            if (useLocalFirmware)
            {
                //If we catch, hard code to the firmware directory that is known
                downloadUrl = Application.StartupPath + "/firmware/";
                try
                {
                    WebClient w = new WebClient();
                    Stream s = w.OpenRead(downloadUrl + softwarename + "/versions.xml");
                    newVersionList = CheckxmlReaders(s);
                    if (newVersionList.Count() == 1)
                    {
                        new_version = newVersionList[0];
                    }
                    else
                    {
                        new_version = GetNewVersion(newVersionList);
                    }
                    s.Close();
                    if (!(version_compare.Compare(new_version.btVersion, current_bt_ver) > 0))
                    {
                        new_version = null;
                        return false;
                    }
                }
                catch (Exception e)
                {
                    update.Message = e.Message;
                    return false;
                }
            }

            if (new_version != null)
            {
                update.Version = new_version.version;
                update.VersionBt = new_version.btVersion;

                if (((hardware_ver.Length > 0 && !new_version.compatible_hw) || !new_version.compatible_sw))
                {
                    return false;
                }

                update.FileUri = downloadUrl + softwarename + "/" + new_version.version + "/" + new_version.filename;
                // Both package URIs are set, and both sit in the application version folder.
                update.FileUriBt = downloadUrl + softwarename + "/" + new_version.version + "/" + new_version.btFilename;

                try
                {
                    WebClient w = new WebClient();
                    update.Message = w.DownloadString(downloadUrl + softwarename + "/" + new_version.version + "/" + new_version.btReleaseNotes);
                }
                catch (Exception e)
                {
                    update.Message = e.Message;
                    return false;
                }
            }
            else
            {
                return false;
            }
            // The decision rests on VersionBt alone, so an unchanged application version does not
            // block a Bluetooth update.
            return (version_compare.Compare(update.VersionBt, current_bt_ver) > 0);
        }

        /// <summary>
        /// Takes the first catalogue entry whose file name contains both the part number and the
        /// revision cut from the hardware string; returns null when none matches.
        /// </summary>
        private NewVersion GetNewVersion(List<NewVersion> newVersionList)
        {
            NewVersion o = null;
            // With no hardware given, every version's file fits and the first listed is taken.
            string hw_part_number = hardware_ver.Length > 0 ? hardware_ver.Substring(0, 5) : "";
            // Example: hardware "12345-R07" gives part number "12345" and revision "07", so a file
            // name such as app_12345_07.bin matches.
            string hw_revision = hardware_ver.Length > 0 ? hardware_ver.Substring(7, 2) : "";

            
            foreach (NewVersion n in newVersionList)
            {
                if (n.filename.Contains(hw_part_number) && n.filename.Contains(hw_revision))
                {
                    
                    o = n;
                    break;
                }
            }
            return o;
        }

        /// <summary>
        /// Downloads into a fresh temporary file and returns at once; progress and the final result
        /// arrive through the Progress and DownloadComplete events.
        /// </summary>
        public void StartDownload(string uri)
        {
            // Create path for download
            download_uri = uri;
            // GetTempFileName creates an empty file, which the download overwrites and the
            // completion handler later renames.
            download_filename = Path.GetTempFileName();

            // Initialize HTTP client for download
            WebClient w = new WebClient();
            w.DownloadProgressChanged += new DownloadProgressChangedEventHandler(client_DownloadProgressChanged);

            // Define functions to receive events
            w.DownloadFileCompleted += new AsyncCompletedEventHandler(client_DownloadFileCompleted);


            // Start download
            w.DownloadFileAsync(new Uri(uri), download_filename);

        }

        /// <summary>
        /// Renames the temporary file, within the temp folder, to the first path segment after a
        /// known marker plus the URI's extension, then reports the outcome.
        /// </summary>
        private void client_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            if (e.Error == null)
            {
                string relativePath = string.Empty;
                string curr_path = download_filename.Substring(0, download_filename.LastIndexOf(Path.DirectorySeparatorChar)+1);
                string subdirVersion = null;

                // The extension is taken from the last dot in the whole URI, dot included.
                string ext = download_uri.Substring(download_uri.LastIndexOf('.'));

                // Example: .../Update/Tool/2.0/pkg.zip gives relativePath Tool/2.0/pkg.zip,
                // subdirVersion Tool and a saved file Tool.zip; a Tests/ marker is checked first,
                // and firmware/ uses its last occurrence.
                if (download_uri.Contains("Tests/"))
                {
                    relativePath = download_uri.Substring(download_uri.IndexOf("Tests/") + 6);
                }
                else if (download_uri.Contains("Update/"))
                {
                    relativePath = download_uri.Substring(download_uri.IndexOf("Update/") + 7);
                }
                else
                {
                    relativePath = download_uri.Substring(download_uri.LastIndexOf("firmware/") + 9);
                }

                // The segment after the marker must be followed by a slash, since IndexOf would
                // otherwise return -1 and Substring would throw.
                subdirVersion = relativePath.Substring(0, relativePath.IndexOf("/"));

                string savePath =  curr_path + subdirVersion + ext;

                // File.Move refuses an existing destination, so a package saved earlier under the
                // same name is deleted first.
                if (File.Exists(savePath))
                    File.Delete(savePath);

                File.Move(download_filename, savePath);

                DownloadComplete(this, new DownloadCompleteEventArgs(true, savePath, String.Empty));
            }
            else
            {
                // On failure the temporary file stays in place and its path is what gets reported.
                DownloadComplete(this, new DownloadCompleteEventArgs(false, download_filename, e.Error.Message));
            }
        }

        /// <summary>
        /// Forwards WebClient progress unchanged, with this updater as sender.
        /// </summary>
        private void client_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            Progress(this, e);
        }



        /// <summary>
        /// Parses versions.xml into NewVersion records and drops any VERSION whose company or file
        /// does not belong to this application; hardware and software compatibility are only
        /// recorded as flags.
        /// </summary>
        private List<NewVersion> CheckxmlReaders(Stream stream)
        {
            string companyName;
            string assembly_version;
            bool show_version;

            List<NewVersion> newVersionList = new List<NewVersion>();
            NewVersion new_version = new NewVersion();

            // Get the company attributes of the software, to check any updates that belong to this company
            object[] att = System.Reflection.Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(System.Reflection.AssemblyCompanyAttribute), false);
            // Requires the executing assembly to carry an AssemblyCompanyAttribute, because att[0]
            // is read without a length check.
            companyName = ((System.Reflection.AssemblyCompanyAttribute)att[0]).Company;
            assembly_version = Application.ProductVersion;

            XmlTextReader reader = new XmlTextReader(stream);
            // With no resolver, the reader fetches no external DTDs or entities that the catalogue
            // references.
            reader.XmlResolver = null;

            reader.ReadToFollowing("VERSIONS");

            while (reader.Read())
            {
                // Seeks the next VERSION start; reaching the end leaves NodeType None, which ends
                // the outer loop.
                if (!reader.IsStartElement("VERSION")) reader.ReadToFollowing("VERSION");
                if (reader.NodeType == XmlNodeType.None)
                {
                    break;
                }

                show_version = true;

                // This loop keeps reading past each VERSION end, so consecutive VERSION blocks are
                // collected here; it is left only at end of input or when a record is rejected.
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.None)
                    {
                        break; // Finish
                    }

                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element:
                            switch (reader.Name)
                            {
                                case "COMPANY":
                                    {
                                        new_version.company = reader.ReadString();
                                        Trace.WriteLine(String.Format("new_version.company: {0}", new_version.company));
                                        // Accepted when this assembly's company starts with the
                                        // XML value, the value is "all" in any case, or it equals
                                        // a fixed vendor value in any case; for example, a company
                                        // of "Example Ltd" accepts "Example".
                                        if (!companyName.StartsWith(new_version.company) && (new_version.company.ToLower() != "all") && new_version.company.ToUpper() != "PRIBEFEN")
                                        {
                                            // the company in the xml file doesn't match with this apps company
                                            // skip this version
                                            show_version = false;
                                        }
                                        break;
                                    }
                                case "REGION":
                                    {
                                        string region = reader.ReadString();
                                        // Only the value Global is kept; any other region leaves
                                        // localization null.
                                        if (region == "Global")
                                        {
                                            new_version.localization = region;
                                        }
                                        break;
                                    }

                                case "PN":
                                    {
                                        string part_number = reader.ReadString();
                                        // && binds before ||, so a match needs either a non-empty
                                        // hardware string containing the part number, or the part
                                        // number "all"; without a PN element compatible_hw stays
                                        // false.
                                        if (hardware_ver.Contains(part_number) && hardware_ver.Length > 0 || part_number.ToLower() == "all")
                                            new_version.compatible_hw = true;

                                        break;
                                    }

                                case "SWMIN":
                                    new_version.min_sw_version = reader.ReadString();
                                    // IsNewerVersion is true when SWMIN is above the running
                                    // version, which marks the entry incompatible; an unparsable
                                    // SWMIN yields false and so counts as compatible.
                                    if(IsNewerVersion(assembly_version, new_version.min_sw_version, false))
                                        new_version.compatible_sw = false; //The min version is newer than the current sw version
                                    else
                                        new_version.compatible_sw = true;
                                    break;

                                case "NUMBER":
                                    new_version.version = reader.ReadString();
                                    break;

                                case "DATE":
                                    break;

                                case "BTFILE":
                                    new_version.btFilename = reader.ReadString();
                                    if (!String.IsNullOrEmpty(new_version.btFilename))
                                    {
                                        // Takes the six characters after the first underscore, so
                                        // bt_123456.bin gives 123456; with no underscore the first
                                        // six characters are used, and fewer than six available
                                        // throws.
                                        new_version.btVersion = new_version.btFilename.Substring(new_version.btFilename.IndexOf('_') + 1, 6);
                                    }
                                    break;

                                case "FILE":
                                    {
                                        string file = reader.ReadString();
                                        // For the fixed vendor company (exact case here) the entry
                                        // is kept only when its file name contains a fixed number;
                                        // other companies keep any file. COMPANY must come before
                                        // FILE, or company is still null.
                                        if (new_version.company.Equals("PRIBEFEN"))
                                        {
                                            if (file.Contains("30017")) //Only pure devices need the bootloader.
                                            {
                                                new_version.filename = file;
                                            }
                                            else
                                            {
                                                //This xml is not for this device.
                                                show_version = false; //Not containing the bootloader file.
                                            }
                                        }
                                        else
                                        {
                                            new_version.filename = file;
                                        }
                                    }
                                    break;

                                case "DETAILS":
                                    // DETAILS and BTDETAILS name release-notes files that
                                    // FindUpdate and FindBtUpdate read from the version folder.
                                    new_version.releaseNotes = reader.ReadString();
                                    break;

                                case "BTDETAILS":
                                    new_version.btReleaseNotes = reader.ReadString();
                                    break;
                            }
                            break;
                        case XmlNodeType.EndElement:

                            // If found, create new version
                            if (reader.Name == "VERSION")
                            {
                                // A fresh record replaces the added one, so later VERSION blocks
                                // do not overwrite it.
                                newVersionList.Add(new_version);

                                new_version = new NewVersion();
                            }
                            break;
                    }
                    if (!show_version)
                    {
                        break;
                    }
                }
                // Discards a partly read, rejected record before seeking the next VERSION.
                new_version = new NewVersion();
            }

            return newVersionList;
        }
        /// <summary>
        /// Compares dotted versions part by part and is true only when newversion is strictly
        /// newer: major, then minor, then release, and then build only for non-firmware strings
        /// with exactly four parts on both sides.
        /// </summary>
        public static bool IsNewerVersion(string currentversion, string newversion, bool firmware)
        {
            int new_ver, curr_ver;

            string[] arr_cver = currentversion.Split('.');
            string[] arr_nver = newversion.Split('.');

            if (firmware)
            {
                // Firmware versions need exactly three parts on both sides; anything else gives
                // false.
                if (arr_nver.Length != 3 || arr_cver.Length != 3)
                    return false;
            }
            // A missing part or non-numeric text throws and is swallowed as false: 1.2 against 1.3
            // is true at the minor part, but 1.2 against 1.2.5 is false because reading the third
            // part of 1.2 throws.
            try
            {
                //Major
                new_ver = int.Parse(arr_nver[0]);
                curr_ver = int.Parse(arr_cver[0]);
                if (new_ver > curr_ver)
                    return true;
                else if (new_ver == curr_ver)
                {
                    //Minor
                    new_ver = int.Parse(arr_nver[1]);
                    curr_ver = int.Parse(arr_cver[1]);
                    if (new_ver > curr_ver)
                        return true;
                    else if (new_ver == curr_ver)
                    {
                        //Release/Update
                        new_ver = int.Parse(arr_nver[2]);
                        curr_ver = int.Parse(arr_cver[2]);
                        if (new_ver > curr_ver)
                            return true;
                        else if (!firmware && arr_nver.Length == 4 && arr_cver.Length == 4)
                        {
                            if (new_ver == curr_ver)
                            {
                                //Build
                                new_ver = int.Parse(arr_nver[3]);
                                curr_ver = int.Parse(arr_cver[3]);
                                if (new_ver > curr_ver)
                                    return true;
                            }
                        }
                    }
                }
            }
            catch
            {

            }
            return false;
        }
        /// <summary>
        /// Returns the base URI from the first line of eid_update.config in path, or an empty
        /// string when the file is missing, empty or unreadable.
        /// </summary>
        public static string GetUri(string path)
        {
            string wrkURI = string.Empty;
            try
            {
                StreamReader sr = new StreamReader(path + "\\eid_update.config");
                string uri = sr.ReadLine();
                sr.Close();
                // A line starting with ftp is taken as plain text: it is returned as it is and the
                // file is rewritten in encoded form, so later calls take the Decode branch.
                if (uri.StartsWith("ftp"))
                {
                    wrkURI = uri;
                    uri = Encode(wrkURI);
                    StreamWriter sw = new StreamWriter(path + "\\eid_update.config", false);
                    sw.WriteLine(uri);
                    sw.Close();
                }
                else
                {
                    // An empty line leaves the result empty; a line that is neither plain nor in
                    // Encode's format makes Decode throw, which the catch below turns into an
                    // empty result as well.
                    if (uri.Length > 0)
                        wrkURI = Decode(uri);
                }
            }
            catch (Exception se)
            {
                Debug.WriteLine(se.Message);
            }
            return wrkURI;
        }

        /// <summary>
        /// Writes each character as its code plus 2 in decimal, prefixed by its digit count, so A
        /// (65) becomes 67 and is written 267; codes reach at most 65537, so one prefix digit
        /// always suffices.
        /// </summary>
        private static string Encode(string aValue)
        {
            int i;
            int c;
            string strVal;
            string strX;
            string outValue = "";
            for (i = 0; i < (aValue.Length); i++)
            {
                // Substitute character +2
                c = (int)(aValue[i]);
                strVal = "";
                c = c + 2;
                strVal = c.ToString();
                strX = strVal.Length.ToString();
                outValue = outValue + strX + strVal;
            }
            return (outValue);
        }
        /// <summary>
        /// Reverses Encode: reads one length digit, then that many value digits, subtracts 2 and
        /// appends the character, so 267 yields A; input not in this format throws.
        /// </summary>
        public static string Decode(string aValue)
        {
            string outValue = "";
            int c;
            string strVal;
            int i = 0;
            while (aValue.Length > 0)
            {
                c = int.Parse(aValue.Substring(0, 1));
                strVal = aValue.Substring(1, c);
                c = c + 1;
                aValue = aValue.Substring(c, aValue.Length - c);

                c = int.Parse(strVal) - 2;
                char v = (char)c;
                outValue = outValue + v.ToString();
                i++;
            }
            return (outValue);
        }


    }
}
