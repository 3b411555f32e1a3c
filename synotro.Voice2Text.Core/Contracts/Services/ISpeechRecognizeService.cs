using System.Collections.Generic;
using System.Threading.Tasks;
using Reactive.Bindings;

namespace synotro.Voice2Text.Core.Contracts.Services
{
    /// <summary>
    /// Recognizes TargetFiles[i] into ResultFiles[i]. Start returns false when the run could not
    /// start; the end of a run is IsBusy going false.
    /// </summary>
    public interface ISpeechRecognizeService
    {
        ReactiveProperty<string> SubscriptionKey { get; set; }
        ReactiveProperty<string> Region { get; set; }
        ReactiveProperty<string> RecognitionLanguage { get; set; }
        Dictionary<string, string> SupportLanguages { get; }
        List<string> TargetFiles { get; }
        List<string> ResultFiles { get; }
        ReactiveProperty<bool> IsBusy { get; set; }
        ReactiveProperty<bool> IsConnecting { get; set; }
        ReactiveProperty<bool> CancelRecognition { get; set; }
        ReactiveProperty<bool> Success { get; set; }
        ReactiveProperty<string> CurrentWord { get; set; }
        ReactiveProperty<string> Sentence { get; set; }
        ReactiveProperty<string> ErrorReason { get; set; }

        Task<bool> Start();
        void Cancel();
    }
}
