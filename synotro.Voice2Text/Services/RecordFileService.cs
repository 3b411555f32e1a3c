/*
 * Scans RootFolder for recordings whose names carry a prefix letter and a yyyyMMddHHmmss stamp,
 * groups the files that share one stamp, pairs recordings with their newest transcript text file,
 * and fills observable lists for binding. RecentFilesUpdate rebuilds RecentFiles and then
 * TargetFiles from the newest stamp. RecentTextFilesUpdate runs that scan first and then keeps
 * only the recordings that have a transcript. The target-list methods reset and refill TargetFiles
 * or TargetTextFiles, and LoadTextFile, SaveTextFile and MergeFiles handle transcript lines of the
 * form "start - end text". Logger and RootFolder must be set before any update, and LatestTextFile
 * and FindTarget need RecentTextFiles built first.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Windows.Media.Animation;
using synotro.Voice2Text.Contracts.Services;
using synotro.Voice2Text.Core.Contracts.Services;
using synotro.Voice2Text.Helpers;
using synotro.Voice2Text.Models;
using Prism.Logging;
using Reactive.Bindings;

namespace synotro.Voice2Text.Services
{
    public class RecordFileService : IRecordFileService
    {
        private readonly ISoundService _soundService;

        /// <summary>
        /// Every prefix is one character: code that strips a prefix from any file always uses
        /// LineOutFilePrefix.Length, so a longer prefix would shift every stamp the class parses or
        /// compares.
        /// </summary>
        private const string LineOutFilePrefix = "O";
        private const string LineInFilePrefix = "I";
        private const string MixingFilePrefix = "M";
        private const string VoiceFileExt = "wav";
        private const string TextFilePrefix = "T";
        /// <summary>
        /// The cap is applied after the newest-first sort, so only the 100 most recent prefixed
        /// files are considered.
        /// </summary>
        private const int RecentLimit = 100;

        /// <summary>
        /// Used without a null check in RecentFilesUpdate, so Logger has to be assigned before the
        /// first scan.
        /// </summary>
        private ILoggerFacade _logger;
        public ILoggerFacade Logger
        {
            set => _logger = value;
        }
        public DateTime RecordingTime { get; set; }
        public DateTime RecognizeTime { get; set; }

        public ObservableCollection<RecordFileInfo> TargetFiles { get; }

        /// <summary>
        /// Replaced by a new collection on every LatestFiles read.
        /// </summary>
        public ObservableCollection<RecordFileInfo> _latestFiles;
        public ObservableCollection<RecordFileInfo> LatestFiles
        {
            // Takes the newest entry of RecentFiles and gathers every recent file whose name, with
            // its first letter removed, equals that entry's name. This gives all prefixed files
            // written for one recording. The entries are the RecentFiles objects themselves, not
            // copies. If RecentFiles is null or empty, the result is empty.
            get
            {
                _latestFiles = new ObservableCollection<RecordFileInfo>();

                var latestFile = RecentFiles?.FirstOrDefault();
                if (latestFile is { })
                {
                    var basefilename = latestFile.FullPath.Value.FullpathToBaseFileName();
                    basefilename = basefilename.Substring(LineOutFilePrefix.Length);

                    foreach (var file in RecentFiles.Where(x => 
                    { 
                        var basefilename1 = x.FullPath.Value.FullpathToBaseFileName();
                        basefilename1 = basefilename1.Substring(LineOutFilePrefix.Length);
                        return basefilename1 == basefilename;
                    }))
                    {
                        _latestFiles.Add(file);
                    }
                }
                return _latestFiles;
            }
        }

        public RecordFileService(ISoundService soundService)
        {
            _soundService = soundService;
            TargetFiles = new ObservableCollection<RecordFileInfo>();
            TargetTextFiles = new ObservableCollection<RecordFileInfo>();
        }

        /// <summary>
        /// Each latest file becomes a new RecordFileInfo with its own ReactiveProperty instances,
        /// so resetting TargetFiles does not reach the entries held in RecentFiles.
        /// </summary>
        public void LatestFileToTargetFiles()
        {
            TargetFiles.DisposeAll();
            TargetFiles.Clear();

            var items = LatestFiles.Select((Value, Index) => new {Value, Index});

            foreach (var item in items)
            {
                // Duration is read from the wav file at this point, because RecentFilesUpdate
                // leaves TotalSeconds at zero.
                var dura = _soundService.GetWavFileDuration(item.Value.FullPath.Value);

                var recordFileInfo = new RecordFileInfo
                {
                    Selected = new ReactiveProperty<bool>(false),
                    FullPath = new ReactiveProperty<string>(item.Value.FullPath.Value),
                    DisplayName = new ReactiveProperty<string>(item.Value.DisplayName.Value),
                    FileType = new ReactiveProperty<string>(item.Value.FileType.Value),
                    Description = 
                        new ReactiveProperty<string>(string.Format(Properties.Resources.RecordFileServiceLatest,
                            item.Value.DisplayName.Value)),
                    TotalSeconds = new ReactiveProperty<double>(dura.TotalSeconds),
                    Duration = new ReactiveProperty<string>(string.Format(Properties.Resources.RecordFileServiceTotalTime, dura.TimeSpanToString()))
                };
                // Only the first entry starts selected. With no latest files, TargetFiles stays
                // empty.
                if (item.Index == 0) recordFileInfo.Selected.Value = true;
                TargetFiles.Add(recordFileInfo);
            }
        }

        /// <summary>
        /// Works like LatestFileToTargetFiles, but for the caller's chosen files and with the
        /// history description text.
        /// </summary>
        public void HistoryFilesToTargetFiles(IEnumerable<RecordFileInfo> selectFiles)
        {
            TargetFiles.DisposeAll();
            TargetFiles.Clear();
            
            var items = selectFiles.Select((Value, Index) => new { Value, Index });
            foreach (var item in items)
            {
                var dura = _soundService.GetWavFileDuration(item.Value.FullPath.Value);
                var recordFileInfo = new RecordFileInfo
                {
                    Selected = new ReactiveProperty<bool>(false),
                    FullPath = new ReactiveProperty<string>(item.Value.FullPath.Value),
                    DisplayName = new ReactiveProperty<string>(item.Value.DisplayName.Value),
                    FileType = new ReactiveProperty<string>(item.Value.FileType.Value),
                    Description = new ReactiveProperty<string>(string.Format(Properties.Resources.RecordFileServiceHistory, item.Value.DisplayName.Value)),
                    TotalSeconds = new ReactiveProperty<double>(dura.TotalSeconds),
                    Duration = new ReactiveProperty<string>(string.Format(Properties.Resources.RecordFileServiceTotalTime, dura.TimeSpanToString()))
                };
                if (item.Index == 0) recordFileInfo.Selected.Value = true;
                TargetFiles.Add(recordFileInfo);
            }
        }

        /// <summary>
        /// Unlike the other two fillers, this one overwrites the caller's object's Description and
        /// adds that object itself. The next DisposeAll on TargetFiles therefore reaches the
        /// caller's instance.
        /// </summary>
        public void SpecificFileToTargetFiles(RecordFileInfo specificFile)
        {
            TargetFiles.DisposeAll();
            TargetFiles.Clear();

            specificFile.Description.Value = string.Format(Properties.Resources.RecordFileServiceSpecificFile, specificFile.FullPath.Value);
            TargetFiles.Add(specificFile);
        }
        
        /// <summary>
        /// Must name an existing folder; otherwise RecentFilesUpdate returns and leaves both lists
        /// as they were.
        /// </summary>
        public string RootFolder { get; set; }

        #region OutgoingFile

        public ObservableCollection<RecordFileInfo> _recentFiles;
        /// <summary>
        /// The first read triggers a scan. If RootFolder does not exist at that point, the value
        /// stays null and later reads retry the scan. The setter discards its value.
        /// </summary>
        public ObservableCollection<RecordFileInfo> RecentFiles
        {
            get
            {
                if (this._recentFiles == null)
                {
                    this.RecentFilesUpdate();
                }
                return this._recentFiles;
            }
            set { }
        }

        /// <summary>
        /// Besides rebuilding RecentFiles in place, this ends by rebuilding TargetFiles from the
        /// newest recording. Any refresh therefore also resets the latest-file selection.
        /// </summary>
        public void RecentFilesUpdate()
        {

            _logger.Log("".AddCallerInfo(), Category.Debug, Priority.None);
            if (!Directory.Exists(RootFolder))
            {
                return;
            }

            if (_recentFiles == null)
            {
                _recentFiles = new ObservableCollection<RecordFileInfo>();
            }

            _recentFiles.DisposeAll();
            _recentFiles.Clear();

            var displayDate = new Dictionary<string, string>();

            // Keeps names starting with any of the three prefixes. Sorting on the name minus its
            // first letter orders by stamp alone, so the files of one recording sit next to each
            // other.
            foreach (var item in Directory.GetFiles(RootFolder)
                         .Where(x =>
                         {
                             var fileName = new FileInfo(x).Name;
                             if (fileName.StartsWith(LineOutFilePrefix) |
                                 fileName.StartsWith(LineInFilePrefix) |
                                 fileName.StartsWith(MixingFilePrefix))
                                 return true;
                             return false;
                         })
                         .OrderByDescending(x =>
                         {
                             var fileName = new FileInfo(x).Name;
                             return fileName.Substring(LineOutFilePrefix.Length);

                         })
                         .Take(RecentLimit))
            {
                // TrimEnd removes any trailing run of the characters '.', 'w', 'a' and 'v', not
                // the suffix as a unit. A stamp ends in a digit, so trimming stops there and
                // leaves one letter plus 14 digits.
                var fileName = new FileInfo(item).Name.TrimEnd(("." + VoiceFileExt).ToCharArray());

                // Only names of exactly 15 characters are parsed; others, such as transcript text
                // files, are skipped.
                if (fileName.Length != 14 + LineOutFilePrefix.Length) continue;

                var preLength = LineOutFilePrefix.Length;
                // A part that fails to parse stays 0. The composed string then fails
                // DateTime.TryParse, for example month 0, and the entry is dropped below.
                int.TryParse(fileName.Substring(preLength, 4), out var year);
                int.TryParse(fileName.Substring(preLength+4, 2), out var month);
                int.TryParse(fileName.Substring(preLength+6, 2), out var day);
                int.TryParse(fileName.Substring(preLength+8, 2), out var hour);
                int.TryParse(fileName.Substring(preLength+10, 2), out var minute);
                int.TryParse(fileName.Substring(preLength+12, 2), out var second);

                // The composed date is parsed with the current culture. Any failure leaves dt at
                // DateTime.MinValue.
                DateTime.TryParse(
                    $"{year}/{month}/{day} {hour}:{minute}:{second}",
                    out var dt);

                if (dt != DateTime.MinValue)
                {
                    displayDate.Add(item, dt.ToString("g"));

                    // New entries have empty Description and Duration, zero seconds and no related
                    // file. RecentTextFilesUpdate fills these later, and only for recordings that
                    // have a transcript.
                    _recentFiles.Add(new RecordFileInfo
                    {
                        Selected = new ReactiveProperty<bool>(false),
                        FullPath = new ReactiveProperty<string>(item),
                        DisplayName = new ReactiveProperty<string>(dt.ToString("g")),
                        FileType = new ReactiveProperty<string>(fileName.Substring(0, LineOutFilePrefix.Length)),
                        Description = new ReactiveProperty<string>(string.Empty),
                        Duration = new ReactiveProperty<string>(string.Empty),
                        TotalSeconds = new ReactiveProperty<double>(0),
                        RelationFile = new ReactiveProperty<string>(string.Empty)
                    });
                }
            }

            LatestFileToTargetFiles();
        }

        public string[] CreateNewVoiceFileName(string rootFolder)
        {
            // All three paths share one stamp taken from a single DateTime.Now, which is what lets
            // LatestFiles regroup them. Two calls within the same second return the same names.
            var fileNames = new string[] { "", "", "" };
            var dt = DateTime.Now;
            fileNames[0] = Path.Combine(rootFolder, $"{LineOutFilePrefix}{dt:yyyyMMddHHmmss}.{VoiceFileExt}");
            fileNames[1] = Path.Combine(rootFolder, $"{LineInFilePrefix}{dt:yyyyMMddHHmmss}.{VoiceFileExt}");
            fileNames[2] = Path.Combine(rootFolder, $"{MixingFilePrefix}{dt:yyyyMMddHHmmss}.{VoiceFileExt}");

            return fileNames;
        }

        #endregion OutgoingFile

        #region MergeFile

        /// <summary>
        /// Interleaves transcript files by time. Each line is tagged with the first letter of its
        /// source file's name, and the sorted result goes to a new file beside the first input.
        /// </summary>
        public string MergeFiles(string[] files)
        {
            var fileName = string.Empty;

            // Both checks always run, so the array must have at least two entries. If either of
            // the first two is blank, the result is an empty string and nothing is written.
            if ((string.IsNullOrWhiteSpace(files[0]) |
                 string.IsNullOrWhiteSpace(files[1])))
            {
                return fileName;
            }

            var contents = new List<string>();

            var headerLetter = string.Empty;
            var createFileName = string.Empty;

            foreach (var file in files)
            {
                var fileInfo = new FileInfo(file);
                var lineHeader = fileInfo.Name.Substring(0, LineOutFilePrefix.Length);

                if (string.IsNullOrWhiteSpace(headerLetter)) 
                    headerLetter = lineHeader;

                // The output path is the first file's folder plus "M" followed by the first file's
                // full name, extension included.
                if (string.IsNullOrWhiteSpace(createFileName))
                    createFileName = Path.Combine(fileInfo.DirectoryName, $"{MixingFilePrefix}" + fileInfo.Name);

                // The using declaration closes each reader at the end of its loop pass.
                using var stream = new StreamReader(file);

                while (true)
                {
                    var content = stream.ReadLine();
                    if ( content == null) break;
                    // Expects a 19-character time range, one separator character, then the text. A
                    // line "00:00:01 - 00:00:03 hello" from file O... becomes "00:00:01 - 00:00:03
                    // [O]hello". Lines shorter than 20 characters throw.
                    var dateTime = content.Substring(0, 19);
                    var fileContent = content.Substring(20, content.Length - 20);
                    contents.Add($"{dateTime} [{lineHeader}]{fileContent}");
                }
            }

            // Sorting whole lines lets the leading start time decide the order, so lines from both
            // sources merge chronologically.
            var sortedContents = contents.OrderBy(x => x);

            using StreamWriter stream2 = new StreamWriter(createFileName);
            foreach (var content in sortedContents)
            {
                stream2.WriteLine(content);
            }

            return createFileName;

        }
        #endregion MergeFile

        #region IncomingFile

        public ObservableCollection<RecordFileInfo> TargetTextFiles { get; }

        public ObservableCollection<RecordFileInfo> _recentTextFiles;
        public ObservableCollection<RecordFileInfo> RecentTextFiles
        {
            get
            {
                if (_recentTextFiles == null)
                {
                    RecentTextFilesUpdate();
                }
                return _recentTextFiles;
            }
            set { }
        }

        public RecordFileInfo LatestTextFile
        {
            get
            {
                // Reads the field directly, so RecentTextFiles or RecentTextFilesUpdate must have
                // run first. Ordered by the recording's stamp, without its channel letter.
                var latestFile = _recentTextFiles
                    .OrderByDescending(x => x.FullPath.Value.FullpathToBaseFileName().Substring(LineOutFilePrefix.Length))
                    .FirstOrDefault();

                if (latestFile is { })
                {
                    // The related text file's name is the recording name, a dash and a
                    // 14-character stamp. The last 14 characters are turned into a display date; a
                    // name of 14 or fewer characters gives no date.
                    var date = latestFile.RelationFile.Value.FullpathToBaseFileNameWithoutExtension();
                    if (date.Length > 14)
                    {
                        date = date.Substring(date.Length - 14, 14).ConvertToDateTimeFormat();
                    }
                    else
                    {
                        date = string.Empty;
                    }
                    // Updates the entry inside RecentTextFiles in place. That entry is also an
                    // object held in RecentFiles.
                    var dura = _soundService.GetWavFileDuration(latestFile.FullPath.Value);
                    latestFile.Description.Value = string.Format(Properties.Resources.RecordFileServiceTextLatest,
                        latestFile.DisplayName.Value, date);
                    latestFile.TotalSeconds.Value = dura.TotalSeconds;
                    latestFile.Duration.Value = string.Format(Properties.Resources.RecordFileServiceTotalTime, dura.TimeSpanToString());
                }
                return latestFile;
            }
            set { }
        }

        public void LatestTextFileToTargetFile()
        {
            TargetTextFiles.DisposeAll();
            TargetTextFiles.Clear();

            // A copy, like the other target lists, so the next reset of TargetTextFiles leaves the
            // recent entry intact.
            var latestFile = LatestTextFile;
            if (latestFile is { })
            {
                TargetTextFiles.Add(new RecordFileInfo
                {
                    Selected = new ReactiveProperty<bool>(latestFile.Selected.Value),
                    FullPath = new ReactiveProperty<string>(latestFile.FullPath.Value),
                    DisplayName = new ReactiveProperty<string>(latestFile.DisplayName.Value),
                    FileType = new ReactiveProperty<string>(latestFile.FileType.Value),
                    Description = new ReactiveProperty<string>(latestFile.Description.Value),
                    TotalSeconds = new ReactiveProperty<double>(latestFile.TotalSeconds.Value),
                    Duration = new ReactiveProperty<string>(latestFile.Duration.Value),
                    RelationFile = new ReactiveProperty<string>(latestFile.RelationFile.Value)
                });
            }
        }

        /// <summary>
        /// For each chosen file, the description combines the display name and the date taken from
        /// its related text file's last 14 name characters. Only the first entry starts selected.
        /// </summary>
        public void HistoryTextFilesToTargetFiles(IEnumerable<RecordFileInfo> selectFiles)
        {
            TargetTextFiles.DisposeAll();
            TargetTextFiles.Clear();

            var items = selectFiles.Select((Value, Index) => new { Value, Index });
            foreach (var item in items)
            {
                var dura = _soundService.GetWavFileDuration(item.Value.FullPath.Value);
                var date = item.Value.RelationFile.Value.FullpathToBaseFileNameWithoutExtension();
                if (date.Length > 14)
                {
                    date = date.Substring(date.Length - 14, 14).ConvertToDateTimeFormat();
                }
                else
                {
                    date = string.Empty;
                }
                var recordFileInfo = new RecordFileInfo
                {
                    Selected = new ReactiveProperty<bool>(false),
                    FullPath = new ReactiveProperty<string>(item.Value.FullPath.Value),
                    DisplayName = new ReactiveProperty<string>(item.Value.DisplayName.Value),
                    FileType = new ReactiveProperty<string>(item.Value.FileType.Value),
                    Description = new ReactiveProperty<string>(string.Format(Properties.Resources.RecordFileServiceTextHistory,
                        item.Value.DisplayName.Value, date)),
                    TotalSeconds = new ReactiveProperty<double>(dura.TotalSeconds),
                    Duration = new ReactiveProperty<string>(string.Format(Properties.Resources.RecordFileServiceTotalTime, dura.TimeSpanToString())),
                    RelationFile = new ReactiveProperty<string>(item.Value.RelationFile.Value)
                };
                if (item.Index == 0) recordFileInfo.Selected.Value = true;
                TargetTextFiles.Add(recordFileInfo);
            }
        }

        /// <summary>
        /// Like SpecificFileToTargetFiles, this mutates and adds the caller's own object, here also
        /// refreshing its duration.
        /// </summary>
        public void SpecificTextFileToTargetFiles(RecordFileInfo specificFile)
        {
            TargetTextFiles.DisposeAll();
            TargetTextFiles.Clear();

            specificFile.Description.Value = string.Format(Properties.Resources.RecordFileServiceTextSpecificFile, specificFile.FullPath.Value.FullpathToBaseFileName(),
                 specificFile.RelationFile.Value.FullpathToBaseFileName());
            var dura = _soundService.GetWavFileDuration(specificFile.FullPath.Value);
            specificFile.TotalSeconds.Value = dura.TotalSeconds;
            specificFile.Duration.Value =
                string.Format(Properties.Resources.RecordFileServiceTotalTime, dura.TimeSpanToString());

            TargetTextFiles.Add(specificFile);
        }

        /// <summary>
        /// Runs the full recording scan first, which also rebuilds TargetFiles, so RecentTextFiles
        /// always reflects the current RecentFiles.
        /// </summary>
        public void RecentTextFilesUpdate()
        {

            RecentFilesUpdate();


            if (_recentTextFiles == null)
            {
                _recentTextFiles = new ObservableCollection<RecordFileInfo>();
            }
            else
            {
                _recentTextFiles?.DisposeAll();
                _recentTextFiles?.Clear();
            }

            // If the folder is missing or holds no recordings, the list exists but stays empty.
            if ((_recentFiles == null) || (_recentFiles.Count() == 0))
            {
                return;
            }


            foreach (var item in _recentFiles)
            {
                var f = new FileInfo(item.FullPath.Value);

                // Searches the recording's folder for text files named after the recording,
                // followed by a dash and a 14-character stamp.
                var fileName = $@"{f.Name.TrimEnd(f.Extension.ToCharArray())}-??????????????.txt";

                var textfiles = Directory.GetFiles(f.DirectoryName, fileName)
                    .OrderByDescending(x => x);

                // The descending name sort makes the first match the one with the highest stamp.
                var textfile = textfiles.FirstOrDefault();

                if (textfile != null)
                {
                    var dura = _soundService.GetWavFileDuration(item.FullPath.Value);
                    item.TotalSeconds.Value = dura.TotalSeconds;
                    item.Duration.Value =
                        string.Format(Properties.Resources.RecordFileServiceTotalTime, dura.TimeSpanToString());
                    item.RelationFile.Value = textfile;
                    // The same object as in RecentFiles is added, so both lists share it and share
                    // the duration and related file set here.
                    _recentTextFiles.Add(item);

                }
            }
        }
        
        /// <summary>
        /// Looks for the entry matching both paths. It returns "S" when none matches and "L" when
        /// the match is the first entry (the newest recording with a transcript). Otherwise it
        /// returns "H" and marks the first match as selected.
        /// </summary>
        public string FindTarget(string fullPath, string relationFile, bool select = false)
        {
            string searchResult = "S";

            // The query is deferred and runs again on each use below.
            var find = _recentTextFiles
                .Select((p, i) => new {Content = p, Index = i})
                .Where(x => (x.Content.FullPath.Value == fullPath) && (x.Content.RelationFile.Value == relationFile));

            if (find.Count() == 0) return searchResult;

            if ((_recentTextFiles[0].FullPath.Value == fullPath) && (_recentTextFiles[0].RelationFile.Value == relationFile))
            {
                searchResult = "L";
            }
            else
            {
                searchResult = "H";
                var index = find.FirstOrDefault().Index;
                _recentTextFiles[index].Selected.Value = true;
            }

            return searchResult;
        }

        /// <summary>
        /// Groups transcript lines into segments. A line starting with a valid 20-character key,
        /// "00:00:01 - 00:00:03 ", opens a segment. Following lines without a key are appended to
        /// it until a line with a different key appears.
        /// </summary>
        public ObservableCollection<TextFileInfo>
            LoadTextFile(string fileName)
        {
            var contents = new ObservableCollection<TextFileInfo>();
            var segmentStart = string.Empty;
            var segmentEnd = string.Empty;
            var segmentText = string.Empty;
            var lineKey = string.Empty;
            var key = string.Empty;
            var comp = false;


            using (StreamReader reader = new StreamReader(fileName))
            {
                var line = reader.ReadLine();
                lineKey = getKey(line);
                key = lineKey;

                // An empty file, or leading lines without a key, produce a segment timed
                // "00:00:00" to "00:00:00".
                if (string.IsNullOrWhiteSpace(lineKey))
                {
                    segmentStart = "00:00:00";
                    segmentEnd = "00:00:00";
                }
                else
                {
                    // Start is characters 0–7 and end is characters 11–18 of the key; " - " sits
                    // between them.
                    segmentStart = lineKey.Substring(0, 8);
                    segmentEnd = lineKey.Substring(11, 8);
                }

                while (!comp)
                {
                    // Continues while the line keeps the current key or has no key of its own, so
                    // a key-less line stays in the current segment and a new key ends it.
                    while (!comp & ((key == lineKey) | (line != null & string.IsNullOrWhiteSpace(lineKey))))
                    {
                        if (line == null)
                        {
                            comp = true;
                            break;
                        }
                        if (string.IsNullOrWhiteSpace(lineKey))
                        {
                            // A line without a key is kept whole, because it continues the
                            // previous line's text.
                            segmentText = segmentText + line + Environment.NewLine;
                        }
                        else
                        {
                            segmentStart = lineKey.Substring(0, 8);
                            segmentEnd = lineKey.Substring(11, 8);
                            // For a keyed line, only the text after the 20-character key is kept.
                            segmentText = segmentText + line.Substring(20, line.Length - 20) + Environment.NewLine;
                        }

                        line = reader.ReadLine();
                        lineKey = getKey(line);
                    }

                    // Trims any trailing CR and LF characters, which also drops blank lines at the
                    // end of a segment.
                    segmentText = segmentText.TrimEnd(Environment.NewLine.ToCharArray());
                    contents.Add(new TextFileInfo()
                    {
                        Start = new ReactiveProperty<string>(segmentStart),
                        End = new ReactiveProperty<string>(segmentEnd),
                        Contents = new ReactiveProperty<string>(segmentText),
                    });

                    segmentText = string.Empty;
                    // Carries the key of the line that ended this segment into the next one, so
                    // that line is not read again.
                    key = lineKey;
                }
            }

            return contents;
        }

        /// <summary>
        /// Returns the line's first 20 characters only when the line is at least that long and both
        /// time fields parse. Otherwise, including for null, it returns an empty string.
        /// </summary>
        private string getKey(string line)
        {
            var rtn = string.Empty;
            if (line != null && line.Length >= 20)
            {
                var start = line.Substring(0, 8);
                var end = line.Substring(11, 8);
                DateTime.TryParse(start, out var st);
                DateTime.TryParse(end, out var ed);
                if ((st != DateTime.MinValue) & (ed != DateTime.MinValue))
                {
                    rtn = line.Length < 20 ? string.Empty : line.Substring(0, 20);
                }
            }

            return rtn;
        }

        public void SaveTextFile(string fileName, List<TextFileInfo> contents)
        {
            using (StreamWriter writer = new StreamWriter(fileName))
            {
                foreach (var line in contents)
                {
                    // Writes the layout that getKey reads back. Start "00:00:01", end "00:00:03"
                    // and text "hello" become "00:00:01 - 00:00:03 hello". Extra lines inside the
                    // text are written without a key and rejoin the same segment on reload. A
                    // blank Start writes the text alone.
                    var output = string.IsNullOrWhiteSpace(line.Start.Value)
                        ? line.Contents.Value ?? ""
                        : $"{line.Start.Value} - {line.End.Value} {line.Contents.Value}";
                    writer.WriteLine(output);
                }
            }
        }

        #endregion IncomingFile
    }
}
