/*
 * Lets the user choose which recordings the record file service treats as targets: the newest
 * file, files ticked in a history list, or one file picked by path. IsLatest, IsHistory and
 * IsSpecific act as a radio group, and each subscription forwards a newly checked option to the
 * matching service method. When the popup opens, the view model compares the service's root folder
 * and recording time with its own snapshots and reloads RecentFiles only if either has changed.
 */
using synotro.CommonDialogService.Contracts;
using synotro.CommonDialogService.Services.ApiPack;
using synotro.Voice2Text.Contracts.Services;
using synotro.Voice2Text.Helpers;
using synotro.Voice2Text.Models;
using Prism.Commands;
using Prism.Logging;
using Prism.Mvvm;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;

namespace synotro.Voice2Text.ViewModels
{
    public class RecognizeSettingsViewModel : BindableBase
    {
        #region "メンバー変数"

        private ILoggerFacade _logger;
        private readonly IApplicationConfigService _applicationConfigService;
        private readonly IRecordFileService _recordFileService;
        private readonly ICommonDialogService _commonDialogService;
        /// <summary>
        /// These are snapshots of the service state that OnIsOpenChanged compares against to decide
        /// whether the file list is stale; it moves them forward whenever they differ.
        /// </summary>
        private string RootFolderOld = "";
        private DateTime RecordingTime;

        #endregion

        #region "プロパティ"

        public DelegateCommand<object> IsOpenChangedCommand { get; private set; }

        public DelegateCommand<object> ListBoxSelectionChangedCommand { get; private set; }

        public DelegateCommand ReferenceCommand { get; private set; }

        public ReactiveCollection<RecordFileInfo> RecentFiles { get; set; } = new ReactiveCollection<RecordFileInfo>();

        public ReactiveProperty<bool> IsLatest { get; set; } = new ReactiveProperty<bool>(true);

        public ReactiveProperty<bool> IsHistory { get; set; } = new ReactiveProperty<bool>(false);

        public ReactiveProperty<bool> IsSpecific { get; set; } = new ReactiveProperty<bool>(false);

        public ReactiveProperty<string> SpecificFile { get; set; } = new ReactiveProperty<string>(string.Empty);

        #endregion

        #region "コンストラクタ"

        public RecognizeSettingsViewModel(ILoggerFacade logger, IApplicationConfigService applicationConfigService, IRecordFileService recordFileService, ICommonDialogService commonDialogService)
        {
            _logger = logger;
            _applicationConfigService = applicationConfigService;
            _recordFileService = recordFileService;
            _commonDialogService = commonDialogService;

            // 録音記録ファイルの情報を取得する
            _recordFileService.RecentFilesUpdate();

            #region "プロパティのイベント処理"

            //対象：最新ファイル
            IsLatest.Subscribe(x =>
            {
                // Subscribing replays the initial values. During construction, IsLatest (true)
                // therefore already makes the service target the latest file, while the two false
                // flags return at once.
                OnTargetTypeChanged(x, TargetType.Latest);
            });

            //対象：記録ラジオボタン
            IsHistory.Subscribe(x =>
            {
                OnTargetTypeChanged(x, TargetType.History);
            });

            //対象：直接指定
            IsSpecific.Subscribe(x =>
            {
                OnTargetTypeChanged(x, TargetType.Specific);
            });

            #endregion

            #region "コマンド"

            // IsOpenChanged
            IsOpenChangedCommand = new DelegateCommand<object>(
                (o) => this.OnIsOpenChanged(o),
                o => true
            );

            // Reference
            ReferenceCommand = new DelegateCommand(
                this.OnReference, () => true
            );

            // ListBoxSelectionChanged
            ListBoxSelectionChangedCommand = new DelegateCommand<object>(
                (o) => this.OnListBoxSelectionChanged(o),
                o => true
            );

            #endregion

            #region "コレクション要素の初期化"

            // Taken after RecentFilesUpdate, so that a later popup opening can tell whether the
            // root folder has changed since this list was built.
            RootFolderOld = _recordFileService.RootFolder;

            // Starting from the construction time means only a service RecordingTime later than
            // this triggers a reload.
            RecordingTime = DateTime.Now;

            // 記録ファイルリスト
            recentFilesListBoxUpdate();

            #endregion

        }

        #endregion

        #region "メソッド"

        private void OnTargetTypeChanged(bool check, TargetType checkedtype)
        {
            // Unchecking an option raises false for it and is ignored, so each switch calls the
            // service only for the option that became checked.
            if (check == false) return;

            _logger.Log(Extensions.AddCallerInfo(checkedtype.ToString()), Category.Debug, Priority.None);

            switch (checkedtype)
            {
                case TargetType.Latest:
                    _recordFileService.LatestFileToTargetFiles();
                    break;
                case TargetType.History:
                    // The query is lazy; the service sees the entries whose Selected flag is true
                    // at the moment it enumerates the query.
                    var list = RecentFiles.Where(x => x.Selected.Value == true);
                    _recordFileService.HistoryFilesToTargetFiles(list);
                    break;
                case TargetType.Specific:
                    // An empty or whitespace path sends nothing, so this switch leaves the
                    // service's targets untouched.
                    if(!string.IsNullOrWhiteSpace(SpecificFile.Value))
                    {
                        var file = new RecordFileInfo
                        {
                            Selected = new ReactiveProperty<bool>(true),
                            FullPath = new ReactiveProperty<string>(SpecificFile.Value),
                            Description = new ReactiveProperty<string>(string.Empty)
                        };
                        _recordFileService.SpecificFileToTargetFiles(file);
                    }
                    break;
            }
        }

        private void OnIsOpenChanged(object obj)
        {
            _logger.Log(Extensions.AddCallerInfo(), Category.Debug, Priority.None);

            try
            {
                bool popupNew = (bool)obj;
                if (popupNew == false) return;

                // 最初に開いた時は何もしない
                bool needUpdate = false;

                if (RootFolderOld != _recordFileService.RootFolder)
                {
                    needUpdate = true;
                    RootFolderOld = _recordFileService.RootFolder;
                }

                // For example, if the view model was constructed at 10:00 and the service's
                // recording time is 10:05, the list reloads and the snapshot moves to 10:05. The
                // next opening with no newer recording skips the reload.
                if (RecordingTime < _recordFileService.RecordingTime)
                {
                    needUpdate = true;
                    RecordingTime = _recordFileService.RecordingTime;
                }

                // After a reload the old history ticks are gone and the selection returns to the
                // latest file. If IsLatest is already true, ReactiveProperty's default distinct
                // mode suppresses the change, so its subscription does not run again.
                if (needUpdate)
                {
                    // 記録ファイルリスト
                    recentFilesListBoxUpdate();

                    // ラジオボタンの選択状態反映
                    IsLatest.Value = true;
                }
            }
            catch (Exception e)
            {
                _logger.Log(Extensions.AddCallerInfo(e.Message), Category.Exception, Priority.High);
            }
        }

        private void OnListBoxSelectionChanged(object obj)
        {
            try
            {
                // Count and the service call below each re-enumerate this lazy query. Setting
                // IsHistory from false to true also fires its subscription, which passes the same
                // selection to the service.
                var list = RecentFiles.Where(x => x.Selected.Value == true);
                if (list.Count() != 0)
                {
                    IsHistory.Value = true;
                }
                // In History mode it runs even when nothing is selected, so clearing the selection
                // also clears the history target; another mode keeps its target files.
                if (IsHistory.Value) _recordFileService.HistoryFilesToTargetFiles(list);
            }
            catch (Exception e)
            {
                _logger.Log(Extensions.AddCallerInfo(e.Message), Category.Exception, Priority.High);
            }
        }

        private void OnReference()
        {
            ApiPackOpenFileDialogSettings dialogSettings = new ApiPackOpenFileDialogSettings
            {
                // ファイルの種類
                Filter ="wave files (*.wav)|*.wav|All files (*.*)|*.*",
                // デフォルトで選択せれているファイルの種類
                FilterIndex = 1
            };

            if (_commonDialogService.ShowDialog(dialogSettings))
            {
                // 選択したファイルのパスを、テキストボックスにセットする
                SpecificFile.Value = dialogSettings.FileName;
                // SpecificFile is set first, so the subscription sees the new path when IsSpecific
                // turns true. If IsSpecific was already true, no change is raised, and the direct
                // call below still hands the new file to the service.
                IsSpecific.Value = true;

                // 直接指定
                var file = new RecordFileInfo
                {
                    Selected = new ReactiveProperty<bool>(true),
                    FullPath = new ReactiveProperty<string>(dialogSettings.FileName),
                    Description = new ReactiveProperty<string>(string.Empty)
                };
                _recordFileService.SpecificFileToTargetFiles(file);
            }
        }

        /// <summary>
        /// 記録ファイルの一覧リストボックスを更新する
        /// </summary>
        void recentFilesListBoxUpdate()
        {
            // A null service list keeps the current items. Otherwise the old items are disposed
            // before the collection is cleared, and the service's items are added in their
            // enumeration order.
            if (_recordFileService.RecentFiles != null)
            {
                // 見つかった項目を登録する
                RecentFiles.DisposeAll();
                RecentFiles.Clear();

                foreach (var item in _recordFileService.RecentFiles)
                {
                    RecentFiles.Add(item);
                }
            }
        }

        #endregion

    }
}
