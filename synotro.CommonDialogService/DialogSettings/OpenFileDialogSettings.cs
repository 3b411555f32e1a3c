using System.Collections.Generic;

namespace synotro.CommonDialogService.DialogSettings
{
    /// <summary>
    /// Settings for an open-file dialog; FileName and FileNames are filled when it is confirmed.
    /// </summary>
    public class OpenFileDialogSettings : DialogSettingsBase
    {
        public string Filter { get; set; } = string.Empty;
        public int FilterIndex { get; set; }
        public string FileName { get; set; } = string.Empty;
        public List<string> FileNames { get; set; } = new List<string>();
    }
}
