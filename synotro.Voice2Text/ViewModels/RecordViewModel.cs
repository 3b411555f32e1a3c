/*
 * Drives a recording page backed by the sound service. The recording and converting flags and the
 * line-out and microphone choices are two-way synchronized with that service. OnExecute checks the
 * storage folder and that at least one source is chosen. It then gets new file names for the
 * storage folder and starts recording, with the paths of unused sources blanked. OnStop stops the
 * recording and stamps RecordingTime. When the recording busy flag turns false, the line-in and
 * microphone files that exist are converted to 8000 Hz, 16-bit mono.
 */
using System;
using System.IO;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Input;
using synotro.Voice2Text.Contracts.Services;
using synotro.Voice2Text.Core.Contracts.Services;
using synotro.Voice2Text.Core.Helpers;
using synotro.Voice2Text.Properties;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;


namespace synotro.Voice2Text.ViewModels
{
    public class RecordViewModel : BindableBase
    {
        private readonly IApplicationConfigService _applicationConfigService;
        private readonly IApplicationInfoService _applicationInfoService;
        private readonly IApplicationCommands _applicationCommands;
        private readonly IRecordFileService _recordFileService;
        private readonly ISoundService _soundService;
        public ICommand LoadedCommand => _loadedCommand ?? (_loadedCommand = new DelegateCommand(OnLoaded));
        public ICommand UnloadedCommand => _unloadedCommand ?? (_unloadedCommand = new DelegateCommand(OnUnloaded));
        //  DelegateCommandはパラメーターなし，DelegateCommand<object>はパラメーターtypeはobject
        public DelegateCommand<object> OnExecuteCommand { get; private set; }
        public DelegateCommand<object> OnStopCommand { get; private set; }
        public DelegateCommand NotificationCommand { get; private set; }
        public ReactiveProperty<bool> IsBusy { get; set; }
        public ReactiveProperty<bool> IsConvertingBusy { get; set; }
        public ReactiveProperty<bool> UseLineOut { get; set; }
        public ReactiveProperty<bool> UseMicrophone { get; set; }
        private ICommand _loadedCommand;
        private ICommand _unloadedCommand;
        private bool canExecute = true;
        /// <summary>
        /// Set by OnExecute and read by soundPlayFinish after recording stops. Index 0 is the
        /// line-in file, 1 the microphone file and 2 the mixed file. While it is null, the
        /// end-of-recording conversion does nothing.
        /// </summary>
        private string[] Files;


        public RecordViewModel(IApplicationConfigService applicationConfigService,
            IApplicationInfoService applicationInfoService,
            IApplicationCommands applicationCommands,
            IRecordFileService recordFileService,
            ISoundService soundService)
        {
            _applicationConfigService = applicationConfigService;
            _applicationInfoService = applicationInfoService;
            _applicationCommands = applicationCommands;
            _recordFileService = recordFileService;
            _soundService = soundService;
            IsBusy = _soundService.IsRecordingBusy.ToReactivePropertyAsSynchronized(m => m.Value);
            // Only a false value, meaning recording is not busy, runs soundPlayFinish.
            IsBusy.Subscribe(x =>
            {
                if (x) return;
                soundPlayFinish();
            });
            IsConvertingBusy = _soundService.IsConvertingBusy.ToReactivePropertyAsSynchronized(m => m.Value);
            UseLineOut = _soundService.UseLoopBack.ToReactivePropertyAsSynchronized(m => m.Value);
            UseMicrophone = _soundService.UseMicrophone.ToReactivePropertyAsSynchronized(m => m.Value);
            NotificationCommand = new DelegateCommand(NotificationAction, () => true);
            // The parameter is ignored. canExecute alone enables the command, and OnLoaded sets
            // it.
            OnExecuteCommand = new DelegateCommand<object>(OnExecute, (object o) => canExecute);
            OnStopCommand = new DelegateCommand<object>(OnStop, (object o) => true);
        }

        /// <summary>
        /// Disables recording and shows the folder hint when "SoundsStorage" is not an existing
        /// directory. Otherwise it enables recording again.
        /// </summary>
        private void OnLoaded()
        {
	        // 録音ファイルを保存するフォルダが設定済みかのチェック
            // 未設定の場合は設定を促すメッセージとフライドアウト表示する
            // 未設定の場合は録音ボタンを無効にする。
            if (!Directory.Exists(_applicationConfigService.GetCurrentItem("SoundsStorage")))
            {
                _applicationInfoService.SetMessage(string.Format(Resources.AppInfoServiceNotEntry, Resources.SettingsPageFolderText));
                _applicationCommands.ShowFlyoutCommand.Execute("Notification");
                canExecute = false;
                OnExecuteCommand.RaiseCanExecuteChanged();
                return;
            }
            canExecute = true;
            OnExecuteCommand.RaiseCanExecuteChanged();
        }

        private void OnUnloaded()
        {
        }
        /// <summary>
        /// ◆　録音を中止
        /// 　ファイルに記録していた音声動画を終了し、保存する。
        /// </summary>
        /// <param name="obj"></param>
        private void OnStop(object obj)
        {
            _soundService.Stop();
            _recordFileService.RecordingTime = DateTime.Now;
        }

        /// <summary>
        /// ◆　録音を開始
        /// 　音声の記録を開始する。
        /// 　マイクからの音声，ライン入力からの音声を記録する。
        /// </summary>
        private void OnExecute(object obj)
        {
            if (!canExecutePlay()) { return; }
            Files = _recordFileService.CreateNewVoiceFileName(
                    _applicationConfigService.GetCurrentItem("SoundsStorage")
                    );
            // With both sources chosen, all three paths are kept.
            if (UseLineOut.Value & UseMicrophone.Value)
            {
                _soundService.Start(Files);
            }
            else if (UseLineOut.Value)
            {
                Files[1] = string.Empty;　　//　マイクからの音声記録なしに設定する。
                Files[2] = string.Empty;　　//　マイクからの音声を混ざた音声記録なしに設定する。
                _soundService.Start(Files);
            }
            else
            {
                Files[0] = string.Empty;　　//　ライン入力からの音声記録なしに設定する。
                Files[2] = string.Empty;　　//　マイクからの音声を混ざた音声記録なしに設定する。
                _soundService.Start(Files);
            }
        }
        private bool canExecutePlay()
        {
            bool result = false;

            // ―  録音ファイルを保存するフォルダが、設定済みか確認する
            if (!Directory.Exists(_applicationConfigService.GetCurrentItem("SoundsStorage")))
            {
                _applicationInfoService.SetMessage(string.Format(Resources.AppInfoServiceNotEntry, Resources.SettingsPageFolderText));
                _applicationCommands.ShowFlyoutCommand.Execute("Notification");
                return result;
            }
            // With both choices off, recording is refused with the msgMustCheck message.
            if (!UseLineOut.Value & !UseMicrophone.Value)
            {
                _applicationInfoService.SetMessage(Resources.msgMustCheck);
                _applicationCommands.ShowFlyoutCommand.Execute("Notification");
                return result;
            }
            return true;
        }

        /// <summary>
        /// ◆　録音を終了
        ///　　変換を行う。
        /// </summary>
        private async void soundPlayFinish()
        {
            if (Files == null) { return; }
            // The target format passed to ConvertWavFormat is 8000 samples per second, 16 bits per
            // sample and one channel.
            int sampleRate = 8000;
            int sampleBits = 16;
            int channels = 1;   // モノラルに変換する
            if (!string.IsNullOrWhiteSpace(Files[0]) & File.Exists(Files[0]))
            {
                await _soundService.ConvertWavFormat(Files[0], sampleRate, sampleBits, channels);
            }
            if (!string.IsNullOrWhiteSpace(Files[1]) & File.Exists(Files[1]))
            {
                await _soundService.ConvertWavFormat(Files[1], sampleRate, sampleBits, channels);
            }
            // The info message is cleared only after both awaited conversions have finished.
            _applicationInfoService.SetMessage("");
        }

        /// <summary>
        /// Always returns true. This class does not declare INavigationAware.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }
        private void NotificationAction()
        {
            _applicationCommands.ShowFlyoutCommand.Execute("Notification");
        }
    }
}
