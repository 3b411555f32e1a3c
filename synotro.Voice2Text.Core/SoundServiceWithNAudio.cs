/*
 * Plays, records and converts audio through NAudio, and reports progress through reactive
 * properties that a view can bind to. Play runs soundPlay on a worker thread, which trims the file
 * with OffsetSampleProvider and blocks until output stops, while a 300 ms timer copies the reader
 * position into CurrentTrackPosition. PlayStop works on the output that soundPlay stored in
 * _waveOut, so it only has an effect while a Play is running. Start opens loopback and/or
 * microphone capture into WAV writers, and Stop lets their RecordingStopped handlers close the
 * files and clear IsRecordingBusy. ConvertWavFormat resamples a WAV through Media Foundation into
 * a temporary file, then swaps that file in under the source's name.
 */
using System;
using System.Threading.Tasks;
using System.Timers;

using Prism.Logging;
using Prism.Mvvm;
using synotro.Voice2Text.Core.Contracts.Services;
using synotro.Voice2Text.Core.Helpers;

using NAudio.Wave;
using NAudio.Wave.SampleProviders;

using Reactive.Bindings;

namespace synotro.Voice2Text.Core.Services
{
    public class SoundServiceWithNAudio : BindableBase, ISoundService, IDisposable
    {
        private ILoggerFacade _logger;
        /// <summary>
        /// Raises Elapsed on a thread-pool thread, so CurrentTrackPosition is updated off the UI
        /// thread.
        /// </summary>
        private System.Timers.Timer playtimer = new System.Timers.Timer();
        /// <summary>
        /// soundPlay sets this and _waveOut to the current playback so the timer and PlayStop can
        /// reach them. They keep their last values after playback ends.
        /// </summary>
        private AudioFileReader _audioReader;
        private WaveOutEvent _waveOut;
        /// <summary>
        /// Each capture device and writer pair is created by recordLoopback or recordMicrophone and
        /// closed by that device's RecordingStopped handler.
        /// </summary>
        private IWaveIn _microphoneIn;
        private IWaveIn _loopbackIn;
        private WaveFileWriter _microphoneWriter;
        private WaveFileWriter _loopbackWriter;

        public ReactiveProperty<bool> IsPlayingBusy { get; set; }
        public ReactiveProperty<bool> IsRecordingBusy { get; set; }
        public ReactiveProperty<bool> IsConvertingBusy { get; set; }
        public ReactiveProperty<bool> Success { get; set; }
        public string ErrorReason { get; set; }
        public ReactiveProperty<bool> UseLoopBack { get; set; }
        public ReactiveProperty<bool> UseMicrophone { get; set; }
        public ReactiveProperty<double> CurrentTrackPosition { get; set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="logger"></param>
        public SoundServiceWithNAudio(ILoggerFacade logger)
        {
            this._logger = logger;
            _logger.Log($"".AddCallerInfo(), Category.Debug, Priority.None);

            try {
                IsPlayingBusy = new ReactiveProperty<bool>(initialValue: false);
                IsRecordingBusy = new ReactiveProperty<bool>(initialValue: false);
                IsConvertingBusy = new ReactiveProperty<bool>(initialValue: false);
                UseLoopBack = new ReactiveProperty<bool>(initialValue: true);
                UseMicrophone = new ReactiveProperty<bool>(initialValue: false);
                CurrentTrackPosition = new ReactiveProperty<double>(initialValue: 0.0f);
                ErrorReason = string.Empty;

                // The interval is in milliseconds, so the position refreshes about three times a
                // second.
                playtimer.Interval = 300f;
                playtimer.Elapsed += Playtimer_Elapsed;

            } catch (Exception ex) {
                _logger.Log($"{ex.Message}".AddCallerInfo(), Category.Exception, Priority.High);
            }
        }

        /// <summary>
        /// プレイ時間のリフレッシュ
        /// </summary>
        private void Playtimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // The state check keeps a tick that fires before the first Play, or after output
            // stops, from reading the reader.
            if (_waveOut?.PlaybackState == PlaybackState.Playing) {
                // CurrentTime counts from the start of the file, not the trimmed range. For
                // example, with skipOver 10 and 2 seconds played, the value is roughly 12.
                CurrentTrackPosition.Value = _audioReader.CurrentTime.TotalSeconds;
            }
        }

        /// <summary>
        /// サウンドを再生します。
        /// </summary>
        /// <returns></returns>
        public async Task<bool> Play(string playFile, double skipOver, double take)
        {
            ErrorReason = string.Empty;

            IsPlayingBusy.Value = true;
            // soundPlay blocks until output stops, so it runs on a worker thread and IsPlayingBusy
            // stays true for the whole playback. soundPlay catches its own exceptions, so a
            // failure gives false and sets ErrorReason rather than throwing here.
            bool result = await Task.Run(() => { return soundPlay(playFile, skipOver, take); });
            IsPlayingBusy.Value = false;
            return result;
        }

        public void PlayStop()
        {
            _waveOut.Stop();
        }

        /// <summary>
        /// サウンドを再生します。
        /// </summary>
        /// <returns></returns>
        private bool soundPlay(string playFile, double skipOver, double take)
        {
            try {
                using (var audioReader = new AudioFileReader(playFile)) {
                    // For example, skipOver 5 and take 3 play seconds 5 to 8 of the file. In
                    // NAudio, a Take of zero means play to the end.
                    var offset = new OffsetSampleProvider(
                        audioReader
                    ) {
                        SkipOver = TimeSpan.FromSeconds(skipOver),
                        Take = TimeSpan.FromSeconds(take),
                    };

                    using var waveOut = new WaveOutEvent();

                    // These are published before Play so the timer and PlayStop act on this
                    // playback.
                    _audioReader = audioReader;
                    _waveOut = waveOut;

                    playtimer.Start();

                    waveOut.Init(offset);
                    waveOut.Play();
                    // プレイ中の空回し、止めると最後まで再生できない
                    do {
                    } while (waveOut.PlaybackState == PlaybackState.Playing);

                    // The wait above ends when the Take range is used up or PlayStop is called.
                    // The using blocks then dispose the output and the reader.
                    playtimer.Stop();
                }
                // Returns true even when PlayStop cut playback short.
                return true;

            } catch (Exception ex) {
                _logger.Log($"{ex.Message}".AddCallerInfo(), Category.Exception, Priority.High);
                ErrorReason = ex.Message;
            }
            return false;
        }

        /// <summary>
        /// 加した音声を記録開始します。
        /// </summary>
        /// <param name="saveFiles">保存先ファイル名</param>
        public void Start(string[] saveFiles)
        {
            // A second Start while recording is ignored.
            if (IsRecordingBusy.Value) {
                return;
            }

            // saveFiles[0] selects loopback and saveFiles[1] the microphone, so the array needs at
            // least two entries. A blank entry skips that source; for example, {"a.wav", ""}
            // records loopback only.
            if (string.IsNullOrWhiteSpace(saveFiles[0]) == false) {
                recordLoopback(saveFiles[0]);
            }
            if (string.IsNullOrWhiteSpace(saveFiles[1]) == false) {
                recordMicrophone(saveFiles[1]);
            }

            // Each RecordingStopped handler sets this to false, so with both sources it clears
            // when the first one stops.
            IsRecordingBusy.Value = true;
        }

        /// <summary>
        /// 加した音声を記録開始します。（アプリが出す音のみ）
        /// </summary>
        /// <param name="saveFile">保存先ファイル名</param>
        private void recordLoopback(string saveFile)
        {
            // Captures what the default output device plays. The writer takes the capture's
            // WaveFormat so the file header matches the recorded bytes.
            _loopbackIn = new WasapiLoopbackCapture();
            _loopbackWriter = new WaveFileWriter(saveFile, _loopbackIn.WaveFormat);

            _loopbackIn.DataAvailable +=
            (object s, WaveInEventArgs e) => {
                // Only BytesRecorded bytes are valid in the buffer, so only that count is written.
                _loopbackWriter.Write(e.Buffer, 0, e.BytesRecorded);
            };

            _loopbackIn.RecordingStopped +=
            (object s, StoppedEventArgs e) => {
                // The writer is closed first so it finishes the WAV header lengths before the
                // device is disposed.
                _loopbackWriter?.Close();
                _loopbackIn?.Dispose();
                IsRecordingBusy.Value = false;
                // Runs on the capture thread, where a throw would end the program, so a device
                // error is logged instead.
                if (e.Exception != null) {
                    _logger.Log($"{e.Exception.Message}".AddCallerInfo(), Category.Exception, Priority.High);
                    ErrorReason = e.Exception.Message;
                }
            };

            _loopbackIn.StartRecording();
        }

        /// <summary>
        /// 加した音声を記録開始します。（マイク録音）
        /// </summary>
        /// <param name="saveFile">保存先ファイル名</param>
        private void recordMicrophone(string saveFile)
        {
            // WaveIn opens the default input device in its default format, and the writer copies
            // that format.
            _microphoneIn = new WaveIn();
            _microphoneWriter = new WaveFileWriter(saveFile, _microphoneIn.WaveFormat);

            _microphoneIn.DataAvailable +=
            (object s, WaveInEventArgs e) => {
                _microphoneWriter.Write(e.Buffer, 0, e.BytesRecorded);
            };

            _microphoneIn.RecordingStopped +=
            (object s, StoppedEventArgs e) => {
                _microphoneWriter?.Close();
                _microphoneIn?.Dispose();
                IsRecordingBusy.Value = false;
                // Runs on the capture thread, where a throw would end the program, so a device
                // error is logged instead.
                if (e.Exception != null) {
                    _logger.Log($"{e.Exception.Message}".AddCallerInfo(), Category.Exception, Priority.High);
                    ErrorReason = e.Exception.Message;
                }
            };

            _microphoneIn.StartRecording();
        }

        /// <summary>
        /// 加した音声を記録を終了します。
        /// </summary>
        public void Stop()
        {
            // Only requests the stop; closing the files and clearing the busy flag are left to the
            // RecordingStopped handlers.
            _microphoneIn?.StopRecording();
            _loopbackIn?.StopRecording();
        }

        /// <summary>
        /// WAVファイルフォーマットを変換します。
        /// </summary>
        /// <param name="wavFile">変換元、変換後は&-変換元.wav</param>
        /// <param name="sampleRate">変換後のサンプルレート</param>
        /// <param name="sampleBits">変換後のサンプルビット数</param>
        /// <param name="channels">変換後のチャンネル数</param>
        /// <returns></returns>
        public async Task<bool> ConvertWavFormat(string wavFile, int sampleRate, int sampleBits, int channels)
        {
            // Errors thrown by convertWavFormat, such as a locked or unreadable file, are caught
            // here, so result stays false and ErrorReason holds the message.
            IsConvertingBusy.Value = true;
            bool result = false;
            try {
                result = await Task.Run(() => { return convertWavFormat(wavFile, sampleRate, sampleBits, channels); });
            } catch (Exception ex) {
                _logger.Log($"{ex.Message}".AddCallerInfo(), Category.Exception, Priority.High);
                ErrorReason = ex.Message;
            }
            IsConvertingBusy.Value = false;

            return result;
        }

        /// <summary>
        /// WAVファイルフォーマットを変換します。
        /// </summary>
        /// <param name="wavFile">変換元、変換後は&-変換元.wav</param>
        /// <param name="sampleRate">変換後のサンプルレート</param>
        /// <param name="sampleBits">変換後のサンプルビット数</param>
        /// <param name="channels">変換後のチャンネル数</param>
        /// <returns></returns>
        public bool convertWavFormat(string wavFile, int sampleRate, int sampleBits, int channels)
        {
            var fileInfo = new System.IO.FileInfo(wavFile);
            // Strips the extension: for C:\rec\a.wav, title is "a", giving a.bak and a.opt in the
            // same folder.
            var title = fileInfo.Name.Substring(0, fileInfo.Name.Length - fileInfo.Extension.Length);

            var originalFile = System.IO.Path.Combine(fileInfo.DirectoryName, $"{title}.bak");
            var outputFile = System.IO.Path.Combine(fileInfo.DirectoryName, $"{title}.opt");

            // Builds a PCM target format; for example, 16000, 16, 1 gives 16 kHz, 16-bit mono.
            var outFormat = new WaveFormat(sampleRate, sampleBits, channels);

            // The using blocks end before the moves below, so the source file is released before
            // it is renamed.
            using (var mediaFoundationReader = new MediaFoundationReader(wavFile)) {
                using (var resampler = new MediaFoundationResampler(mediaFoundationReader, outFormat)) {
                    WaveFileWriter.CreateWaveFile(outputFile, resampler);
                }
            }

            // The original is moved aside, the converted file takes its name, and then the backup
            // is deleted. If the second move fails, the source survives as the .bak file.
            // File.Move throws if a .bak already exists.
            System.IO.File.Move(wavFile, originalFile);
            System.IO.File.Move(outputFile, wavFile);
            System.IO.File.Delete(originalFile);

            return true;
        }

        #region IDisposable Support
        /// <summary>
        /// Makes repeated Dispose calls do nothing.
        /// </summary>
        private bool disposedValue = false; // 重複する呼び出しを検出するには

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue) {
                if (disposing)
                {
                    if (playtimer != null) {
                        // The handler is detached before the timer is disposed, and the field is
                        // set to null so a later pass skips this block.
                        playtimer.Elapsed -= Playtimer_Elapsed;
                        playtimer?.Dispose();
                        playtimer = null;
                    }
                    IsPlayingBusy?.Dispose();
                    IsRecordingBusy?.Dispose();
                    IsConvertingBusy?.Dispose();
                    Success?.Dispose();
                    UseLoopBack?.Dispose();
                    UseMicrophone?.Dispose();
                    CurrentTrackPosition?.Dispose();
                }

                disposedValue = true;
            }
        }

        /// <summary>
        /// Runs the managed cleanup once and tells the GC that no finalizer needs to run.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

        /// <summary>
        /// WaveFileReader only opens WAV files. TotalTime comes from the data length and the file's
        /// format.
        /// </summary>
        public TimeSpan GetWavFileDuration(string fileName)
        {
            using ( var reader = new WaveFileReader(fileName))
            {
                return reader.TotalTime;
            }
        }

    }
}
