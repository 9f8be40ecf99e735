using System.Windows.Forms;

namespace FlexPath
{
    public partial class SlimFlex
    {
    }
}
