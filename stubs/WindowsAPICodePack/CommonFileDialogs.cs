// Stand-in for the Windows API Code Pack's Microsoft.WindowsAPICodePack.Dialogs: called members only,
// handing on to WPF's Microsoft.Win32 OpenFileDialog, SaveFileDialog and OpenFolderDialog.
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public enum CommonFileDialogResult { None, Ok, Cancel }

    public class CommonFileDialogFilter
    {
        public CommonFileDialogFilter(string rawDisplayName, string extensionList)
        {
            DisplayName = rawDisplayName;
            ExtensionList = extensionList;
        }

        public string DisplayName { get; }
        public string ExtensionList { get; }
    }

    public abstract class CommonFileDialog : System.IDisposable
    {
        public string InitialDirectory { get; set; }
        public string Title { get; set; }
        public string FileName { get; protected set; }
        public List<CommonFileDialogFilter> Filters { get; } = new List<CommonFileDialogFilter>();

        protected abstract CommonDialog CreateDialog();

        protected abstract void ReadResult(CommonDialog dialog);

        /// <summary>WPF's dialogs hold nothing to release once closed.</summary>
        public void Dispose() { }

        public CommonFileDialogResult ShowDialog()
        {
            var dialog = CreateDialog();
            if (dialog is FileDialog fileDialog)
            {
                fileDialog.InitialDirectory = InitialDirectory;
                fileDialog.Title = Title;
                // Filters go to WPF as DisplayName|ExtensionList unchanged, so the list must
                // already be in WPF's pattern form such as *.wav; the Code Pack also accepts bare
                // extensions and adds them to the shown name.
                fileDialog.Filter = string.Join("|", Filters.Select(f => $"{f.DisplayName}|{f.ExtensionList}"));
            }
            if (dialog.ShowDialog() != true) return CommonFileDialogResult.Cancel;
            ReadResult(dialog);
            return CommonFileDialogResult.Ok;
        }
    }

    public class CommonOpenFileDialog : CommonFileDialog
    {
        public bool IsFolderPicker { get; set; }
        public IEnumerable<string> FileNames { get; private set; } = new string[0];

        protected override CommonDialog CreateDialog() => IsFolderPicker
            ? new OpenFolderDialog { InitialDirectory = InitialDirectory, Title = Title }
            : new OpenFileDialog();

        protected override void ReadResult(CommonDialog dialog)
        {
            if (dialog is OpenFolderDialog folder)
            {
                FileName = folder.FolderName;
                FileNames = folder.FolderNames;
            }
            else
            {
                FileName = ((OpenFileDialog)dialog).FileName;
                FileNames = ((OpenFileDialog)dialog).FileNames;
            }
        }
    }

    public class CommonSaveFileDialog : CommonFileDialog
    {
        protected override CommonDialog CreateDialog() => new SaveFileDialog();

        protected override void ReadResult(CommonDialog dialog) => FileName = ((SaveFileDialog)dialog).FileName;
    }
}
