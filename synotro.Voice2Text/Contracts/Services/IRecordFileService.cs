using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using synotro.Voice2Text.Models;
using Prism.Logging;

namespace synotro.Voice2Text.Contracts.Services
{
    public interface IRecordFileService
    {
        /// <summary>
        /// Set only. CreateShell assigns it before the shell window is resolved.
        /// </summary>
        ILoggerFacade Logger { set; }
        DateTime RecordingTime { get; set; }
        DateTime RecognizeTime { get; set; }
        string RootFolder { get; set; }

        ObservableCollection<RecordFileInfo> TargetFiles { get; }
        ObservableCollection<RecordFileInfo> RecentFiles { get; set; }
        void RecentFilesUpdate();
        void LatestFileToTargetFiles();
        void HistoryFilesToTargetFiles(IEnumerable<RecordFileInfo> selectFiles);
        void SpecificFileToTargetFiles(RecordFileInfo specificFile);
        string[] CreateNewVoiceFileName(string rootFolder);
        string MergeFiles(string[] files);

        ObservableCollection<RecordFileInfo> TargetTextFiles { get; }
        ObservableCollection<RecordFileInfo> RecentTextFiles { get; set; }
        void RecentTextFilesUpdate();
        void LatestTextFileToTargetFile();
        void HistoryTextFilesToTargetFiles(IEnumerable<RecordFileInfo> selectFiles);
        void SpecificTextFileToTargetFiles(RecordFileInfo specificFile);
        string FindTarget(string fullPath, string relationFile, bool select = false);
        /// <summary>
        /// The recognizer writes each line as "hh:mm:ss - hh:mm:ss text". The first 20 characters
        /// hold the time range.
        /// </summary>
        ObservableCollection<TextFileInfo> LoadTextFile(string fileName);
        void SaveTextFile(string fileName, List<TextFileInfo> contents);
    }
}
