/*
 * Field holder for an offered release: main and bt versions, files and notes, localization,
 * compatibility flags and a minimum software version.
 */
namespace PetReader_SW
{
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
}
