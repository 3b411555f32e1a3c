using System.Windows.Controls;
using synotro.Voice2Text.ViewModels;

namespace synotro.Voice2Text.Views
{
    public partial class RecordView : UserControl
    {
        public RecordView()
        {
            InitializeComponent();
            // DataContext is cast at each event, so it must be a RecordViewModel by then.
            Loaded += (s, e) => ((RecordViewModel)DataContext).LoadedCommand.Execute(null);
            Unloaded += (s, e) => ((RecordViewModel)DataContext).UnloadedCommand.Execute(null);
        }
    }
}
