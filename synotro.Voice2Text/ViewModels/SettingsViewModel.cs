/*
 * Backs the settings page: it shows the app name, version and current theme on navigation, lets
 * the user switch themes, and edits three string settings. Each setting is seeded from the
 * application Properties dictionary and written back there on every change through a subscription,
 * so edits land in Properties as they happen. Choosing a folder in the dialog updates both the
 * sounds-storage setting and the record file service's root folder.
 */
using System;
using System.Reactive.Linq;
using System.Windows.Input;

using synotro.Voice2Text.Contracts.Services;
using synotro.Voice2Text.Models;

using synotro.CommonDialogService.Services.ApiPack;

using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;

using Reactive.Bindings;

namespace synotro.Voice2Text.ViewModels;

public class SettingsViewModel : BindableBase, INavigationAware
{
    private readonly AppConfig                      _appConfig;
    private readonly IThemeSelectorService          _themeSelectorService;
    private readonly IApplicationInfoService        _applicationInfoService;
    private readonly IApplicationConfigService      _applicationConfigService;
    private readonly synotro.CommonDialogService.Contracts.ICommonDialogService _commonDialogService;
    private readonly IRecordFileService             _recordFileService;
    private AppTheme                                _theme;
    private string                                  _versionDescription;
    private ICommand                                _setThemeCommand;

    public AppTheme Theme
    {
        get { return _theme; }
        set { SetProperty(ref _theme, value); }
    }

    public string VersionDescription
    {
        get { return _versionDescription; }
        set { SetProperty(ref _versionDescription, value); }
    }

    public ReactiveProperty<string> SoundsStorage { get; set; }
    public ReactiveProperty<string> AzureKey { get; set; }
    public ReactiveProperty<string> AzureEndpointPlace { get; set; }

    /// <summary>
    /// Created on first access and reused; the command parameter is the theme name as text.
    /// </summary>
    public ICommand SetThemeCommand => _setThemeCommand ?? (_setThemeCommand = new DelegateCommand<string>(OnSetTheme));

    public DelegateCommand<object> OnFolderReferenceCommand { get; private set; }
    public DelegateCommand<object> OnPrivacyStatementCommand { get; private set; }

    public SettingsViewModel(
        AppConfig                               appConfig,
        IThemeSelectorService                   themeSelectorService,
        IApplicationInfoService                 applicationInfoService,
        IApplicationConfigService               applicationConfigService,
        synotro.CommonDialogService.Contracts.ICommonDialogService commonDialogService,
        IRecordFileService                      recordFileService)
    {
        _appConfig = appConfig;
        _themeSelectorService           = themeSelectorService;
        _applicationInfoService         = applicationInfoService;
        _applicationConfigService       = applicationConfigService;
        _commonDialogService            = commonDialogService;
        _recordFileService              = recordFileService;

        // Each setting uses its property name as the key; a missing, null or whitespace-only value
        // starts the property as an empty string rather than null, and the next two settings
        // follow the same rule.
        var soundsStorage = _applicationConfigService.GetCurrentItem(nameof(SoundsStorage));
        if (string.IsNullOrWhiteSpace(soundsStorage))
        {
            SoundsStorage = new ReactiveProperty<string>(string.Empty );
        }
        else
        {
            SoundsStorage = new ReactiveProperty<string>(soundsStorage );
        }

        var azureKey = _applicationConfigService.GetCurrentItem(nameof(AzureKey));
        if (string.IsNullOrWhiteSpace(azureKey))
        {
            AzureKey = new ReactiveProperty<string>(string.Empty);
        }
        else
        {
            AzureKey = new ReactiveProperty<string>(azureKey);
        }

        var azureEndpointPlace = _applicationConfigService.GetCurrentItem(nameof(AzureEndpointPlace));
        if (string.IsNullOrWhiteSpace(azureEndpointPlace))
        {
            AzureEndpointPlace = new ReactiveProperty<string>(string.Empty);
        }
        else
        {
            AzureEndpointPlace = new ReactiveProperty<string>(azureEndpointPlace);
        }

        // ReactiveProperty replays its current value when subscribed, so each setting is written
        // to Properties at once, empty strings included; later changes follow each time the value
        // differs.
        SoundsStorage               .Subscribe(x => _applicationConfigService.SetItem(nameof(SoundsStorage),        x));
        AzureKey                    .Subscribe(x => _applicationConfigService.SetItem(nameof(AzureKey),             x));
        AzureEndpointPlace          .Subscribe(x => _applicationConfigService.SetItem(nameof(AzureEndpointPlace),   x));

        // Always executable; the parameter is ignored.
        OnFolderReferenceCommand    = new DelegateCommand<object>(OnFolderReference, _ => true );
    }

    public void OnNavigatedTo(NavigationContext navigationContext)
    {
        // Refreshed on each navigation to the page; the version comes from the assembly file
        // version.
        VersionDescription      = $"{Properties.Resources.AppDisplayName} - {_applicationInfoService.GetVersion()}";
        Theme                   = _themeSelectorService.GetCurrentTheme();
    }

    public void OnNavigatedFrom(NavigationContext navigationContext)
    {
    }

    /// <summary>
    /// Enum.Parse throws if themeName is not an AppTheme member name with matching case.
    /// </summary>
    private void OnSetTheme(string themeName)
    {
        // NOTE: if you want to know what temp is, -> 
        // https://docs.microsoft.com/dotnet/api/system.enum.parse?view=net-5.0#system-enum-parse(system-type-system-string)
        var temp = (AppTheme)Enum.Parse(typeof(AppTheme), themeName);
        _themeSelectorService.SetTheme(temp);
    }

    private void OnFolderReference(object parameter)
    {
        var settings = new ApiPackFolderBrowsDialogSettings();
        // Only a confirmed dialog changes anything; a cancel leaves both the setting and the
        // record root folder as they were.
        var result = _commonDialogService.ShowDialog(settings);
        if (result)
        {
            // Setting Value also stores the path in Properties through the subscription made in
            // the constructor.
            SoundsStorage.Value = settings.SelectedFolderPath;
            _recordFileService.RootFolder = settings.SelectedFolderPath;
        }
    }

    /// <summary>
    /// The same instance is reused for every navigation to this view.
    /// </summary>
    public bool IsNavigationTarget(NavigationContext navigationContext) => true;
}
