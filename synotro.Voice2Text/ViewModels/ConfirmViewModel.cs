/*
 * Drives the editor for the first target transcription file: it shows that file's lines, lets the
 * user insert and delete lines, saves them back, and plays audio ranges. TargetTextFiles mirrors
 * the service's target list, and each addition goes to TargetTextChanged, which reloads
 * TextFileContents only when the added file is first. IsSoundPlayBusy and SliderTicks stay
 * synchronized with the sound service, and the slider position is the default start for playback.
 * The settings command saves the current lines before opening the flyout named ConfirmSettings.
 * The constructor and OnNavigatedTo refresh the recent list and ask for the latest file, so the
 * editor has content on first display.
 */
using Prism.Commands;
using Prism.Logging;
using Prism.Mvvm;
using Reactive.Bindings;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Prism.Regions;
using synotro.Voice2Text.Contracts.Services;
using synotro.Voice2Text.Core.Contracts.Services;
using synotro.Voice2Text.Models;
using synotro.Voice2Text.Properties;
using synotro.Voice2Text;
using Reactive.Bindings.Extensions;
using System.Reactive.Linq;
using System.Linq;
using synotro.Voice2Text.Helpers;

namespace synotro.Voice2Text.ViewModels;

public class ConfirmViewModel : BindableBase, INavigationAware
{
    private ILoggerFacade _logger;
    private readonly IApplicationConfigService _applicationConfigService;
    private readonly IApplicationInfoService _applicationInfoService;
    private readonly IApplicationCommands _applicationCommands;

    private CompositeCommand ShowFlyout;

    public DelegateCommand NotificationCommand { get; private set; }
    public DelegateCommand SettingsCommand { get; private set; }

    private ICommand _playCommand;
    /// <summary>
    /// Each command is created on first access and then reused.
    /// </summary>
    public ICommand PlayCommand => _playCommand ?? (_playCommand = new DelegateCommand<object>(PlayAction));

    private ICommand _playStopCommand;
    public ICommand PlayStopCommand => _playStopCommand ?? (_playStopCommand = new DelegateCommand<object>(PlayStopAction));

    private ICommand _insertCommand;
    public ICommand InsertCommand => _insertCommand ?? (_insertCommand = new DelegateCommand<object>(InsertAction));

    private ICommand _deleteCommand;
    public ICommand DeleteCommand => _deleteCommand ?? (_deleteCommand = new DelegateCommand<object>(DeleteAction));
    
    public DelegateCommand SaveCommand { get; private set; }

    private readonly IRecordFileService _recordFileService;
    private readonly ISoundService _soundService;

    /// <summary>
    /// Two-way synchronized with the sound service's IsPlayingBusy value.
    /// </summary>
    public ReactiveProperty<bool> IsSoundPlayBusy { get; set; }

    public ReadOnlyReactiveCollection<RecordFileInfo> TargetTextFiles { get; set; }

    public ReactiveCollection<TextFileInfo> TextFileContents { get; set; } 
    
    /// <summary>
    /// Mirrors the playback position and serves as the start point when a whole file is played.
    /// </summary>
    public ReactiveProperty<double> SliderTicks { get; set; }
    /// <summary>
    /// Holds the TotalSeconds of the file most recently loaded into the editor.
    /// </summary>
    public ReactiveProperty<double> SliderValue { get; set; }
    #region constructer

    public ConfirmViewModel(
        ILoggerFacade logger,
        IApplicationConfigService applicationConfigService,
        IApplicationInfoService applicationInfoService,
        IApplicationCommands applicationCommands,
        IRecordFileService recordFileService,
        ISoundService soundService,
        ISpeechRecognizeService speechRecognizeService
        )
    {
        _logger = logger;
        _applicationConfigService = applicationConfigService;
        _applicationInfoService = applicationInfoService;
        _applicationCommands = applicationCommands;

        ShowFlyout = _applicationCommands.ShowFlyoutCommand;

        _recordFileService = recordFileService;
        _soundService = soundService;

        // ToReactivePropertyAsSynchronized keeps both sides in step: service changes update this
        // property, and writes here go back to the service's Value.
        IsSoundPlayBusy = _soundService.IsPlayingBusy
                            .ToReactivePropertyAsSynchronized(x => x.Value);

        // サウンド 再生中位置 <= Value
        SliderTicks = _soundService.CurrentTrackPosition
                                .ToReactivePropertyAsSynchronized(x => x.Value);

        // ターゲットファイルリストの作成
        TargetTextFiles = _recordFileService.TargetTextFiles
                                            .ToReadOnlyReactiveCollection(x => x);

        // Only additions are observed; the first file added to the service's target list reloads
        // the editor with that file's lines.
        TargetTextFiles.ObserveAddChanged()
                       .Subscribe(x => TargetTextChanged(x));

        TextFileContents = new ReactiveCollection<TextFileInfo>();

        SliderValue = new ReactiveProperty<double>(0);

        #region  CommandUIのハンドル

        NotificationCommand = new DelegateCommand(NotificationAction, () => true);
        SettingsCommand = new DelegateCommand(SettingsAction, () => true);
        SaveCommand = new DelegateCommand(SaveAction, () => true);

        #endregion

        // ソフト起動時はすでにQueueは更新されているので
        // こんなコードが必要だが
        _recordFileService.RecentTextFilesUpdate();

        // This runs after the add subscription is in place, so if this call puts a file into the
        // service's target list, its lines load into the editor.
        _recordFileService.LatestTextFileToTargetFile();
    }


    #endregion

    private void SaveAction()
    {
        // With no target file there is nowhere to write, so the user gets the msgSelectFiles
        // notification instead.
        if (_recordFileService.TargetTextFiles.Count == 0)
        {
            _applicationInfoService.SetMessage(Resources.msgSelectFiles);
            _applicationCommands.ShowFlyoutCommand.Execute("Notification");

            return;
        }

        // Writes every current line, including inserted and edited ones, to the text path of the
        // first target.
        _recordFileService.SaveTextFile(TargetTextFiles[0].RelationFile.Value, TextFileContents.ToList());
    }

    private void TargetTextChanged(RecordFileInfo item)
    {
        _logger.Log("".AddCallerInfo(), Category.Debug, Priority.None);

        // Save and play use the first target file, so only its lines are shown.
        if (TargetTextFiles.IndexOf(item) != 0) return;

        var texts = _recordFileService.LoadTextFile(item.RelationFile.Value);

        // The slider range is set from the new file before its lines replace the old ones.
        SliderValue.Value = item.TotalSeconds.Value;

        // Old line objects are disposed before the list is cleared and refilled.
        TextFileContents.DisposeAll();
        TextFileContents.Clear();

        foreach (var text in texts)
        {
            TextFileContents.Add(text);
        }

    }

    // 管理用のコマンド定義部.
    public void InsertAction(object param)
    {
        // Parameters other than a TextFileInfo are ignored.
        TextFileInfo item = param as TextFileInfo;
        if (item == null) return;

        // Example: with lines at indexes 0 to 2, clicking index 2 appends an empty line, and
        // clicking index 0 inserts one at position 1; in both cases Seq takes the clicked line's
        // index, and other Seq values are left unchanged.
        int Index = TextFileContents.IndexOf(item);

        if (Index == TextFileContents.Count-1)
        {
            TextFileContents.Add(new TextFileInfo()
            {
                Selected = new ReactiveProperty<bool>(false),
                Seq = new ReactiveProperty<int>(Index),
                Start = new ReactiveProperty<string>(string.Empty),
                End = new ReactiveProperty<string>(string.Empty),
                Contents = new ReactiveProperty<string>(string.Empty),
            });
        }
        else
        {
            TextFileContents.Insert(Index + 1, new TextFileInfo()
            {
                Selected = new ReactiveProperty<bool>(false),
                Seq = new ReactiveProperty<int>(Index),
                Start = new ReactiveProperty<string>(string.Empty),
                End = new ReactiveProperty<string>(string.Empty),
                Contents = new ReactiveProperty<string>(string.Empty),
            });
        }
    }

    public void DeleteAction(object param)
    {
        TextFileInfo item = param as TextFileInfo;
        if (item == null) return;

        int Index = TextFileContents.IndexOf(item);
        TextFileContents.RemoveAt(Index);
    }

    public async void PlayAction(object param)
    {
        if (_recordFileService.TargetTextFiles.Count == 0)
        {
            _applicationInfoService.SetMessage(Resources.msgSelectFiles);
            _applicationCommands.ShowFlyoutCommand.Execute("Notification");

            return;
        }
        
        // A null parameter stops here, after the empty-target check has already notified.
        if (param == null) return;

        // Default range runs from the slider position to the end of the first target's audio; for
        // example, a total of 120 s with the slider at 30 gives start 30 and seconds 90.
        double start = SliderTicks.Value;
        double seconds = TargetTextFiles[0].TotalSeconds.Value - start;

        // A line parameter replaces that range with its own Start to End, both converted by
        // ConvertToSeconds.
        TextFileInfo item = param as TextFileInfo;
        if (item != null)
        {
            start = item.Start.Value.ConvertToSeconds();
            seconds = item.End.Value.ConvertToSeconds() - start;
        }

        // Nothing plays when the range is empty or reversed, such as the slider at the end or a
        // line whose End precedes its Start.
        if (seconds <= 0) return;

        // Audio always comes from the first target's FullPath, matching the lines shown in the
        // editor.
        await _soundService.Play(TargetTextFiles[0].FullPath.Value, start, seconds);
    }

    public void PlayStopAction(object param)
    {
        if (param == null) return;

        _soundService.PlayStop();
    }

    #region CommandFunction定義部
    private void NotificationAction()
    {
        _applicationCommands.ShowFlyoutCommand.Execute("Notification");
    }

    private void SettingsAction()
    {
        // With no usable first target, nothing is saved and the flyout is not opened.
        if (TargetTextFiles.Count() == 0 || TargetTextFiles[0] == null ) return;

        // Edits are saved first because a later addition to the target list reloads and replaces
        // TextFileContents.
        _recordFileService.SaveTextFile(TargetTextFiles[0].RelationFile.Value, TextFileContents.ToList());

        _applicationCommands.ShowFlyoutCommand.Execute("ConfirmSettings");
    }
    #endregion

    // This region consist of INavigationAware base method implement.
    // you would ommit this region if it's unnecessary.

    #region Navigation Method

    public void OnNavigatedTo(NavigationContext navigationContext)
    {
        _logger.Log("".AddCallerInfo(), Category.Debug, Priority.None);

        try
        {
            _recordFileService.RecentTextFilesUpdate();
            // The latest file is requested only while the editor is empty, so returning to this
            // view keeps the lines being edited.
            if (TextFileContents == null || TextFileContents?.Count() == 0)     // read text file only one time at first time.
            {
                _recordFileService.LatestTextFileToTargetFile();
            }
        }
        catch (Exception ex)
        {
            _logger.Log(ex.Message.AddCallerInfo(), Category.Exception, Priority.High);
        }
    }

    public bool IsNavigationTarget(NavigationContext navigationContext)
    {
        _logger.Log("".AddCallerInfo(), Category.Debug, Priority.None);

        // Returning true lets Prism reuse this instance for every navigation to the view.
        return true;
    }

    public void OnNavigatedFrom(NavigationContext navigationContext)
    {
        _logger.Log("".AddCallerInfo(), Category.Debug, Priority.None);
    }



    #endregion
}
