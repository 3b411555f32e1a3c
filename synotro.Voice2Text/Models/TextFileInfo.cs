using System;
using Reactive.Bindings;

namespace synotro.Voice2Text.Models
{
    /// <summary>
    /// 認識結果テキストの1区間（Start - End とその内容）
    /// </summary>
    public class TextFileInfo : IDisposable
    {
        public ReactiveProperty<bool> Selected { get; set; }
        public ReactiveProperty<int> Seq { get; set; }
        /// <summary>
        /// Start and End hold "hh:mm:ss" text. ConvertToSeconds turns them into playback offsets.
        /// </summary>
        public ReactiveProperty<string> Start { get; set; }
        public ReactiveProperty<string> End { get; set; }
        public ReactiveProperty<string> Contents { get; set; }

        /// <summary>
        /// Properties can be left unset, so each one is disposed only if present.
        /// </summary>
        public void Dispose()
        {
            Selected?.Dispose();
            Seq?.Dispose();
            Start?.Dispose();
            End?.Dispose();
            Contents?.Dispose();
        }
    }
}
