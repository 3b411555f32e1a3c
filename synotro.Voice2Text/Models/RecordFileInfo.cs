using System;
using Reactive.Bindings;

namespace synotro.Voice2Text.Models
{
    /// <summary>
    /// 録音ファイル（RelationFile は対応する認識結果のテキストファイル）
    /// </summary>
    public class RecordFileInfo : IDisposable
    {
        /// <summary>
        /// Each property may be left unset by the creator. Dispose tolerates nulls.
        /// </summary>
        public ReactiveProperty<bool> Selected { get; set; }
        public ReactiveProperty<string> FullPath { get; set; }
        public ReactiveProperty<string> DisplayName { get; set; }
        public ReactiveProperty<string> FileType { get; set; }
        public ReactiveProperty<string> Description { get; set; }
        /// <summary>
        /// Duration is display text, while TotalSeconds holds the same length as a number for
        /// calculations.
        /// </summary>
        public ReactiveProperty<string> Duration { get; set; }
        public ReactiveProperty<double> TotalSeconds { get; set; }
        /// <summary>
        /// Full path of the recognition text that belongs to this recording.
        /// </summary>
        public ReactiveProperty<string> RelationFile { get; set; }

        public void Dispose()
        {
            Selected?.Dispose();
            FullPath?.Dispose();
            DisplayName?.Dispose();
            FileType?.Dispose();
            Description?.Dispose();
            Duration?.Dispose();
            TotalSeconds?.Dispose();
            RelationFile?.Dispose();
        }
    }
}
