using synotro.CommonDialogService.Contracts;

namespace synotro.CommonDialogService.DialogSettings
{
    /// <summary>
    /// Values shared by every dialog.
    /// </summary>
    public abstract class DialogSettingsBase : ICommonDialogSettings
    {
        public string InitialDirectory { get; set; } = string.Empty;
        public string Title { get; set; } = string.Empty;
    }
}
