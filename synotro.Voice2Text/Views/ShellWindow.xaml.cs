using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using synotro.Voice2Text.ViewModels;
using Prism.Commands;

namespace synotro.Voice2Text.Views
{
    public partial class ShellWindow : Window
    {
        /// <summary>
        /// Cast on every access, so DataContext must be a ShellViewModel whenever a handler runs.
        /// </summary>
        private ShellViewModel ViewModel => (ShellViewModel)DataContext;

        public ShellWindow()
        {
            InitializeComponent();
            Loaded += (s, e) => ViewModel.LoadedCommand.Execute();
            Unloaded += (s, e) => ViewModel.UnloadedCommand.Execute();

            // ShowFlyoutCommand の名前のフライアウトを開く
            Services.ApplicationCommands.ShowFlyoutCommand.RegisterCommand(new DelegateCommand<string>(name =>
            {
                // Names that are not found, or that are not a Popup, are ignored.
                if (FindName(name) is Popup flyout) flyout.IsOpen = true;
            }));
            // Each popup's Child must be a FrameworkElement whose DataContext has an
            // IsOpenChangedCommand.
            foreach (var flyout in new[] { Notification, RecognizeSettings, ConfirmSettings })
            {
                flyout.Opened += (s, e) => isOpenChanged(flyout, true);
                flyout.Closed += (s, e) => isOpenChanged(flyout, false);
            }
        }

        /// <summary>
        /// The dynamic call is resolved only at run time, so a DataContext without
        /// IsOpenChangedCommand throws when the popup opens or closes.
        /// </summary>
        private static void isOpenChanged(Popup flyout, bool isOpen)
            => ((dynamic)((FrameworkElement)flyout.Child).DataContext).IsOpenChangedCommand.Execute(isOpen);

        private void OnMenuItemClick(object sender, MouseButtonEventArgs e) => ViewModel.MenuItemInvokedCommand.Execute(null);

        private void OnOptionsMenuItemClick(object sender, MouseButtonEventArgs e) => ViewModel.OptionsMenuItemInvokedCommand.Execute(null);
    }
}
