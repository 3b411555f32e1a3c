// Stand-in for the Azure Speech SDK (Microsoft.CognitiveServices.Speech): called members only. The Azure
// service cannot be reached here, so the recognizer reads the WAV file itself, finds the stretches of
// sound between silences and reports each as one phrase with its real offset and duration; the text
// describes the stretch (language and length). An unreadable file ends in Canceled with an error.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.CognitiveServices.Speech.Audio;
using NAudio.Wave;

namespace Microsoft.CognitiveServices.Speech
{
    /// <summary>
    /// Prism aside, the SDK's ResultReason also has NoMatch among others; this stub never reports
    /// it, so every stretch of sound becomes RecognizedSpeech even when it holds no words.
    /// </summary>
    public enum ResultReason { RecognizingSpeech, RecognizedSpeech }

    public enum CancellationReason { Error, EndOfStream }

    public class SpeechConfig
    {
        public string SpeechRecognitionLanguage { get; set; } = "en-US";

        /// <summary>The stand-in reaches no service, so the key and region go nowhere.</summary>
        public static SpeechConfig FromSubscription(string subscriptionKey, string region) => new SpeechConfig();
    }

    public class SpeechRecognitionResult
    {
        internal SpeechRecognitionResult(ResultReason reason, string text, TimeSpan offset, TimeSpan duration)
        {
            Reason = reason;
            Text = text;
            OffsetInTicks = offset.Ticks;
            Duration = duration;
        }

        public ResultReason Reason { get; }
        public string Text { get; }
        public long OffsetInTicks { get; }
        public TimeSpan Duration { get; }
    }

    public class SessionEventArgs : EventArgs { }

    public class SpeechRecognitionEventArgs : EventArgs
    {
        internal SpeechRecognitionEventArgs(SpeechRecognitionResult result) => Result = result;
        public SpeechRecognitionResult Result { get; }
    }

    public class SpeechRecognitionCanceledEventArgs : EventArgs
    {
        internal SpeechRecognitionCanceledEventArgs(CancellationReason reason, string errorDetails)
        {
            Reason = reason;
            ErrorDetails = errorDetails;
        }

        public CancellationReason Reason { get; }
        public string ErrorDetails { get; }
    }

    public class SpeechRecognizer : IDisposable
    {
        private const double WindowSeconds = 0.02;
        private const float SoundLevel = 0.02f;
        private const double GapSeconds = 0.3;

        private readonly SpeechConfig _config;
        private readonly AudioConfig _audio;
        private Task _worker = Task.CompletedTask;
        private volatile bool _stop;

        public SpeechRecognizer(SpeechConfig speechConfig, AudioConfig audioConfig)
        {
            _config = speechConfig;
            _audio = audioConfig;
        }

        public event EventHandler<SpeechRecognitionEventArgs> Recognizing;
        public event EventHandler<SpeechRecognitionEventArgs> Recognized;
        public event EventHandler<SpeechRecognitionCanceledEventArgs> Canceled;
        public event EventHandler<SessionEventArgs> SessionStarted;
        public event EventHandler<SessionEventArgs> SessionStopped;

        public Task StartContinuousRecognitionAsync()
        {
            _stop = false;
            _worker = Task.Run(run);
            return Task.CompletedTask;
        }

        public Task StopContinuousRecognitionAsync()
        {
            _stop = true;
            return _worker;
        }

        private void run()
        {
            SessionStarted?.Invoke(this, new SessionEventArgs());
            try
            {
                foreach (var (start, end) in findStretches(_audio.FileName))
                {
                    // A stop breaks out here yet still raises Canceled with EndOfStream below;
                    // with the SDK, a stop ends with SessionStopped and no Canceled.
                    if (_stop) break;
                    var text = $"{_config.SpeechRecognitionLanguage} {(end - start).TotalSeconds:0.00}s";
                    // Each stretch raises Recognizing once, with the same text as the following
                    // Recognized; the SDK raises Recognizing repeatedly with growing partial text
                    // while a phrase is spoken.
                    Recognizing?.Invoke(this, new SpeechRecognitionEventArgs(
                        new SpeechRecognitionResult(ResultReason.RecognizingSpeech, text, start, end - start)));
                    Recognized?.Invoke(this, new SpeechRecognitionEventArgs(
                        new SpeechRecognitionResult(ResultReason.RecognizedSpeech, text, start, end - start)));
                }
                Canceled?.Invoke(this, new SpeechRecognitionCanceledEventArgs(CancellationReason.EndOfStream, string.Empty));
            }
            catch (Exception ex)
            {
                Canceled?.Invoke(this, new SpeechRecognitionCanceledEventArgs(CancellationReason.Error, ex.Message));
            }
            SessionStopped?.Invoke(this, new SessionEventArgs());
        }

        /// <summary>
        /// Splits the file into 20 ms windows; a window is sound when its RMS reaches SoundLevel, and
        /// silences shorter than GapSeconds do not end a stretch.
        /// </summary>
        private static List<(TimeSpan, TimeSpan)> findStretches(string fileName)
        {
            var stretches = new List<(TimeSpan, TimeSpan)>();
            using var reader = new WaveFileReader(fileName);
            var samples = reader.ToSampleProvider();
            var window = new float[Math.Max(1, (int)(reader.WaveFormat.SampleRate * WindowSeconds)) * reader.WaveFormat.Channels];
            double position = 0, soundStart = -1, soundEnd = -1;
            int read;
            while ((read = samples.Read(window)) > 0)
            {
                double sum = 0;
                for (var i = 0; i < read; i++) sum += window[i] * window[i];
                var length = (double)read / window.Length * WindowSeconds;
                if (Math.Sqrt(sum / read) >= SoundLevel)
                {
                    if (soundStart >= 0 && position - soundEnd >= GapSeconds)
                    {
                        stretches.Add((TimeSpan.FromSeconds(soundStart), TimeSpan.FromSeconds(soundEnd)));
                        soundStart = -1;
                    }
                    if (soundStart < 0) soundStart = position;
                    soundEnd = position + length;
                }
                position += length;
            }
            if (soundStart >= 0) stretches.Add((TimeSpan.FromSeconds(soundStart), TimeSpan.FromSeconds(soundEnd)));
            return stretches;
        }

        public void Dispose() => _stop = true;
    }
}

namespace Microsoft.CognitiveServices.Speech.Audio
{
    public class AudioConfig : IDisposable
    {
        internal string FileName { get; private set; }

        public static AudioConfig FromWavFileInput(string fileName) => new AudioConfig { FileName = fileName };

        public void Dispose() { }
    }
}
