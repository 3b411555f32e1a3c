using System.Windows.Controls;
using synotro.Voice2Text.ViewModels;

namespace synotro.Voice2Text.Views
{
    public partial class RecognizeView : UserControl
    {
        public RecognizeView()
        {
            InitializeComponent();
            // DataContext is cast at each event, so it must be a RecognizeViewModel by then.
            Loaded += (s, e) => ((RecognizeViewModel)DataContext).LoadedCommand.Execute(null);
            Unloaded += (s, e) => ((RecognizeViewModel)DataContext).UnloadedCommand.Execute(null);
        }
    }
}
