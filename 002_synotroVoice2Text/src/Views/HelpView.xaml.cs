using System.Windows.Controls;

namespace synotro.Voice2Text.Views
{
    public partial class HelpView : UserControl
    {
        public HelpView()
        {
            InitializeComponent();
        }
    }
}
