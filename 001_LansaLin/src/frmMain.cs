using System.Media;
using System.Windows.Forms;
using static LansaLin.LansaLinRes;

namespace LansaLin
{
}
