/*
 * Backs the panel that chooses which transcription files the service treats as targets: the latest
 * file, checked history entries, or a specific audio and text pair. The three
 * ReactiveProperty<bool> options each subscribe to OnConfirmTargetTypeChanged, which passes the
 * chosen mode to IRecordFileService. The constructor refreshes the service's recent list, copies
 * it into RecentTextFiles, and records the root folder and the current time as baselines. When the
 * panel opens, OnIsOpenChanged compares those baselines with the service to decide whether to
 * reload the list and reset to Latest. The two Reference commands fill SpecificFile's paths
 * through a file dialog and switch to Specific once both files exist.
 */
using Prism.Commands;
using Prism.Logging;
using Prism.Mvvm;
using Reactive.Bindings;
using System;
using System.ComponentModel;
using System.Linq;
using System.IO;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using Prism.Regions;
using synotro.Voice2Text.Contracts.Services;
using synotro.Voice2Text.Core.Contracts.Services;
using synotro.Voice2Text.Helpers;
using synotro.Voice2Text.Models;
using synotro.Voice2Text.Properties;
using synotro.CommonDialogService.Contracts;
using synotro.CommonDialogService.Services.ApiPack;

namespace synotro.Voice2Text.ViewModels;

public class ConfirmSettingsViewModel : BindableBase
{
    private ILoggerFacade _logger;
    private readonly IApplicationConfigService _applicationConfigService;
    private readonly IRecordFileService _recordFileService;
    private readonly ICommonDialogService _commonDialogService;

    // IsOpen
    public DelegateCommand<object> IsOpenChangedCommand { get; private set; }

    /// <summary>
    /// Baseline compared with the service's RecognizeTime when the panel opens; it starts at
    /// construction time, so only recognitions finishing later trigger a reload.
    /// </summary>
    DateTime RecognizingTime;

    public DelegateCommand<object> OnExecuteCommand { get; private set; }

    public DelegateCommand<object> ListBoxSelectionChangedCommand { get; private set; }
    public DelegateCommand ReferenceCommand { get; private set; }
    public DelegateCommand ReferenceTextCommand { get; private set; }

    /// <summary>
    /// Each entry's Selected flag is what History mode reads when building the target set.
    /// </summary>
    public ReactiveCollection<RecordFileInfo> RecentTextFiles { get; set; } = new ReactiveCollection<RecordFileInfo>();
    public ReactiveProperty<bool> IsLatest { get; set; } = new ReactiveProperty<bool>(true);
    public ReactiveProperty<bool> IsHistory { get; set; } = new ReactiveProperty<bool>(false);
    public ReactiveProperty<bool> IsSpecific { get; set; } = new ReactiveProperty<bool>(false);
    public ReactiveProperty<RecordFileInfo> SpecificFile { get; set; } = new ReactiveProperty<RecordFileInfo>();

    /// <summary>
    /// Last root folder seen, compared on each open to detect a folder switch.
    /// </summary>
    private string RootFolderOld = "";

    public ConfirmSettingsViewModel(
        ILoggerFacade logger,
        IApplicationConfigService applicationConfigService,
        IRecordFileService recordFileService,
        ICommonDialogService commonDialogService
        )
    {
        _logger = logger;
        _applicationConfigService = applicationConfigService;
        _recordFileService = recordFileService;
        _commonDialogService = commonDialogService;

        // Every reactive member starts with an empty value so later code can read .Value without
        // null checks; File.Exists on an empty path is false, so Specific stays inactive until
        // both files are chosen.
        SpecificFile = new(new RecordFileInfo()
        {
            Selected = new(false),
            FullPath = new(string.Empty),
            DisplayName = new(string.Empty),
            FileType = new(string.Empty),
            Description = new(string.Empty),
            Duration = new(string.Empty),
            TotalSeconds = new(0),
            RelationFile = new(string.Empty),
        });

        _recordFileService.RecentTextFilesUpdate();

        // ReactiveProperty raises its current value on subscribe by default, so IsLatest, which
        // starts true, applies the latest file as target right here.
        IsLatest.Subscribe(x => { OnConfirmTargetTypeChanged(x, TargetType.Latest); });
        IsHistory.Subscribe(x => { OnConfirmTargetTypeChanged(x, TargetType.History); });
        IsSpecific.Subscribe(x => { OnConfirmTargetTypeChanged(x, TargetType.Specific); });

        IsOpenChangedCommand = new DelegateCommand<object>(OnIsOpenChanged, o => true);
        ReferenceCommand = new DelegateCommand(OnReference, () => true);
        ReferenceTextCommand = new DelegateCommand(OnReferenceText, () => true);
        ListBoxSelectionChangedCommand = new DelegateCommand<object>(OnListBoxSelectionChanged, o => true);

        RootFolderOld = _recordFileService.RootFolder;

        RecognizingTime = DateTime.Now;

        recentTextFilesListBoxUpdate();
    }

    // ラジオボタンが変化
    private void OnConfirmTargetTypeChanged(bool check, TargetType checkedtype)
    {
        // Switching options also raises false on the flag being turned off; only the flag becoming
        // true acts.
        if (check == false) return;

        _logger.Log(checkedtype.ToString().AddCallerInfo(), Category.Debug, Priority.None);
        switch (checkedtype)
        {
            case TargetType.Latest:
                _recordFileService.LatestTextFileToTargetFile();
                break;
            case TargetType.History:

                // Where is deferred, so each entry's Selected value is read when the service
                // enumerates the sequence.
                var hists = RecentTextFiles.Where(x => x.Selected.Value == true);
                _recordFileService.HistoryTextFilesToTargetFiles(hists);
                break;
            case TargetType.Specific:

                // The pair is applied only when both the audio path and the text path exist;
                // otherwise the target files are left as they were.
                if (File.Exists(SpecificFile.Value.FullPath.Value) & File.Exists(SpecificFile.Value.RelationFile.Value))
                {
                    // CHECKボックスにチェックを入れる
                    SpecificFile.Value.Selected = new ReactiveProperty<bool>(true);
                    // Setting the value it already holds raises no new notification, so this does
                    // not re-enter the handler.
                    IsSpecific.Value = true;

                    _recordFileService.SpecificTextFileToTargetFiles(SpecificFile.Value);
                }
                break;
            default:
                break;
        }
    }

    // IsOpen が変化
    private void OnIsOpenChanged(object obj)
    {
        _logger.Log("".AddCallerInfo(), Category.Debug, Priority.None);

        try
        {
            // A non-bool argument throws InvalidCastException, which the catch below logs.
            if ((bool)obj == false) return;     // IsOpen = false

            // 更新内容チェック
            string fullpath = RecentTextFiles.FirstOrDefault()?.FullPath?.Value;
            string relationpath = RecentTextFiles.FirstOrDefault()?.RelationFile?.Value;

            bool isNewData = false;

            // A changed root folder means the recent list belongs to another folder and must be
            // rebuilt.
            if (RootFolderOld != _recordFileService.RootFolder)
            {
                isNewData = true;
                RootFolderOld = _recordFileService.RootFolder;
            }

            // A recognition finished after the last baseline, so newer text files may exist.
            if (RecognizingTime < _recordFileService.RecognizeTime)
            {
                isNewData = true;
                RecognizingTime = _recordFileService.RecognizeTime;
            }

            if (isNewData)
            {
                recentTextFilesListBoxUpdate();
                // After a reload the view resets to the newest file.
                IsLatest.Value = true;
            }

            // ソフトで変化があった場合の調整
            if (_recordFileService.FindTarget(fullpath, relationpath) == "H")
            {
                // This runs after any reset to Latest, so an "H" result for the previously first
                // entry overrides it and selects History.
                IsHistory.Value = true;
            }
        }
        catch(Exception ex)
        {
            _logger.Log(ex.Message.AddCallerInfo(), Category.Exception, Priority.High);
        }
    }

    private void OnListBoxSelectionChanged(object obj)
    {
        try
        {
            // Unchecking every entry sends an empty set to the service only in History mode and
            // leaves the radio choice unchanged.
            IEnumerable<RecordFileInfo> histories = RecentTextFiles.Where(x => x.Selected.Value == true);

            // Any checked entry switches to History, whose handler sends the selection to the
            // service; the next line then sends it again.
            if (histories.Count() != 0) IsHistory.Value = true;

            if (IsHistory.Value) _recordFileService.HistoryTextFilesToTargetFiles(histories);
        }
        catch (Exception ex)
        {
            _logger.Log(ex.Message.AddCallerInfo(), Category.Exception, Priority.High);
        }

    }

    // Specificの音声ファイルを参照
    private void OnReference()
    {
        var dialogSettings = new ApiPackOpenFileDialogSettings();
        dialogSettings.Filter = "wave files (*.wav)|*.wav|All files (*.*)|*.*";
        // FilterIndex is 1-based, so the wave filter is preselected.
        dialogSettings.FilterIndex = 1;

        bool? result = _commonDialogService.ShowDialog(dialogSettings);

        if (result == true)
        {
            // Only the audio path is stored here; Specific is applied only if the text path
            // already points to an existing file, otherwise OnReferenceText completes the pair.
            SpecificFile.Value.FullPath.Value = dialogSettings.FileName;

            if (File.Exists(SpecificFile.Value.RelationFile.Value))
            {
                // CHECKボックスにチェックを入れる
                SpecificFile.Value.Selected = new ReactiveProperty<bool>(true);
                // If Specific is already on, setting true raises nothing, so the explicit call
                // below is what pushes the new pair to the service.
                IsSpecific.Value = true;

                _recordFileService.SpecificTextFileToTargetFiles(SpecificFile.Value);
            }
        }
    }

    // Specificのテキストファイルを参照
    private void OnReferenceText()
    {
        var dialogSettings = new ApiPackOpenFileDialogSettings();
        dialogSettings.Filter = "text files (*.txt)|*.txt|All files (*.*)|*.*";
        dialogSettings.FilterIndex = 1;

        bool? result = _commonDialogService.ShowDialog(dialogSettings);

        if (result == true)
        {
            // Mirror of OnReference: the text path is stored and the pair is applied only once the
            // audio file exists.
            SpecificFile.Value.RelationFile.Value = dialogSettings.FileName;

            if (File.Exists(SpecificFile.Value.FullPath.Value))
            {
                // CHECKボックスにチェックを入れる
                SpecificFile.Value.Selected = new ReactiveProperty<bool>(true);
                IsSpecific.Value = true;

                _recordFileService.SpecificTextFileToTargetFiles(SpecificFile.Value);
            }
        }
    }

    // RecentTextFiles の表示更新
    private void recentTextFilesListBoxUpdate()
    {
        // A null service list leaves the current entries and their check states as they are.
        if (_recordFileService.RecentTextFiles == null) return;

        // Old entries are disposed before the list is cleared and refilled from the service.
        RecentTextFiles.DisposeAll();
        RecentTextFiles.Clear();
        foreach (var item in _recordFileService.RecentTextFiles)
        {
            RecentTextFiles.Add(item);
        }
    }

}
