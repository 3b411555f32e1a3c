using System.Windows.Controls;
using synotro.Voice2Text.ViewModels;

namespace synotro.Voice2Text.Views
{
    public partial class HelpView : UserControl
    {
        public HelpView()
        {
            InitializeComponent();
            // WebBrowser.Source は依存関係プロパティではないので、NavUri の変更ごとに移動する
            var viewModel = (HelpViewModel)DataContext;
            viewModel.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(HelpViewModel.NavUri)) Browser.Navigate(viewModel.NavUri);
            };
        }
    }
}
