// Stand-in for Prism's Prism.Mvvm (BindableBase, ViewModelLocator): called members only.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;

namespace Prism.Mvvm
{
    public abstract class BindableBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value)) return false;
            storage = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            return true;
        }
    }

    /// <summary>
    /// AutoWireViewModel="True" on Views.XView or Views.XWindow sets ViewModels.XViewModel, made by the
    /// application's container, as its DataContext.
    /// </summary>
    public static class ViewModelLocator
    {
        internal static Func<Type, object> Factory = Activator.CreateInstance;

        public static readonly DependencyProperty AutoWireViewModelProperty = DependencyProperty.RegisterAttached(
            "AutoWireViewModel", typeof(bool), typeof(ViewModelLocator), new PropertyMetadata(false, OnAutoWireChanged));

        public static bool GetAutoWireViewModel(DependencyObject obj) => (bool)obj.GetValue(AutoWireViewModelProperty);

        public static void SetAutoWireViewModel(DependencyObject obj, bool value) => obj.SetValue(AutoWireViewModelProperty, value);

        private static void OnAutoWireChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(bool)e.NewValue || d is not FrameworkElement view) return;
            var viewType = view.GetType();
            var name = viewType.FullName.Replace(".Views.", ".ViewModels.");
            // A trailing Window is stripped as well as View, so MainWindow maps to MainViewModel;
            // Prism's default convention keeps Window and gives MainWindowViewModel.
            name = name.EndsWith("Window") ? name[..^"Window".Length] : name.EndsWith("View") ? name[..^"View".Length] : name;
            var viewModelType = viewType.Assembly.GetType(name + "ViewModel");
            if (viewModelType != null) view.DataContext = Factory(viewModelType);
        }
    }
}
