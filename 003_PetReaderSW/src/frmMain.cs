using System.Windows.Forms;

namespace PetReader_SW
{
	public partial class frmMain : Form
	{
	}
}
