/*
 * Checks three page view models built over a TestProgram without a recordings folder. Settings
 * must write each edited value to config under its own key and show stored values, version and
 * theme after navigation. Help must build a fresh address on each visit. Notification must mirror
 * the latest message of the info service. FakeThemeSelector keeps the theme in a plain property,
 * so settings can read Dark.
 */
using synotro.CommonDialogService.Services;
using synotro.Voice2Text.Contracts.Services;
using synotro.Voice2Text.Models;
using synotro.Voice2Text.Properties;
using synotro.Voice2Text.ViewModels;
using Xunit;

namespace synotro.Voice2Text.Tests;

/// <summary>Stands in for ThemeSelectorService, which needs a running WPF application.</summary>
public class FakeThemeSelector : IThemeSelectorService
{
    public AppTheme Theme { get; set; } = AppTheme.Dark;
    public void InitializeTheme() { }
    public void SetTheme(AppTheme theme) => Theme = theme;
    public AppTheme GetCurrentTheme() => Theme;
}

public class SettingsHelpNotificationTests
{
    /// <summary>
    /// Without a folder, no SoundsStorage key is stored, so settings start only from the config
    /// values each test sets.
    /// </summary>
    private readonly TestProgram _p = new(withFolder: false);

    private SettingsViewModel NewSettings() => new(new AppConfig(), new FakeThemeSelector(), _p.Info, _p.Config,
        new CommonFileDialogServiceWithWindowsAPICodePack(), _p.Files);

    [Fact]
    public void SettingsWritesEachValueUnderItsKeyAndShowsStoredValuesAndVersion()
    {
        // The key is stored before the view model is built, so the first assertion shows that the
        // constructor reads existing config.
        _p.Config.SetItem("AzureKey", "stored-key");
        var vm = NewSettings();
        Assert.Equal("stored-key", vm.AzureKey.Value);

        vm.SoundsStorage.Value = "/rec";
        vm.AzureKey.Value = "key";
        vm.AzureEndpointPlace.Value = "japaneast";
        Assert.Equal("/rec", _p.Config.GetCurrentItem("SoundsStorage"));
        Assert.Equal("key", _p.Config.GetCurrentItem("AzureKey"));
        Assert.Equal("japaneast", _p.Config.GetCurrentItem("AzureEndpointPlace"));

        // Version text and theme are only checked after navigation; Dark comes from the
        // FakeThemeSelector default.
        vm.OnNavigatedTo(null);
        Assert.Equal($"{Resources.AppDisplayName} - {_p.Info.GetVersion()}", vm.VersionDescription);
        Assert.Equal(AppTheme.Dark, vm.Theme);
    }

    [Fact]
    public void HelpGivesANewAddressOnEveryVisit()
    {
        var vm = new HelpViewModel(_p.Logger, _p.Config, _p.Info);

        vm.OnNavigatedTo(null);
        var first = vm.NavUri;
        // The second visit follows with no change in between, so the address has to differ on its
        // own, through the refresh token.
        vm.OnNavigatedTo(null);

        Assert.StartsWith(Resources.HelpPageUri + "?refreshToken=", first.ToString());
        Assert.NotEqual(first, vm.NavUri);
    }

    [Fact]
    public void NotificationShowsTheLatestMessageOrNoMessage()
    {
        var vm = new NotificationViewModel(_p.Logger, _p.Info);
        // No message has been set yet, so the resource placeholder is expected.
        Assert.Equal(Resources.msgNoMessage, vm.Message.Value);

        _p.Info.SetMessage("hello");
        // The value is checked right after SetMessage with no wait, which works because the module
        // initializer puts reactive properties on the immediate scheduler.
        Assert.Equal("hello", vm.Message.Value);
    }
}
