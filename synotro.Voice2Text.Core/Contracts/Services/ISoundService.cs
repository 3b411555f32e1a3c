/*
 * Declares the sound operations callers use: Play, Start and Stop on a list of file names,
 * converting a WAV file's format and reading a WAV file's duration. Busy flags and the current
 * track position are ReactiveProperty values that observers can follow, and ErrorReason is a plain
 * string.
 */
using System;
using System.Threading.Tasks;
using Reactive.Bindings;

namespace synotro.Voice2Text.Core.Contracts.Services
{
    public interface ISoundService
    {
        ReactiveProperty<bool> IsPlayingBusy { get; set; }
        ReactiveProperty<bool> IsRecordingBusy { get; set; }
        ReactiveProperty<bool> IsConvertingBusy { get; set; }
        string ErrorReason { get; set; }
        ReactiveProperty<bool> UseLoopBack { get; set; }
        ReactiveProperty<bool> UseMicrophone { get; set; }
        ReactiveProperty<double> CurrentTrackPosition { get; set; }

        Task<bool> Play(string playFile, double skipOver, double take);
        void PlayStop();
        void Start(string[] saveFiles);
        void Stop();
        Task<bool> ConvertWavFormat(string wavFile, int sampleRate, int sampleBits, int channels);
        TimeSpan GetWavFileDuration(string fileName);
    }
}
