// Stand-in for the HID bootloader firmware flasher dialog.
using System.Windows.Forms;

namespace HIDBootLoader
{
    public class Form1 : Form
    {
        public string filename;

        public Form1(long vid, long pid, bool autoStart)
        {
        }
    }
}

namespace HIDBootLoader.USB
{
    public class BootloaderDevice
    {
    }
}
