/*
 * Checks an SFTP server for newer application or Bluetooth firmware releases, downloads the chosen
 * file, and writes update logs back to the server. A versions XML under the software's folder is
 * parsed into NewVersion entries, filtered by company, part number and minimum software version,
 * then narrowed to one entry by hardware string. The Find methods fill an UpdateInformation with
 * version, remote file path and release notes, and the caller passes FileUri to a download method,
 * which raises DownloadComplete with the renamed local file. Every SFTP session is built from one
 * shared ConnectionInfo and accepts only a host key whose fingerprint matches configuration.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Windows.Forms;
using System.Net;
using System.IO;
using System.Xml;
using System.Windows;
using System.Linq;
using System.Reflection;
using System.Configuration;
using Renci.SshNet;

namespace PetReader_SW
{
    /// <summary>
    /// One VERSION entry from the versions XML. The two bools stay false unless a PN or SWMIN
    /// element sets them, so an entry lacking either counts as incompatible.
    /// </summary>
    class NewVersion
    {
        public string version;
        public string btVersion;
        public string company;
        public string filename;
        public string btFilename;
        public string releaseNotes;
        public string btReleaseNotes;
        public string localization;
        public bool compatible_sw;
        public bool compatible_hw;
        public string min_sw_version;
    }

    /// <summary>
    /// Filename is the renamed local file on success, or the temporary download file on failure.
    /// </summary>
    public class DownloadCompleteEventArgs : EventArgs
    {
        public bool Successful { get; private set; }
        public string Filename { get; private set; }
        public string Error { get; private set; }

        public DownloadCompleteEventArgs(bool success, string filename, string err)
        {
            this.Successful = success;
            this.Filename = filename;
            this.Error = err;
        }
    }

    /// <summary>
    /// Automatic software updater.
    /// 
    /// Supports updates from XML files on a SFTP site.
    /// </summary>
    public class SoftwareUpdater
    {
        #region Structs

        /// <summary>
        /// Structure containing update information
        /// </summary>
        public struct UpdateInformation
        {
            /// <summary>
            /// Filled by FindUpdateOnSftp or FindBtUpdateOnSftp; Message holds the release notes
            /// text on success, or an exception message when a step fails.
            /// </summary>
            public string Version { get; set; }
            public string VersionBt { get; set; }
            public string FileUri { get; set; }
            public string FileUriBt { get; set; }
            public string Message { get; set; }
        }

        #endregion

        #region Properties and Fields

        private string _softwareName;               // The name of the software we are updating
        private string _downloadUri;                // The URI of the software download
        private string _downloadFilename;           // The local filename of the software download
        private IComparer<string> _versionCompare;  // The IComparer used to compare software versions

        private string _currentVer;                 // The current version of the software we are comparing updates to
        /// <summary>
        /// Defaults to "000000", six characters like the btVersion that CheckxmlReaders cuts from a
        /// BTFILE name.
        /// </summary>
        private string _currentBtVer;                 // The current version of the software we are comparing updates to
        private string _currentBtHw;
        private string _hardwareVer;                // the hardware version
        /// <summary>
        /// Built once in the constructor and reused for every SFTP session this object opens.
        /// </summary>
        ConnectionInfo _connectionInfo;
        #region SFTP

        string _sftpHost = "firmware.example";
        string _sftpUserName = "sftpUser";
        int _sftpPort = 1287;
        string _sftpUpdatePath = @"sftpUser/Update/";
        // The password and the server's host key fingerprint come from the program's configuration file.
        string _sftpPassword = ConfigurationManager.AppSettings["SftpPassword"];
        /// <summary>
        /// The leading slash joins it directly to the software name, so a name "Tool" reads from
        /// _sftpUpdatePath + "Tool/versions.xml".
        /// </summary>
        string _versionFilename = "/versions.xml";

        #endregion

        #endregion
        #region Methods


        /// <summary>
        /// Always and Never decide at once; otherwise days since Updates_LastCheck are compared
        /// with a limit. Example: last check 10 days ago gives true for Weekly (10 &gt;= 7) and
        /// false for Monthly, which falls to the 30-day line.
        /// </summary>
        public static bool TimeToCheck()
        {
            if (PetReader_SW.Properties.Settings.Default.Application_Update == Update_freq.Update_Always) return true;
            if (PetReader_SW.Properties.Settings.Default.Application_Update == Update_freq.Update_Never) return false;

            DateTime today = DateTime.Now;
            DateTime last_check = PetReader_SW.Properties.Settings.Default.Updates_LastCheck;

            if (PetReader_SW.Properties.Settings.Default.Application_Update == Update_freq.Update_Weekly) return (today.Subtract(last_check).TotalDays >= 7);
            return (today.Subtract(last_check).TotalDays >= 30);
            
        }
        /// <summary>
        /// Only assigns the in-memory setting; nothing here calls Save on the settings.
        /// </summary>
        public static void UpdateLastCheckDate(DateTime date) 
        { 
            PetReader_SW.Properties.Settings.Default.Updates_LastCheck = date; 
        }

        /// <summary>
        /// Construct a new SoftwareUpdater object, and initialize the version compare algorithm
        /// with a custom comparer.
        /// </summary>
        /// <param name="currentVer">The current software version to compare updates with</param>
        /// <param name="versionRank">A version comparer</param>
        public SoftwareUpdater(string software_name, string current_version, IComparer<string> version_rank, string hardware = "", string currentBtVersion = "000000", string currentBtHw = "")
        {
            _softwareName = software_name;
            _currentVer = current_version;
            _currentBtVer = currentBtVersion;
            _currentBtHw = currentBtHw;
            _hardwareVer = hardware;
            _versionCompare = version_rank;
            // Field initializers have already run, so the SFTP host, port, user name and
            // configured password are in place when this is built.
            _connectionInfo = new ConnectionInfo(_sftpHost,
                                _sftpPort,
                                _sftpUserName,
                                new AuthenticationMethod[]{
                                    new PasswordAuthenticationMethod(_sftpUserName,_sftpPassword)
                                });

        }

        /// <summary>
        /// Writes one comma-separated line (date, serial, software, old firmware, new firmware,
        /// hardware) to a new file named by a fresh GUID, so reports never overwrite each other.
        /// The folder comes from GetUri; if that returns an empty string the file goes under
        /// "Logs/" directly below the update path. Any connection or write failure is swallowed.
        /// </summary>
        public void ReportUpdate(string serial, string sw_version, string old_fw_version, string new_fw_version, string hw_version)
        {
            string product = GetUri(Application.StartupPath);

            try
            {
                using (var sftp = new SftpClient(_connectionInfo))
                {
                    sftp.HostKeyReceived += CheckHostKey;
                    sftp.Connect();
                    using (var st = sftp.OpenWrite(_sftpUpdatePath + string.Format("{0}Logs/{1}.txt", product, Guid.NewGuid())))
                    {
                        using (var sw = new StreamWriter(st))
                        {
                            sw.WriteLine("{0},{1},{2},{3},{4},{5}", DateTime.Now.ToShortDateString(), serial, sw_version, old_fw_version, new_fw_version, hw_version);
                            sw.Close();
                        }
                        st.Close();
                    }
                    sftp.Disconnect();
                }
            }
            catch (Exception e)
            {

            }

        }

        /// <summary>
        /// SFtp Functions
        /// </summary>
        /// <param name="update">Structure containing update information</param>
        /// <returns>True if sftp update available</returns>
        public bool FindUpdateOnSftp(out UpdateInformation update)
        {
            // Set when the first read of the versions file throws; a second, identical read is
            // then tried once.
            bool err = false;
            List<NewVersion> newVersionList = null;
            NewVersion newVersion = null;
            var versionFile = _sftpUpdatePath + _softwareName + _versionFilename;
            update = new UpdateInformation();

            try
            {
                using (var sftp = new SftpClient(_connectionInfo))
                {
                    sftp.HostKeyReceived += CheckHostKey;
                    sftp.Connect();
                    using (var st = sftp.OpenRead(versionFile))
                    {
                        newVersionList = CheckxmlReaders(st);
                        // A single entry is taken as is, without the hardware filename match; with
                        // several, GetNewVersion picks one and may return null.
                        if (newVersionList.Count() == 1)
                        {
                            newVersion = newVersionList[0];
                        }
                        else
                        {
                            newVersion = GetNewVersion(newVersionList);
                        }
                        st.Close();
                    }
                    sftp.Disconnect();
                }
            }
            catch (Exception e)
            {
                err = true;
                update.Message = e.Message;
                System.Console.WriteLine(update.Message);
            }
            if (err)
            {
                try
                {
                    using (var sftp = new SftpClient(_connectionInfo))
                    {
                        sftp.HostKeyReceived += CheckHostKey;
                        sftp.Connect();
                        using (var st = sftp.OpenRead(versionFile))
                        {
                            newVersionList = CheckxmlReaders(st);
                            if (newVersionList.Count() == 1)
                            {
                                newVersion = newVersionList[0];
                            }
                            else
                            {
                                newVersion = GetNewVersion(newVersionList);
                            }
                            st.Close();
                        }
                        sftp.Disconnect();
                    }

                    // Only the retry path rejects a not-newer version here; the first path leaves
                    // that to the final comparison.
                    if (_versionCompare.Compare(newVersion.version, _currentVer) <= 0)
                    {
                        newVersion = null;
                        return false;
                    }
                }
                catch (Exception e)
                {
                    update.Message = e.Message;
                    return false;
                }
            }
            // A null entry, from no hardware match or an empty list, means no update.
            if (newVersion != null)
            {
                update.Version = newVersion.version;
                update.VersionBt = newVersion.btVersion;
                // Filenames containing "MMS" skip the compatibility check; others need a
                // compatible software minimum and, when a hardware string was given, a matching
                // part number.
                if (!newVersion.filename.Contains("MMS") && ((_hardwareVer.Length > 0 && !newVersion.compatible_hw) || !newVersion.compatible_sw))
                {
                    return false;
                }

                // Remote layout is update path / software name / version / file, e.g.
                // "Tool/2.0.1/app.exe" below _sftpUpdatePath.
                update.FileUri = _sftpUpdatePath + _softwareName + @"/" + newVersion.version + "/" + newVersion.filename;
                try
                {
                    using (var sftp = new SftpClient(_connectionInfo))
                    {
                        sftp.HostKeyReceived += CheckHostKey;
                        sftp.Connect();
                        // Release notes are read from the same version folder; failing to read
                        // them makes the whole check return false with the error in Message.
                        using (var notes = sftp.OpenText(_sftpUpdatePath + _softwareName + @"/" + newVersion.version + "/" + newVersion.releaseNotes))
                            update.Message = notes.ReadToEnd();
                        sftp.Disconnect();
                    }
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


            // now compare the versions
            return (_versionCompare.Compare(update.Version, _currentVer) > 0);
        }

        /// <summary>
        /// SFtp Functions
        /// </summary>
        /// <param name="update">Structure containing update information</param>
        /// <returns>True if sftp update available</returns>
        public bool FindBtUpdateOnSftp(out UpdateInformation update)
        {
            // Same flow as FindUpdateOnSftp but judged on the Bluetooth version and Bluetooth
            // release notes, with no filename exception to the compatibility check.
            bool err = false;
            List<NewVersion> newVersionList = null;
            NewVersion newVersion = null;
            var versionFile = _sftpUpdatePath + _softwareName + _versionFilename;
            update = new UpdateInformation();

            try
            {
                using (var sftp = new SftpClient(_connectionInfo))
                {
                    sftp.HostKeyReceived += CheckHostKey;
                    sftp.Connect();
                    using (var st = sftp.OpenRead(versionFile))
                    {
                        newVersionList = CheckxmlReaders(st);
                        if (newVersionList.Count() == 1)
                        {
                            newVersion = newVersionList[0];
                        }
                        else
                        {
                            newVersion = GetNewVersion(newVersionList);
                        }
                        st.Close();
                    }
                    sftp.Disconnect();
                }
            }
            catch (Exception e)
            {
                err = true;
                update.Message = e.Message;
            }
            if (err)
            {

                try
                {
                    using (var sftp = new SftpClient(_connectionInfo))
                    {
                        sftp.HostKeyReceived += CheckHostKey;
                        sftp.Connect();
                        using (var st = sftp.OpenRead(versionFile))
                        {
                            newVersionList = CheckxmlReaders(st);
                            if (newVersionList.Count() == 1)
                            {
                                newVersion = newVersionList[0];
                            }
                            else
                            {
                                newVersion = GetNewVersion(newVersionList);
                            }
                            st.Close();
                        }
                        sftp.Disconnect();
                    }
                    // Repeats the selection made inside the session, on the same list, so
                    // newVersion ends up unchanged.
                    if (newVersionList.Count() == 1)
                    {
                        newVersion = newVersionList[0];
                    }
                    else
                    {
                        newVersion = GetNewVersion(newVersionList);
                    }
                    // Rejects when the entry's Bluetooth version is not above the current one,
                    // using the comparer passed to the constructor.
                    if (_versionCompare.Compare(newVersion.btVersion, _currentBtVer) <= 0)
                    {
                        newVersion = null;
                        return false;
                    }
                }
                catch (Exception e)
                {
                    update.Message = e.Message;
                    return false;
                }
            }
            if (newVersion != null)
            {
                update.Version = newVersion.version;
                update.VersionBt = newVersion.btVersion;
                if ((_hardwareVer.Length > 0 && !newVersion.compatible_hw) || !newVersion.compatible_sw)
                {
                    return false;
                }
                update.FileUri = _sftpUpdatePath + _softwareName + @"/" + newVersion.version + "/" + newVersion.filename;
                // Both the main file and the Bluetooth file paths are returned, from the same
                // version folder.
                update.FileUriBt = _sftpUpdatePath + _softwareName + @"/" + newVersion.version + "/" + newVersion.btFilename;
                try
                {
                    using (var sftp = new SftpClient(_connectionInfo))
                    {
                        sftp.HostKeyReceived += CheckHostKey;
                        sftp.Connect();
                        using (var notes = sftp.OpenText(_sftpUpdatePath + _softwareName + @"/" + newVersion.version + "/" + newVersion.btReleaseNotes))
                            update.Message = notes.ReadToEnd();
                        sftp.Disconnect();
                    }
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


            // now compare the versions
            return (_versionCompare.Compare(update.VersionBt, _currentBtVer) > 0);
        }

        /// <summary>
        /// Picks the first entry whose filename contains both parts of the hardware string.
        /// Example: hardware "ABCDE-X12" gives product "ABCDE" (characters 0–4) and hardware code
        /// "12" (characters 7–8). A non-empty hardware string shorter than 9 characters makes
        /// Substring throw, which shows a message box and returns null.
        /// </summary>
        private NewVersion GetNewVersion(List<NewVersion> newVersionList)
        {
            try
            {
                // With no hardware given, every version's file fits and the first listed is taken.
                var deviceProduct = _hardwareVer.Length > 0 ? _hardwareVer.Substring(0, 5) : "";
                var deviceHw = _hardwareVer.Length > 0 ? _hardwareVer.Substring(7, 2) : "";

                foreach (var newVersion in newVersionList)
                {
                    if (newVersion.filename.Contains(deviceProduct) && newVersion.filename.Contains(deviceHw))
                    {
                        return newVersion;
                    }
                }
                // No matching filename yields null, which the Find methods treat as no update.
                return null;
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
                return null;
            }
        }

        /// <summary>
        /// Trusts the server only when its host key has the fingerprint given in the configuration.
        /// </summary>
        private void CheckHostKey(object sender, Renci.SshNet.Common.HostKeyEventArgs e)
        {
            // BitConverter gives uppercase hex pairs joined by '-', e.g. bytes AB 01 become
            // "AB-01", turned into "AB:01" and compared ignoring case; a missing setting leaves
            // CanTrust false and the connection fails.
            e.CanTrust = BitConverter.ToString(e.FingerPrint).Replace('-', ':').Equals(ConfigurationManager.AppSettings["SftpHostKey"], StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Synchronous: blocks until the file is downloaded and renamed, then raises
        /// DownloadComplete on the calling thread.
        /// </summary>
        public void StartDownloadOnSftp(string uri)
        {
            try
            {
                _downloadUri = uri;
                // GetTempFileName creates an empty file, which is why the stream below can open it
                // with FileMode.Open.
                _downloadFilename = Path.GetTempFileName();
                using (var sftp = new SftpClient(_connectionInfo))
                using (var st = new FileStream(_downloadFilename, FileMode.Open, FileAccess.ReadWrite))
                {
                    sftp.HostKeyReceived += CheckHostKey;
                    sftp.Connect();
                    sftp.DownloadFile(_downloadUri, st);
                    st.Close();
                    sftp.Disconnect();
                }

                // update completed - launch completed event
                DownloadComplete(this, new DownloadCompleteEventArgs(true, RenameDownloadedFile(), string.Empty));


            }
            catch (Exception ex)
            {
                // Failures from connecting, downloading or renaming all arrive here and report the
                // temporary filename with the exception message.
                DownloadComplete(this, new DownloadCompleteEventArgs(false, _downloadFilename, ex.Message));
            }
        }

        /// <summary>
        /// Names the download after the path segment that follows "Tests/" or "Update/" in the
        /// remote path, keeping the remote file's extension, in the temp folder. Example:
        /// "x/Update/Tool/2.0.1/app.exe" gives pth "Tool/2.0.1/app.exe", ver "Tool", extension
        /// ".exe", and "&lt;temp folder&gt;\Tool.exe".
        /// </summary>
        private string RenameDownloadedFile()
        {
            string pth = "";
            string newpth = _downloadFilename.Substring(0, _downloadFilename.LastIndexOf('\\') + 1);
            if (_downloadUri.Contains("Tests/"))
            {
                pth = _downloadUri.Substring(_downloadUri.IndexOf("Tests/") + 6);
            }
            else
            {
                pth = _downloadUri.Substring(_downloadUri.IndexOf("Update/") + 7);
            }
            string ver = pth.Substring(0, pth.IndexOf("/"));
            string ExeExt = _downloadUri.Substring(_downloadUri.LastIndexOf('.'));
            string sNewName = newpth + ver + ExeExt;
            //Check if final name already exist, then delete the old file
            if (File.Exists(sNewName)) File.Delete(sNewName);
            File.Move(_downloadFilename, sNewName);
            return sNewName;
        }

        /// <summary>
        /// Forwards WebClient progress to subscribers of Progress with the same event arguments.
        /// </summary>
        private void client_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            Progress(this, e);
        }

        /// <summary>
        /// Completion handler for StartFtpDownload; it renames the file the same way
        /// RenameDownloadedFile does before raising DownloadComplete.
        /// </summary>
        void client_DownloadFileCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
            if (e.Error == null)
            {
                string pth = "";
                string newpth = _downloadFilename.Substring(0, _downloadFilename.LastIndexOf('\\') + 1);
                if (_downloadUri.Contains("Tests/"))
                {
                    pth = _downloadUri.Substring(_downloadUri.IndexOf("Tests/") + 6);
                }
                else
                {
                    pth = _downloadUri.Substring(_downloadUri.IndexOf("Update/") + 7);
                }
                string ver = pth.Substring(0, pth.IndexOf("/"));
                string ExeExt = _downloadUri.Substring(_downloadUri.LastIndexOf('.'));
                string sNewName = newpth + ver + ExeExt;
                //Check if final name already exist, then delete the old file
                if (File.Exists(sNewName)) File.Delete(sNewName);
                File.Move(_downloadFilename, sNewName);

                // update completed - launch completed event
                DownloadComplete(this, new DownloadCompleteEventArgs(true, sNewName, string.Empty));
            }
            else
            {
                DownloadComplete(this, new DownloadCompleteEventArgs(false, _downloadFilename, e.Error.Message));
            }
        }

        /// <summary>
        /// Returns at once; progress and completion arrive through the WebClient events wired here.
        /// Errors while starting the download are shown in a message box and no DownloadComplete is
        /// raised for them.
        /// </summary>
        public void StartFtpDownload(string uri)
        {
            try
            {
                _downloadUri = uri;
                _downloadFilename = Path.GetTempFileName();

                WebClient client = new WebClient();
                client.DownloadProgressChanged += new DownloadProgressChangedEventHandler(client_DownloadProgressChanged);
                client.DownloadFileCompleted += new System.ComponentModel.AsyncCompletedEventHandler(client_DownloadFileCompleted);
                client.DownloadFileAsync(new Uri(uri), _downloadFilename);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        public event DownloadProgressChangedEventHandler Progress;
        public event EventHandler<DownloadCompleteEventArgs> DownloadComplete;

        /// <summary>
        /// Parses the versions XML into entries, dropping any entry whose company or file does not
        /// fit this assembly. Child elements of each VERSION fill one NewVersion, which is added
        /// when the VERSION end tag is reached. Setting skipVersion leaves the inner loop early,
        /// and the line after it discards the half-filled entry.
        /// </summary>
        private List<NewVersion> CheckxmlReaders(Stream stream)
        {
            string company, version;
            bool skipVersion;

            List<NewVersion> NewVersionList = new List<NewVersion>();
            NewVersion newVersion = new NewVersion();
            object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyCompanyAttribute), false);
            // Assumes the executing assembly carries an AssemblyCompanyAttribute; attributes[0]
            // would throw without one.
            company = ((AssemblyCompanyAttribute)attributes[0]).Company;

            version = Application.ProductVersion;
            // Create a new XmlTextReader.
            XmlTextReader r = new XmlTextReader(stream);
            // Clearing the resolver stops the reader from fetching external DTDs or entities named
            // in the file.
            r.XmlResolver = null;

            r.ReadToFollowing("VERSIONS");
            while (r.Read())
            {

                if (!r.IsStartElement("VERSION")) r.ReadToFollowing("VERSION");
                // NodeType None means the reader hit the end of the stream while looking for
                // another VERSION.
                if (r.NodeType == XmlNodeType.None) break;


                skipVersion = false;
                while (r.Read())
                {
                    // We are positioned after a version, look inside
                    if (r.NodeType == XmlNodeType.None) break;
                    switch (r.NodeType)
                    {
                        case XmlNodeType.Element:
                            switch (r.Name)
                            {
                                case "COMPANY":
                                    newVersion.company = r.ReadString();
                                    // An entry is kept when this assembly's company starts with
                                    // the entry's company, when the entry says "all" in any case,
                                    // or when it names the fixed company code also tested under
                                    // FILE.
                                    if (!company.StartsWith(newVersion.company) && newVersion.company.ToLower() != "all" && newVersion.company.ToUpper() != "PRIBEFEN")
                                    {
                                        skipVersion = true;
                                    }
                                    break;
                                case "REGION":
                                    string region = r.ReadString();
                                    if (region == "Global")
                                        newVersion.localization = region;

                                    break;
                                case "PN":
                                    string hw = r.ReadString();
                                    // A part number matches when it appears anywhere inside the
                                    // hardware string, or when it is "all"; with no hardware
                                    // string only "all" matches.
                                    if ((_hardwareVer.Contains(hw) && _hardwareVer.Length > 0) || hw.ToLower() == "all") newVersion.compatible_hw = true;
                                    break;
                                case "SWMIN":
                                    newVersion.min_sw_version = r.ReadString();
                                    // IsNewerVersion(running, minimum) is true when the minimum is
                                    // above the running version, which marks the entry
                                    // incompatible. Example: running "1.2.3" with minimum "1.3.0"
                                    // gives incompatible.
                                    if (SoftwareUpdater.IsNewerVersion(version, newVersion.min_sw_version, false))
                                        newVersion.compatible_sw = false;
                                    else
                                        newVersion.compatible_sw = true;
                                    break;
                                case "NUMBER":
                                    newVersion.version = r.ReadString();
                                    break;

                                case "DATE":
                                    break;

                                case "BTFILE":
                                    newVersion.btFilename = r.ReadString();
                                    if (!string.IsNullOrEmpty(newVersion.btFilename))
                                    {
                                        // Takes the six characters after the first underscore.
                                        // Example: "abc_123456_x.bin" gives "123456"; a name with
                                        // fewer than six characters after the underscore throws.
                                        newVersion.btVersion = newVersion.btFilename.Substring(newVersion.btFilename.IndexOf('_') + 1, 6); //NY-61sw_PET50963_000503_en_US_merged.bin

                                    }

                                    break;
                                case "FILE":
                                    string filename = r.ReadString();
                                    // COMPANY must come before FILE inside a VERSION; otherwise
                                    // company is still null here and this call throws, ending the
                                    // parse.
                                    if (newVersion.company.Equals("PRIBEFEN"))
                                    {
                                        // For this company only filenames containing the fixed
                                        // substring "30017" are accepted; others drop the entry.
                                        if (filename.Contains("30017"))
                                        {
                                            newVersion.filename = filename;
                                        }
                                        else
                                        {
                                            skipVersion = true;
                                        }
                                    }
                                    else
                                    {
                                        newVersion.filename = filename;
                                    }

                                    break;
                                case "DETAILS":
                                    newVersion.releaseNotes = r.ReadString();
                                    break;
                                case "BTDETAILS":
                                    newVersion.btReleaseNotes = r.ReadString();
                                    break;
                            }
                            break;
                        case XmlNodeType.EndElement:
                            if (r.Name == "VERSION")
                            {
                                NewVersionList.Add(newVersion);
                                newVersion = new NewVersion();
                            }
                            break;
                    }
                    if (skipVersion) break;
                }
                newVersion = new NewVersion();
            }
            return NewVersionList;
        }

        /// <summary>
        /// Compares dotted numeric versions field by field, returning true only when newversion is
        /// strictly greater. With firmware set, both must have exactly three fields; otherwise a
        /// fourth field is compared only when both have four. Example: "1.2.3" against "1.2.10" is
        /// true because 10 &gt; 3; equal versions give false.
        /// </summary>
        public static bool IsNewerVersion(string currentversion, string newversion, bool firmware)
        {
            int new_ver, cur_ver;
            string[] cur, nw;

            cur = currentversion.Split('.');
            nw = newversion.Split('.');
            if (firmware)
            {
                if (nw.Length != 3 || cur.Length != 3) return false;
            }
            try
            {
                new_ver = int.Parse(nw[0]);
                cur_ver = int.Parse(cur[0]);

                if (new_ver > cur_ver) return true;
                if (new_ver == cur_ver)
                {
                    new_ver = int.Parse(nw[1]);
                    cur_ver = int.Parse(cur[1]);
                    if (new_ver > cur_ver) return true;
                    if (new_ver == cur_ver)
                    {
                        new_ver = int.Parse(nw[2]);
                        cur_ver = int.Parse(cur[2]);
                        if (new_ver > cur_ver) return true;
                        if (!firmware)
                        {
                            if (nw.Length == 4 && cur.Length == 4)
                            {
                                if (new_ver == cur_ver)
                                {
                                    new_ver = int.Parse(nw[3]);
                                    cur_ver = int.Parse(cur[3]);
                                    if (new_ver > cur_ver) return true;
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
            }
                // Reached for equal or older versions, and for any non-numeric or too-short
                // version, since the empty catch swallows parse and index errors.
                return false;

        }
        #region UriService

        /// <summary>
        /// Reads the first line of eid_update.config in the given folder. A line starting with
        /// "ftp" is returned as is and the file is rewritten with its encoded form; any other
        /// non-empty line is decoded. A missing or empty file, or any failure, returns an empty
        /// string.
        /// </summary>
        public static string GetUri(string path)
        {
            string uri = String.Empty;
            try
            {
                StreamReader sr = new StreamReader(path + "\\eid_update.config");
                string product = sr.ReadLine();
                sr.Close();
                if (product.StartsWith("ftp"))
                {
                    uri = product;
                    product = Encode(uri);
                    StreamWriter sw = new StreamWriter(path + "\\eid_update.config", false);
                    sw.WriteLine(product);
                    sw.Close();
                }
                else
                {
                    if (product.Length > 0)
                        uri = Decode(product);
                }
            }
            catch (Exception)
            {

            }
            return uri;


        }
        /// <summary>
        /// Each character code is raised by 2, written in decimal, and prefixed with its own digit
        /// count. Example: 'A' is 65, becomes 67, and is written as "267".
        /// </summary>
        static string Encode(string aValue)
        {
            int i, j;
            string strBase, strBase2;
            string HashString = "";
            for (i = 0; i < aValue.Length; i++)
            {
                j = aValue[i];
                strBase = "";
                j += 2;
                strBase = j.ToString();
                strBase2 = strBase.Length.ToString();
                HashString += strBase2 + strBase;
            }
            return HashString;
        }

        /// <summary>
        /// Decode the code
        /// </summary>
        /// <param name="aValue">value</param>
        /// <returns>decoded value</returns>
        public static string Decode(string aValue)
        {
            string HashString = "";
            int i;
            string strBase;
            i = 0;

            // Reverses Encode one character at a time: one digit gives the length, that many
            // digits give the code, and 2 is subtracted. Example: "267" reads length 2, code 67,
            // and yields 65, 'A'. A malformed input makes int.Parse or Substring throw.
            while (aValue.Length > 0)
            {

                i = int.Parse(aValue.Substring(0, 1));
                strBase = aValue.Substring(1, i);
                i++;
                aValue = aValue.Substring(i, aValue.Length - i);
                i = int.Parse(strBase) - 2;
                char convert = (char)i;
                HashString += convert.ToString();
            }
            return HashString;
        }
        #endregion

        #endregion
    }




}
