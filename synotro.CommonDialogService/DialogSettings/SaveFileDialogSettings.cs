namespace synotro.CommonDialogService.DialogSettings
{
    /// <summary>
    /// Settings for a save-file dialog; FileName is filled when it is confirmed.
    /// </summary>
    public class SaveFileDialogSettings : DialogSettingsBase
    {
        public string Filter { get; set; } = string.Empty;
        public string FileName { get; set; } = string.Empty;
    }
}
