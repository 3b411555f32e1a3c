using System.Windows.Controls;

namespace synotro.Voice2Text.Views
{
    public partial class NotificationView : UserControl
    {
        /// <summary>
        /// The markup defines this view; the code-behind only loads it.
        /// </summary>
        public NotificationView()
        {
            InitializeComponent();
        }
    }
}
