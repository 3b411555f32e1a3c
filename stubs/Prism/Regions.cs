// Stand-in for Prism's Prism.Regions (region manager, RegionName attached property, region navigation
// with its journal, INavigationAware): called members only.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Prism.Regions
{
    public class NavigationContext
    {
        public NavigationContext(Uri uri) => Uri = uri;

        public Uri Uri { get; }
    }

    public interface INavigationAware
    {
        void OnNavigatedTo(NavigationContext navigationContext);
        bool IsNavigationTarget(NavigationContext navigationContext);
        void OnNavigatedFrom(NavigationContext navigationContext);
    }

    public class RegionNavigationEventArgs : EventArgs
    {
        public RegionNavigationEventArgs(Uri uri) => Uri = uri;
        public Uri Uri { get; }
    }

    public interface IRegionNavigationJournalEntry
    {
        Uri Uri { get; }
    }

    public interface IRegionNavigationJournal
    {
        bool CanGoBack { get; }
        IRegionNavigationJournalEntry CurrentEntry { get; }
        void GoBack();
    }

    public interface IRegionNavigationService
    {
        IRegionNavigationJournal Journal { get; }
        event EventHandler<RegionNavigationEventArgs> Navigated;
        void RequestNavigate(string target);
    }

    public interface IRegion
    {
        IRegionNavigationService NavigationService { get; }
    }

    public interface IRegionCollection
    {
        IRegion this[string regionName] { get; }
        bool Remove(string regionName);
    }

    public interface IRegionManager
    {
        IRegionCollection Regions { get; }
    }

    internal class JournalEntry : IRegionNavigationJournalEntry
    {
        public Uri Uri { get; init; }
    }

    /// <summary>
    /// A ContentControl that shows one view at a time. Each name's view is made once by the container
    /// and kept while its view model's IsNavigationTarget says true.
    /// </summary>
    internal class Region : IRegion, IRegionNavigationService, IRegionNavigationJournal
    {
        private readonly ContentControl _host;
        private readonly Func<string, object> _createView;
        private readonly Dictionary<string, FrameworkElement> _views = new Dictionary<string, FrameworkElement>();
        private readonly Stack<JournalEntry> _back = new Stack<JournalEntry>();

        public Region(ContentControl host, Func<string, object> createView)
        {
            _host = host;
            _createView = createView;
        }

        public IRegionNavigationService NavigationService => this;
        public IRegionNavigationJournal Journal => this;
        public IRegionNavigationJournalEntry CurrentEntry { get; private set; }
        public bool CanGoBack => _back.Count > 0;

        public event EventHandler<RegionNavigationEventArgs> Navigated;

        public void RequestNavigate(string target)
        {
            navigate(target);
            // Prism's journal also keeps a forward stack, which GoBack fills; this stub keeps
            // none, so the entry GoBack leaves is dropped.
            if (CurrentEntry != null) _back.Push((JournalEntry)CurrentEntry);
            CurrentEntry = new JournalEntry { Uri = new Uri(target, UriKind.Relative) };
            Navigated?.Invoke(this, new RegionNavigationEventArgs(CurrentEntry.Uri));
        }

        public void GoBack()
        {
            if (!CanGoBack) return;
            var entry = _back.Pop();
            navigate(entry.Uri.OriginalString);
            CurrentEntry = entry;
            Navigated?.Invoke(this, new RegionNavigationEventArgs(entry.Uri));
        }

        private void navigate(string target)
        {
            var context = new NavigationContext(new Uri(target, UriKind.Relative));
            ((_host.Content as FrameworkElement)?.DataContext as INavigationAware)?.OnNavigatedFrom(context);
            // Only the view model is asked IsNavigationTarget, and one view per name is kept and
            // replaced when it answers false; Prism also asks the view itself and keeps every view
            // in the region.
            if (!_views.TryGetValue(target, out var view) ||
                (view.DataContext is INavigationAware aware && !aware.IsNavigationTarget(context)))
            {
                view = (FrameworkElement)_createView(target);
                _views[target] = view;
            }
            _host.Content = view;
            (view.DataContext as INavigationAware)?.OnNavigatedTo(context);
        }
    }

    public class RegionManager : IRegionManager, IRegionCollection
    {
        internal static RegionManager Current;
        private readonly Func<string, object> _createView;
        private readonly Dictionary<string, IRegion> _regions = new Dictionary<string, IRegion>();

        internal RegionManager(Func<string, object> createView)
        {
            _createView = createView;
            Current = this;
        }

        public IRegionCollection Regions => this;
        public IRegion this[string regionName] => _regions[regionName];
        public bool Remove(string regionName) => _regions.Remove(regionName);

        public static readonly DependencyProperty RegionNameProperty = DependencyProperty.RegisterAttached(
            "RegionName", typeof(string), typeof(RegionManager), new PropertyMetadata(null, OnRegionNameChanged));

        public static string GetRegionName(DependencyObject obj) => (string)obj.GetValue(RegionNameProperty);

        public static void SetRegionName(DependencyObject obj, string value) => obj.SetValue(RegionNameProperty, value);

        private static void OnRegionNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The region is made at once, only for a ContentControl and only in the RegionManager
            // made last; Prism builds regions through region adapters, which also handle items
            // controls.
            if (Current != null && d is ContentControl host && e.NewValue is string name)
                Current._regions[name] = new Region(host, Current._createView);
        }
    }
}
