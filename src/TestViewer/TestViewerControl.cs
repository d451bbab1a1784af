using System.Windows.Forms;

namespace TestViewer
{
    public partial class TestViewerControl : UserControl
    {
    }
}
