using System.Windows;
using synotro.CommonDialogService.Contracts;
using synotro.CommonDialogService.Services;
using synotro.Voice2Text.Contracts.Services;
using synotro.Voice2Text.Core.Contracts.Services;
using synotro.Voice2Text.Core.Services;
using synotro.Voice2Text.Models;
using synotro.Voice2Text.Services;
using synotro.Voice2Text.Views;
using Prism.Ioc;
using Prism.Logging;
using Prism.Regions;
using Prism.Unity;

namespace synotro.Voice2Text
{
    public partial class App : PrismApplication
    {
        protected override Window CreateShell()
        {
            // 保存したプロパティは、何かがプロパティを書き込む前に復元する
            Container.Resolve<IPersistAndRestoreService>().RestoreData();
            // Runs after RestoreData, so the theme step sees the restored properties.
            Container.Resolve<IThemeSelectorService>().InitializeTheme();

            // フライアウトの ViewModel がコンストラクタで RecentFilesUpdate を呼ぶので、シェルより先に設定する
            var recordFileService = Container.Resolve<IRecordFileService>();
            recordFileService.Logger = Container.Resolve<ILoggerFacade>();
            // The recording root comes from the "SoundsStorage" configuration item.
            recordFileService.RootFolder = Container.Resolve<IApplicationConfigService>().GetCurrentItem("SoundsStorage");

            return Container.Resolve<ShellWindow>();
        }

        protected override void OnInitialized()
        {
            base.OnInitialized();
            // "Record" must match a name registered in RegisterTypes.
            Container.Resolve<IRegionManager>().Regions["MainRegion"].NavigationService.RequestNavigate("Record");
        }

        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // Singletons share one recorder, one player and one recognizer across all views.
            containerRegistry.RegisterSingleton<ISoundService, SoundServiceWithNAudio>();
            containerRegistry.RegisterSingleton<ISpeechRecognizeService, SpeechRecognizeServiceWithAzure>();
            containerRegistry.RegisterSingleton<IRecordFileService, RecordFileService>();
            containerRegistry.RegisterSingleton<IApplicationInfoService, ApplicationInfoService>();
            containerRegistry.RegisterSingleton<IApplicationConfigService, ApplicationConfigService>();
            containerRegistry.RegisterSingleton<IApplicationCommands, ApplicationCommandsProxy>();
            containerRegistry.RegisterSingleton<IPersistAndRestoreService, PersistAndRestoreService>();
            containerRegistry.RegisterSingleton<IThemeSelectorService, ThemeSelectorService>();
            containerRegistry.RegisterSingleton<IFileService, FileService>();
            containerRegistry.RegisterSingleton<ICommonDialogService, CommonFileDialogServiceWithWindowsAPICodePack>();
            // Names the configuration folder and the properties file used for saving and
            // restoring.
            containerRegistry.RegisterInstance(new AppConfig
            {
                ConfigurationsFolder = "synotro.Voice2Text",
                AppPropertiesFileName = "AppProperties.json",
            });

            // These names are the navigation targets. RequestNavigate and CanNavigate compare
            // against them as plain strings.
            containerRegistry.RegisterForNavigation<RecordView>("Record");
            containerRegistry.RegisterForNavigation<RecognizeView>("Recognize");
            containerRegistry.RegisterForNavigation<ConfirmView>("Confirm");
            containerRegistry.RegisterForNavigation<SettingsView>("Settings");
            containerRegistry.RegisterForNavigation<HelpView>("Help");
        }

        protected override void OnExit(ExitEventArgs e)
        {
            // Properties are saved before base shutdown runs.
            Container.Resolve<IPersistAndRestoreService>().PersistData();
            base.OnExit(e);
        }
    }
}
