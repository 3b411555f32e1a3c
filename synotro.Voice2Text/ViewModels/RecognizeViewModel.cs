/*
 * Connects a recognition page to the speech recognition and sound services. Busy flags, the
 * recognized word and sentence, the cancel flag and the language are two-way synchronized with the
 * services' reactive values. Playing and recognizing first check the storage folder, the target
 * files, the selected file and, for recognition, the configured key and region. A failed check
 * writes a message to the application info service and opens the "Notification" flyout.
 * Recognition gets one output path per target file and is then started. When the service's busy
 * flag drops to false, recognizeFinish reports the outcome and merges several result files into
 * one when there are more than one.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using synotro.Voice2Text.Contracts.Services;
using synotro.Voice2Text.Core.Contracts.Services;
using synotro.Voice2Text.Core.Helpers;
using synotro.Voice2Text.Models;
using synotro.Voice2Text.Properties;
using Prism.Commands;
using Prism.Logging;
using Prism.Mvvm;
using Prism.Regions;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;

namespace synotro.Voice2Text.ViewModels
{
    public class RecognizeViewModel : BindableBase, INavigationAware
    {
        /// <summary>
        /// skipOver and take are only ever passed as the second and third arguments of
        /// _soundService.Play. Nothing in this class changes them.
        /// </summary>
        private double skipOver = 0.0;
        private double take = 10.0;
        private ILoggerFacade _logger;
        private readonly IApplicationConfigService _applicationConfigService;
        private readonly IApplicationInfoService _applicationInfoService;
        private readonly IApplicationCommands _applicationCommands;
        /// <summary>
        /// Holds the same composite command as _applicationCommands.ShowFlyoutCommand, taken in the
        /// constructor. Some methods call it through this field and others through the service,
        /// with the same effect.
        /// </summary>
        Prism.Commands.CompositeCommand ShowFlyout;
        private readonly IRecordFileService _recordFileService;
        private readonly ISoundService _soundService;
        private readonly ISpeechRecognizeService _speechRecognizeService;
        public ICommand LoadedCommand => _loadedCommand ?? (_loadedCommand = new DelegateCommand(OnLoaded));
        public ICommand UnloadedCommand => _unloadedCommand ?? (_unloadedCommand = new DelegateCommand(OnUnloaded));
        public DelegateCommand ExecuteCommand { get; private set; }
        public DelegateCommand CancelCommand { get; private set; }
        public DelegateCommand PlayCommand { get; private set; }
        public DelegateCommand NotificationCommand { get; private set; }
        public ReactiveCommand ListBoxSelectionChangedCommand { get; }
        public ReactiveProperty<bool> CancelRecognition { get; set; }
        public ReactiveProperty<bool> IsSoundPlayBusy { get; set; }
        public ReactiveProperty<bool> IsRecognizeBusy { get; set; }
        public ReactiveProperty<bool> IsRecognizeConnecting { get; set; }
        public ReactiveProperty<string> CurrentWord { get; set; }
        public ReactiveProperty<string> Sentence { get; set; }
        public ReactiveProperty<string> SubscriptionKey { get; set; }
        public ReactiveProperty<string> Region { get; set; }
        public ReactiveProperty<string> RecognitionLanguage { get; set; }
        public ReadOnlyReactiveCollection<RecordFileInfo> TargetFiles { get; set; }
        public ReactiveCollection<string> ResultFiles { get; set; }
        public ReactiveProperty<string> ResultFile { get; set; }
        public ReactiveProperty<RecordFileInfo> SelectedItem { get; set; }
        public ReactiveCollection<RecordFileInfo> RecentFiles { get; }
        public ReactiveCollection<KeyValuePair<string, string>> LanguageList { get; }
        private ICommand _loadedCommand;
        private ICommand _unloadedCommand;
        /// <summary>
        /// Backs the can-execute check of ExecuteCommand. OnLoaded sets it and then raises
        /// RaiseCanExecuteChanged, so bound controls query it again.
        /// </summary>
        private bool canExecute = true;

        // ViewModelのコンストラクタ
        public RecognizeViewModel(
            ILoggerFacade logger,
            IApplicationConfigService applicationConfigService,
            IApplicationInfoService applicationInfoService,
            IApplicationCommands applicationCommands,
            IRecordFileService recordFileService,
            ISoundService soundService,
            ISpeechRecognizeService speechRecognizeService)
        {
            _logger = logger;

            _applicationConfigService = applicationConfigService;
            _applicationInfoService = applicationInfoService;
            _applicationCommands = applicationCommands;
            ShowFlyout = _applicationCommands.ShowFlyoutCommand;
            _recordFileService = recordFileService;
            _soundService = soundService;
            _speechRecognizeService = speechRecognizeService;
            SubscriptionKey = new ReactiveProperty<string>(string.Empty);
            Region = new ReactiveProperty<string>(string.Empty);
            ResultFiles = new ReactiveCollection<string>();
            ResultFile = new ReactiveProperty<string>(string.Empty);
            SelectedItem = new ReactiveProperty<RecordFileInfo>();
            // Two-way synchronized with the sound service's IsPlayingBusy.Value. The subscription
            // ignores true values, so soundPlayFinish runs only when the flag is false, such as
            // when playing ends.
            IsSoundPlayBusy = _soundService.IsPlayingBusy.ToReactivePropertyAsSynchronized(m => m.Value);
            IsSoundPlayBusy.Subscribe(x =>
            {
                if (x) return;
                soundPlayFinish();
            });
            // Writing CancelRecognition here also writes the service's CancelRecognition.Value.
            // recognizeFinish reads it to skip reporting after a cancel.
            CancelRecognition = _speechRecognizeService.CancelRecognition.ToReactivePropertyAsSynchronized(m => m.Value);
            IsRecognizeBusy = _speechRecognizeService.IsBusy.ToReactivePropertyAsSynchronized(m => m.Value);
            // When the service reports busy as false, recognizeFinish runs and publishes the
            // result or the error reason.
            IsRecognizeBusy.Subscribe(x =>
            {
                if (x) return;
                recognizeFinish();
            });
            IsRecognizeConnecting = _speechRecognizeService.IsConnecting.ToReactivePropertyAsSynchronized(m => m.Value);
            CurrentWord = _speechRecognizeService.CurrentWord.ToReactivePropertyAsSynchronized(m => m.Value);
            Sentence = _speechRecognizeService.Sentence.ToReactivePropertyAsSynchronized(m => m.Value);
            RecognitionLanguage = _speechRecognizeService.RecognitionLanguage.ToReactivePropertyAsSynchronized(m => m.Value);
            PlayCommand = new DelegateCommand(PlayAction, () => true);
            NotificationCommand = new DelegateCommand(NotificationAction, () => true);
            ExecuteCommand = new DelegateCommand(ExecuteAction, () => canExecute);
            CancelCommand = new DelegateCommand(CancelAction, () => true);
            LanguageList = new ReactiveCollection<KeyValuePair<string, string>>();
            // The supported languages are copied into LanguageList once, here in the constructor.
            foreach (KeyValuePair<string, string> lang in _speechRecognizeService.SupportLanguages) 
            { 
                LanguageList.Add(lang); 
            }
            // The identity selector keeps the same RecordFileInfo objects as the service's
            // TargetFiles, so a Selected flag set here is set on the service's items too.
            TargetFiles = _recordFileService.TargetFiles.ToReadOnlyReactiveCollection(x => x);
            if (TargetFiles != null && TargetFiles.Count > 0)
            {
                // If there is at least one target file, the first one starts out selected.
                TargetFiles[0].Selected.Value = true;
            }
        }

        /// <summary>
        /// Runs through LoadedCommand. A blank key or a blank region turns ExecuteCommand off and
        /// shows the settings hint. Otherwise ExecuteCommand is turned back on, which covers a
        /// return to this page after the settings were filled in.
        /// </summary>
        private void OnLoaded()
        {
            // APIのキーを設定に登録済みかどうか確認
            // 未設定の場合は設定を促すメッセージを表示
            // 未設定の場合は認識ボタンを無効にする。
            string key = _applicationConfigService.GetCurrentItem("AzureKey");
            string region = _applicationConfigService.GetCurrentItem("AzureEndpointPlace");
            // The single | evaluates both checks, so either blank value alone is enough to fail.
            if (string.IsNullOrWhiteSpace(key) | string.IsNullOrWhiteSpace(region))
            {
                _applicationInfoService.SetMessage(string.Format(Resources.AppInfoServiceNotEntry, Resources.SettingsPageAzureText));
                _applicationCommands.ShowFlyoutCommand.Execute("Notification");
                canExecute = false;
                ExecuteCommand.RaiseCanExecuteChanged();
                return; 
            }
            canExecute = true;
            ExecuteCommand.RaiseCanExecuteChanged();
        }

        private void OnUnloaded()
        {
        }

        /// <summary>
        /// Plays the selected file only after canExecutePlay passes, which guarantees
        /// SelectedItem.Value and its FullPath are set and the file exists.
        /// </summary>
        private async void PlayAction()
        {
            if (!canExecutePlay()) { return; }
     
            await _soundService.Play(SelectedItem.Value.FullPath.Value, skipOver, take);
        }

        /// <summary>
        /// Checks run in this order: the storage folder exists, target files are present, a
        /// selection is made, its path is not blank, and the file exists. The first failure returns
        /// false. Every failure except a null selection also shows a message.
        /// </summary>
        private bool canExecutePlay()
        {
            bool result = false;

            // ―  録画ファイルを保存するフォルダが、設定済みか確認する
            if (!Directory.Exists(_applicationConfigService.GetCurrentItem("SoundsStorage")))
            {
                _applicationInfoService.SetMessage(string.Format(Resources.AppInfoServiceNotEntry, Resources.SettingsPageFolderText));
                _applicationCommands.ShowFlyoutCommand.Execute("Notification");
                return result;
            }
            if (_recordFileService.TargetFiles.Count == 0)
            {
                _applicationInfoService.SetMessage(Resources.msgSelectFiles);
                _applicationCommands.ShowFlyoutCommand.Execute("Notification");
                return result;
            }
            // A missing selection returns false without any message or flyout.
            if (SelectedItem == null || SelectedItem.Value == null) { return result; }
            string fullpath = SelectedItem.Value.FullPath?.Value;
            if (string.IsNullOrWhiteSpace(fullpath))
            {
                _applicationInfoService.SetMessage(Resources.msgSelectFiles);
                _applicationCommands.ShowFlyoutCommand.Execute("Notification");
                return result;
            }
            if (!File.Exists(fullpath))
            {
                _applicationInfoService.SetMessage(Resources.msgFileNotExists);
                _applicationCommands.ShowFlyoutCommand.Execute("Notification");
                return result;
            }
            return true;
        }
        /// <summary>
        ///  ◆　リストボックスに登録されているファイルから音声認識する
        /// </summary>
        private async void ExecuteAction()
        {
            // Checks the same playback preconditions as PlayAction, then the Azure settings. It
            // then queues every target file with its result path in the speech service and starts
            // recognition. Results are handled later in recognizeFinish, not here.
            _logger.Log("".AddCallerInfo(), Category.Debug, Priority.None);
            try
            {
                // ―  録画ファイルを保存するフォルダが、設定済みか確認する
                if (!canExecutePlay()) { return; }
                // ―  APIキーが、設定済みか確認する
                if (!canExecuteRecognize()) { return; }
 
                //  ―  APIキー，エンドポイント情報を設定する
                _speechRecognizeService.SubscriptionKey.Value = _applicationConfigService.GetCurrentItem("AzureKey");
                _speechRecognizeService.Region.Value = _applicationConfigService.GetCurrentItem("AzureEndpointPlace");
                // A single timestamp is taken for the whole run, so every result file from one run
                // shares the same suffix.
                DateTime now = DateTime.Now;

                // Only this view model's ResultFiles list is cleared here. The service's
                // TargetFiles and ResultFiles only receive Add calls in this method.
                ResultFiles.Clear();
                foreach (var file in _recordFileService.TargetFiles)
                {
                    _speechRecognizeService.TargetFiles.Add(file.FullPath.Value);
                    string dir = Path.GetDirectoryName(file.FullPath.Value);
                    string filenamePart = Path.GetFileNameWithoutExtension (file.FullPath.Value);
                    // The result goes next to the source file. For example, a file "a.wav" in some
                    // folder gives "a-<yyyyMMddHHmmss>.txt" in that folder, built with a literal
                    // backslash separator.
                    string resultFileName = $@"{dir}\{filenamePart}-{now:yyyyMMddHHmmss}.txt";
                    ResultFiles.Add(resultFileName);
                    _speechRecognizeService.ResultFiles.Add(resultFileName);
                }
                // A false result from Start shows the service's ErrorReason at once. A true result
                // leaves reporting to recognizeFinish.
                if (!await _speechRecognizeService.Start())
                {
                    _applicationInfoService.SetMessage(_speechRecognizeService.ErrorReason.Value);
                    ShowFlyout.Execute("Notification");
                }
            }
            catch (Exception e)
            {
                // Any exception from the checks, the setup or Start is logged, and the method
                // returns normally.
                _logger.Log(e.Message.AddCallerInfo(), Category.Exception, Priority.High);
            }
        }
        /// <summary>
        /// Returns false, with a hint and the flyout, when either the "AzureKey" or the
        /// "AzureEndpointPlace" configuration item is blank.
        /// </summary>
        private bool canExecuteRecognize()
        {
            bool result = false;

            string key = _applicationConfigService.GetCurrentItem("AzureKey");
            string region = _applicationConfigService.GetCurrentItem("AzureEndpointPlace");
            if (string.IsNullOrWhiteSpace(key) | string.IsNullOrWhiteSpace(region))
            {
                _applicationInfoService.SetMessage(string.Format(Resources.AppInfoServiceNotEntry, Resources.SettingsPageAzureText));
                ShowFlyout.Execute("Notification");
                return result;
            }
            return true;
        }

        /// <summary>
        /// Asks the service to cancel. Any exception is logged instead of being thrown.
        /// </summary>
        private void CancelAction()
        {
            _logger.Log("".AddCallerInfo(), Category.Debug, Priority.None);
            try
            {
                _speechRecognizeService.Cancel();
            }
            catch (Exception e)
            {
                _logger.Log(e.Message.AddCallerInfo(), Category.Exception, Priority.High);
            }
        }
        private void NotificationAction()
        {
            _applicationCommands.ShowFlyoutCommand.Execute("Notification");
        }
        /// <summary>
        /// Handles the end of playback. With no selected file it does nothing. If the sound service
        /// has no ErrorReason, the info message is cleared. Otherwise the reason is shown in the
        /// flyout.
        /// </summary>
        private void soundPlayFinish()
        {
            if (SelectedItem.Value == null || SelectedItem.Value.FullPath.Value == null) { return; }
            if (string.IsNullOrWhiteSpace(_soundService.ErrorReason))
            {
                _applicationInfoService.SetMessage("");
                return;
            }
            _applicationInfoService.SetMessage(_soundService.ErrorReason);
            ShowFlyout.Execute("Notification");
        }

        /// <summary>
        /// Handles the busy-to-idle change in a fixed order. A failure shows the ErrorReason. A
        /// cancel or an empty ResultFiles ends silently. Otherwise the single result path, or the
        /// merged one, becomes ResultFile, RecognizeTime is stamped and the path is reported.
        /// </summary>
        private void recognizeFinish()
        {
            if (!_speechRecognizeService.Success.Value)
            {
                _applicationInfoService.SetMessage(_speechRecognizeService.ErrorReason.Value);
                ShowFlyout.Execute("Notification");
                return;
            }
            if (CancelRecognition.Value) { return; }
            if (ResultFiles.Count == 0) { return; }
            if (ResultFiles.Count == 1)
            {
                ResultFile.Value = ResultFiles[0];
            }
            else
            {
                // ResultFiles is copied into an array for MergeFiles. For example, with two result
                // files, src holds both paths in list order, and the path that MergeFiles returns
                // becomes ResultFile.
                string[] src = new string[ResultFiles.Count];
                int i = 0;
                foreach (string file in ResultFiles)
                {
                    src[i] = file; i++;
                }
                ResultFile.Value = _recordFileService.MergeFiles(src);
            }
            _recordFileService.RecognizeTime = DateTime.Now;
            _applicationInfoService.SetMessage(string.Format(Resources.msgResultFileIs, ResultFile.Value));
            ShowFlyout.Execute("Notification");
        }
        /// <summary>
        /// Refreshes the recent files each time this page is navigated to. A failure is logged and
        /// does not stop the navigation.
        /// </summary>
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            _logger.Log("".AddCallerInfo(), Category.Debug, Priority.None);
            try
            {
                _recordFileService.RecentFilesUpdate();
            }
            catch (Exception e)
            {
                _logger.Log(e.Message.AddCallerInfo(), Category.Exception, Priority.High);
            }
        }
        /// <summary>
        /// Returning true lets Prism reuse this instance for every navigation to the page instead
        /// of creating a new one.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            _logger.Log("".AddCallerInfo(), Category.Debug, Priority.None);
            return true;
        }
        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            _logger.Log("".AddCallerInfo(), Category.Debug, Priority.None);
        }
    }
}
