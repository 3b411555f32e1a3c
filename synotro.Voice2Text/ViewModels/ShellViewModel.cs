/*
 * Drives the shell window: two glyph menus whose Tag strings are navigation targets in MainRegion,
 * a back command, and load and unload hooks. On Loaded it takes the region's navigation service,
 * listens for Navigated and selects the first menu item. Invoking a menu item requests navigation
 * to its Tag, and each completed navigation selects the matching item and re-evaluates whether
 * going back is possible. Unloaded detaches the handler and removes the region, so OnLoaded must
 * run first, because the menu, back and unload paths all use the navigation service it sets.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;

using synotro.Voice2Text.Contracts.Services;
using synotro.Voice2Text.Helpers;

using MahApps.Metro.Controls;

using Prism.Commands;
using Prism.Logging;
using Prism.Mvvm;
using Prism.Regions;

using System.Reactive.Linq;
using Reactive.Bindings;
using System.Reactive.Disposables;
using System.Reactive;
using System.ComponentModel;
using System.Linq.Expressions;
using synotro.Voice2Text.Models;
using System.Windows;

namespace synotro.Voice2Text.ViewModels;

public class ShellViewModel : BindableBase
{
    public ReactiveCommand                                          GoBackCommand { get; }

    public ReactiveCommand                                          LoadedCommand { get; }
    public ReactiveCommand                                          UnloadedCommand { get; }

    private ILoggerFacade                                           _logger;
    private readonly IRegionManager                                 _regionManager;

    private IRegionNavigationService                                _navigationService;
    private HamburgerMenuItem                                       _selectedMenuItem;
    private HamburgerMenuItem                                       _selectedOptionsMenuItem;
    private IApplicationCommands                                    _applicationCommands;
    private readonly IApplicationInfoService                        _applicationInfoService;

    private ICommand                                                _menuItemInvokedCommand;
    private ICommand                                                _optionsMenuItemInvokedCommand;

    public ICommand                                                 MenuItemInvokedCommand => _menuItemInvokedCommand ?? (_menuItemInvokedCommand = new DelegateCommand(OnMenuItemInvoked));
    public ICommand                                                 OptionsMenuItemInvokedCommand => _optionsMenuItemInvokedCommand ?? (_optionsMenuItemInvokedCommand = new DelegateCommand(OnOptionsMenuItemInvoked));

    public HamburgerMenuItem                                        SelectedMenuItem
    {
        get { return _selectedMenuItem; }
        set { SetProperty(ref _selectedMenuItem, value); }
    }

    public HamburgerMenuItem                                        SelectedOptionsMenuItem
    {
        get { return _selectedOptionsMenuItem; }
        set { SetProperty(ref _selectedOptionsMenuItem, value); }
    }

    public ObservableCollection<HamburgerMenuItem>                  MenuItems { get; }
    public ObservableCollection<HamburgerMenuItem>                  OptionMenuItems { get; }
    public ReactiveProperty<bool>                                   CanGoBack { get; set; }

    public ShellViewModel(
        ILoggerFacade logger,
        IRegionManager regionManager,
        IApplicationConfigService applicationConfigService,
        IApplicationCommands applicationCommands,
        IApplicationInfoService applicationInfoService)
    {
        // Created outside the try block, so the view can bind to them even if later setup throws.
        LoadedCommand = new ReactiveCommand();
        UnloadedCommand = new ReactiveCommand();

        // Each Tag must equal the URI string reported after navigating, or OnNavigated cannot
        // match it back to its item.
        MenuItems = new ObservableCollection<HamburgerMenuItem>
        {
            new HamburgerMenuGlyphItem() { Label = Properties.Resources.ShellMainPage     , Glyph = "\uE149", Tag = "Record"    , ToolTip = "left",  },
            new HamburgerMenuGlyphItem() { Label = Properties.Resources.ShellRecognizePage, Glyph = "\uE736", Tag = "Recognize" , ToolTip = "left", },
            new HamburgerMenuGlyphItem() { Label = Properties.Resources.ShellConfirmPage  , Glyph = "\uE954", Tag = "Confirm"   , ToolTip = "top" },
        };

        OptionMenuItems = new ObservableCollection<HamburgerMenuItem>
        {
            new HamburgerMenuGlyphItem() { Label = Properties.Resources.ShellSettingsPage, Glyph = "\uE713", Tag = "Settings" },
            new HamburgerMenuGlyphItem() { Label = Properties.Resources.ShellHelpPage    , Glyph = "\uE897", Tag = "Help" },
        };

        _logger = logger;
        try
        {
            _regionManager          = regionManager;
            _applicationCommands    = applicationCommands;
            _applicationInfoService = applicationInfoService;

            CanGoBack = new ReactiveProperty<bool>(false);
            // Whenever CanGoBack emits, OnCanGoBack recomputes it from the journal and that result
            // enables or disables the command; because CanGoBack replays false on subscription
            // before any navigation service exists, the command starts disabled.
            GoBackCommand = CanGoBack.Select(_ => OnCanGoBack()).ToReactiveCommand(true);

            GoBackCommand   .Subscribe(_ => OnGoback());
            LoadedCommand   .Subscribe(_ => OnLoaded());
            UnloadedCommand .Subscribe(_ => OnUnloaded());


        }
        catch ( Exception ex )
        {
            // Failures are logged with caller information and not rethrown.
            _logger.Log(ex.Message.AddCallerInfo(), Category.Exception, Priority.High);
        }
    }

    private void OnLoaded()
    {
        try
        {
            // Throws, and is logged, if no region named MainRegion is registered yet.
            _navigationService          = _regionManager.Regions["MainRegion"].NavigationService;
            _navigationService.Navigated += OnNavigated;
            // Only changes the selection; it does not itself request navigation.
            SelectedMenuItem = MenuItems.First();
        }
        catch ( Exception ex ) 
        {
            _logger.Log(ex.Message.AddCallerInfo(), Category.Exception, Priority.High);
        }
    }

    private void OnUnloaded()
    {
        try
        {
            // Detaches the handler added in OnLoaded, then drops the region from the manager.
            _navigationService.Navigated -= OnNavigated;
            _regionManager.Regions.Remove("MainRegion");
        }
        catch ( Exception ex )
        {
            _logger.Log(ex.Message.AddCallerInfo(), Category.Exception, Priority.High);
        }
    }

    private void OnGoback()
    {
        _navigationService.Journal.GoBack();
    }

    private bool OnCanGoBack()
    {
        // Trace: on a first navigation OnNavigated sets CanGoBack to true, this runs and writes
        // the journal's false back, so the command is disabled; on the next navigation true is set
        // again, the journal can go back, and the command is enabled.
        CanGoBack.Value = (_navigationService != null) && _navigationService.Journal.CanGoBack;
        return (_navigationService != null)
            && _navigationService.Journal.CanGoBack;
    }

    /// <summary>
    /// A menu item with no Tag passes null as the target.
    /// </summary>
    private void OnMenuItemInvoked()
        => RequestNavigate(SelectedMenuItem.Tag?.ToString());

    private void OnOptionsMenuItemInvoked()
        => RequestNavigate(SelectedOptionsMenuItem.Tag?.ToString());

    private void OnNavigated(object sender, RegionNavigationEventArgs e)
    {
        try
        {
            // Primary items are searched first; "Settings" is not among them, so the options list
            // is searched, and a URI matching neither list sets SelectedOptionsMenuItem to null.
            var matched = MenuItems
                .FirstOrDefault(i => e.Uri.ToString() == i.Tag?.ToString());

            if (matched != null)
                SelectedMenuItem = matched;
            else
                SelectedOptionsMenuItem = OptionMenuItems
                    .FirstOrDefault(i => e.Uri.ToString() == i.Tag?.ToString());

            // Forcing true makes CanGoBack emit when it was false, which triggers the OnCanGoBack
            // re-check.
            CanGoBack.Value         = true;
        }
        catch ( Exception ex )
        {
            _logger.Log(ex.Message.AddCallerInfo(), Category.Exception, Priority.High);
        }
    }

    private void RequestNavigate(string target)
    {
        // Navigation is requested only when the service reports the target can be navigated to;
        // otherwise the call does nothing.
        if (_navigationService.CanNavigate(target))
            _navigationService.RequestNavigate(target);
    }
}
