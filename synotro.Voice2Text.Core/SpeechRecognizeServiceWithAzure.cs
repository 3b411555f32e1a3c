/*
 * Runs speech recognition over queued WAV files on a worker task and reports progress through
 * ReactiveProperty values that observers can follow. Start refuses while a run is going, without a
 * key and region, or unless TargetFiles and ResultFiles are non-empty and the same length;
 * otherwise it raises IsBusy and hands off to recognizeAll, which takes the files in index order.
 * recognizeFile wires the recognizer's events so partial text goes to CurrentWord and each final
 * phrase goes to the result file and Sentence. It then waits on the shared _stopped source, which
 * Canceled, SessionStopped or Cancel completes. When the loop ends, both lists are cleared and
 * IsBusy drops to false.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

using Prism.Logging;
using Prism.Mvvm;
using synotro.Voice2Text.Core.Contracts.Services;
using synotro.Voice2Text.Core.Helpers;

using Microsoft.CognitiveServices.Speech;
using Microsoft.CognitiveServices.Speech.Audio;

using Reactive.Bindings;

namespace synotro.Voice2Text.Core.Services
{
    /// <summary>
    /// Recognizes each queued WAV file with the Azure speech service and appends every final result
    /// to the matching result file as "hh:mm:ss - hh:mm:ss text".
    /// </summary>
    public class SpeechRecognizeServiceWithAzure : BindableBase, ISpeechRecognizeService
    {
        private ILoggerFacade _logger;
        /// <summary>
        /// Completion source for the file now being recognized, replaced at the start of each file,
        /// so Cancel only ever ends the current wait; while it is still null before the first file,
        /// Cancel just sets the flag.
        /// </summary>
        private TaskCompletionSource<bool> _stopped;

        public ReactiveProperty<string> SubscriptionKey { get; set; } = new ReactiveProperty<string>(string.Empty);
        public ReactiveProperty<string> Region { get; set; } = new ReactiveProperty<string>(string.Empty);
        public ReactiveProperty<string> RecognitionLanguage { get; set; }
        /// <summary>
        /// Keys are the codes put into SpeechRecognitionLanguage; values are Japanese names for
        /// them.
        /// </summary>
        public Dictionary<string, string> SupportLanguages { get; } = new Dictionary<string, string>
        {
            { "ja-JP", "日本語" },
            { "en-US", "英語" },
        };
        public List<string> TargetFiles { get; } = new List<string>();
        public List<string> ResultFiles { get; } = new List<string>();
        public ReactiveProperty<bool> IsBusy { get; set; } = new ReactiveProperty<bool>(false);
        public ReactiveProperty<bool> IsConnecting { get; set; } = new ReactiveProperty<bool>(false);
        public ReactiveProperty<bool> CancelRecognition { get; set; } = new ReactiveProperty<bool>(false);
        public ReactiveProperty<bool> Success { get; set; } = new ReactiveProperty<bool>(true);
        public ReactiveProperty<string> CurrentWord { get; set; } = new ReactiveProperty<string>(string.Empty);
        public ReactiveProperty<string> Sentence { get; set; } = new ReactiveProperty<string>(string.Empty);
        public ReactiveProperty<string> ErrorReason { get; set; } = new ReactiveProperty<string>(string.Empty);

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public SpeechRecognizeServiceWithAzure(ILoggerFacade logger)
        {
            _logger = logger;
            // RecognitionLanguage starts at the first key SupportLanguages enumerates and is read
            // once per run, when recognizeAll builds the config.
            RecognitionLanguage = new ReactiveProperty<string>(SupportLanguages.Keys.First());
        }

        /// <summary>
        /// 音声認識を開始します。開始できない場合は ErrorReason を設定して false を返します。
        /// </summary>
        public Task<bool> Start()
        {
            _logger.Log("".AddCallerInfo(), Category.Debug, Priority.None);

            // Each refusal only sets ErrorReason and leaves every flag and both file lists as they
            // were.
            if (IsBusy.Value) {
                ErrorReason.Value = "音声認識を実行中です。";
            } else if (string.IsNullOrWhiteSpace(SubscriptionKey.Value) | string.IsNullOrWhiteSpace(Region.Value)) {
                ErrorReason.Value = "APIキーとリージョンを設定してください。";
            } else if (TargetFiles.Count == 0 || TargetFiles.Count != ResultFiles.Count) {
                ErrorReason.Value = "音声認識するファイルがありません。";
            } else {
                ErrorReason.Value = string.Empty;
                // Success and CancelRecognition are reset before IsBusy rises, because a false
                // Success or a true CancelRecognition left from the previous run would stop
                // recognizeAll's loop before its first file.
                Success.Value = true;
                CancelRecognition.Value = false;
                IsBusy.Value = true;
                // The run is not awaited: recognizeAll runs on the thread pool and catches the
                // errors of its files itself.
                _ = Task.Run(recognizeAll);
                return Task.FromResult(true);
            }
            return Task.FromResult(false);
        }

        /// <summary>
        /// 現在のファイルと残りのファイルの音声認識を中止します。
        /// </summary>
        public void Cancel()
        {
            CancelRecognition.Value = true;
            // The flag stops the loop before the next file, and completing _stopped ends the
            // current file's wait at once; TrySetResult does nothing if that source already
            // completed.
            _stopped?.TrySetResult(false);
        }

        private async Task recognizeAll()
        {
            try {
                // One config serves every file of the run, so a key, region or language changed
                // during a run takes effect only at the next Start.
                var config = SpeechConfig.FromSubscription(SubscriptionKey.Value, Region.Value);
                config.SpeechRecognitionLanguage = RecognitionLanguage.Value;
                // A Canceled error sets Success false and so stops the remaining files, as a
                // cancel does; with three files and an error in the second, the third is never
                // opened.
                for (var i = 0; i < TargetFiles.Count && !CancelRecognition.Value && Success.Value; i++) {
                    await recognizeFile(config, TargetFiles[i], ResultFiles[i]);
                }
            } catch (Exception ex) {
                // An exception here, such as the result file failing to open, ends the whole run
                // with Success false and the message in ErrorReason.
                _logger.Log(ex.Message.AddCallerInfo(), Category.Exception, Priority.High);
                Success.Value = false;
                ErrorReason.Value = ex.Message;
            }
            // The lists are cleared however the run ended, so the next Start needs its files
            // queued again; IsBusy goes false last, after every other value is final.
            TargetFiles.Clear();
            ResultFiles.Clear();
            IsConnecting.Value = false;
            IsBusy.Value = false;
        }

        private async Task recognizeFile(SpeechConfig config, string targetFile, string resultFile)
        {
            // RunContinuationsAsynchronously keeps the code after await _stopped.Task from running
            // inside the recognizer's event handler or inside Cancel's own call.
            _stopped = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            // append: true adds to what the file already holds, so recognizing the same file again
            // adds its lines a second time. The using declarations dispose in reverse order when
            // the method returns: recognizer, then audio config, then writer.
            using var writer = new StreamWriter(resultFile, append: true);
            using var audioConfig = AudioConfig.FromWavFileInput(targetFile);
            using var recognizer = new SpeechRecognizer(config, audioConfig);

            // Clears the IsConnecting set just before the start, so it stays true only until the
            // session opens.
            recognizer.SessionStarted += (s, e) => IsConnecting.Value = false;
            recognizer.Recognizing += (s, e) => CurrentWord.Value = e.Result.Text;
            recognizer.Recognized += (s, e) => {
                // Only final results are written; any other reason leaves the file and Sentence
                // unchanged.
                if (e.Result.Reason != ResultReason.RecognizedSpeech) return;
                // 開始 = オフセット、終了 = オフセット + 長さ（RecordFileService.LoadTextFile が読む20文字のキー）
                var start = TimeSpan.FromTicks(e.Result.OffsetInTicks);
                // For example, an offset of 75.5 s and a Duration of 3 s write "00:01:15 -
                // 00:01:18 text"; hh drops fractions and shows no days, so it wraps after 24
                // hours.
                writer.WriteLine($@"{start:hh\:mm\:ss} - {start + e.Result.Duration:hh\:mm\:ss} {e.Result.Text}");
                Sentence.Value = e.Result.Text;
            };
            recognizer.Canceled += (s, e) => {
                // Only an Error cancel marks failure; EndOfStream, the normal end of the file,
                // just ends the wait.
                if (e.Reason == CancellationReason.Error) {
                    Success.Value = false;
                    ErrorReason.Value = e.ErrorDetails;
                }
                _stopped.TrySetResult(true);
            };
            // Canceled and SessionStopped both complete the wait; whichever comes first wins and
            // the later TrySetResult is ignored.
            recognizer.SessionStopped += (s, e) => _stopped.TrySetResult(true);

            // IsConnecting is raised even if the check below returns at once; recognizeAll clears
            // it at the end of the run.
            IsConnecting.Value = true;
            // A Cancel between the loop's check and this point completed the previous file's
            // source, not this one, so without this check the file would still be recognized.
            if (CancelRecognition.Value) return;
            await recognizer.StartContinuousRecognitionAsync();
            // Ends when the file's audio runs out, an error cancels, the session stops or Cancel
            // is called.
            await _stopped.Task;
            // Stopping is awaited even after the end, so recognition has stopped before the using
            // declarations dispose the recognizer and close the writer.
            await recognizer.StopContinuousRecognitionAsync();
        }
    }
}
