/*
 * The compiler supplies the three optional arguments at each call site, so callers pass only the
 * message; Path.GetFileName keeps the source file's name and drops its folder path.
 */
using System.IO;
using System.Runtime.CompilerServices;

namespace synotro.Voice2Text.Core.Helpers
{
    public static class StringExtensions
    {
        /// <summary>
        /// ログ用にメッセージへ呼び出し元（メンバー名、ファイル名、行番号）を付け加えます。
        /// </summary>
        public static string AddCallerInfo(this string message,
            [CallerMemberName] string memberName = "",
            [CallerFilePath] string sourceFilePath = "",
            [CallerLineNumber] int sourceLineNumber = 0)
            => $"{memberName} ({Path.GetFileName(sourceFilePath)}:{sourceLineNumber}) {message}";
    }
}
