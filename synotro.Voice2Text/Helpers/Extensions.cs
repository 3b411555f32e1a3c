using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using Prism.Regions;
using synotro.Voice2Text.Core.Helpers;

namespace synotro.Voice2Text.Helpers
{
    public static class Extensions
    {
        /// <summary>
        /// メッセージなしで呼び出し元の情報だけを返します。
        /// </summary>
        public static string AddCallerInfo(
            [CallerLineNumber] int sourceLineNumber = 0,
            [CallerMemberName] string memberName = "",
            [CallerFilePath] string sourceFilePath = "")
            => string.Empty.AddCallerInfo(memberName, sourceFilePath, sourceLineNumber);

        /// <summary>
        /// メッセージに呼び出し元の情報を付け加えます。
        /// </summary>
        public static string AddCallerInfo(this string message,
            [CallerMemberName] string memberName = "",
            [CallerFilePath] string sourceFilePath = "",
            [CallerLineNumber] int sourceLineNumber = 0)
            => StringExtensions.AddCallerInfo(message, memberName, sourceFilePath, sourceLineNumber);

        /// <summary>
        /// Null items are skipped. A null collection throws.
        /// </summary>
        public static void DisposeAll<T>(this IEnumerable<T> items) where T : IDisposable
        {
            foreach (var item in items) item?.Dispose();
        }

        /// <summary>
        /// "C:\a\O20240101120000.wav" → "O20240101120000.wav"
        /// </summary>
        public static string FullpathToBaseFileName(this string fullpath) => Path.GetFileName(fullpath);

        /// <summary>
        /// "C:\a\O20240101120000.wav" → "O20240101120000"
        /// </summary>
        public static string FullpathToBaseFileNameWithoutExtension(this string fullpath) => Path.GetFileNameWithoutExtension(fullpath);

        /// <summary>
        /// "hh:mm:ss" 形式の文字列
        /// </summary>
        public static string TimeSpanToString(this TimeSpan timeSpan) => timeSpan.ToString(@"hh\:mm\:ss");

        /// <summary>
        /// "yyyyMMddHHmmss" を日時の表示形式にします。日時でなければそのまま返します。
        /// </summary>
        public static string ConvertToDateTimeFormat(this string stamp)
            => DateTime.TryParseExact(stamp, "yyyyMMddHHmmss", CultureInfo.InvariantCulture, DateTimeStyles.None, out var dt)
                ? dt.ToString("g")
                : stamp;

        /// <summary>
        /// "hh:mm:ss" を秒にします。空白や時刻でない値は 0 です。
        /// </summary>
        public static double ConvertToSeconds(this string time)
            => TimeSpan.TryParse(time, CultureInfo.InvariantCulture, out var ts) ? ts.TotalSeconds : 0;

        /// <summary>
        /// 表示中のページへの移動は行いません。
        /// </summary>
        public static bool CanNavigate(this IRegionNavigationService navigationService, string target)
            => navigationService.Journal.CurrentEntry?.Uri.OriginalString != target;
    }
}
