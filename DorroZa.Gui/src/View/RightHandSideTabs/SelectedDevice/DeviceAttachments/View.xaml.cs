using System.Windows.Controls;

namespace DorroZa.Gui.View.RightHandSideTabs.SelectedDevice.DeviceAttachments
{
    /// <summary>
    /// Interaction logic for View.xaml
    /// </summary>
    public partial class View : UserControl
    {
        public View()
        {
            // This builds the attachment list. AttachmentList is null before this call.
            InitializeComponent();
        }
    }
}
