namespace synotro.Voice2Text.Models
{
    /// <summary>
    /// 対象：最新ファイル、記録から選択、直接指定
    /// </summary>
    public enum TargetType
    {
        /// <summary>
        /// Chooses whether targets come from the newest file, the history list, or a file picked
        /// directly.
        /// </summary>
        Latest,
        History,
        Specific
    }
}
