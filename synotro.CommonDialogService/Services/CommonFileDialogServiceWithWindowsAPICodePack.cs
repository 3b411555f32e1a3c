/*
 * Shows a Code Pack dialog chosen by the concrete settings type and writes the user's choice back
 * into that same settings object. ShowDialog gets a folder picker, open dialog or save dialog from
 * createDialog, runs it, and calls setReturnValues only on an Ok result. Null settings or any
 * other settings type produce no dialog and a false result.
 */
using Microsoft.WindowsAPICodePack.Dialogs;
using synotro.CommonDialogService.Contracts;
using synotro.CommonDialogService.Services.ApiPack;
using System.Collections.Generic;
using System.Linq;

namespace synotro.CommonDialogService.Services
{
    public class CommonFileDialogServiceWithWindowsAPICodePack : ICommonDialogService
    {
        public bool ShowDialog(ICommonDialogSettings settings)
        {
            // The using declaration disposes the dialog when ShowDialog returns, on every path.
            using var dialog = this.createDialog(settings);
            if (dialog == null) { return false; }
            // Cancel and every other result leave the settings untouched and return false.
            switch (dialog.ShowDialog())
            {
                case CommonFileDialogResult.Ok:
                    this.setReturnValues(dialog, settings);
                    return true;

                default:
                    return false;
            }
        }


        private CommonFileDialog? createDialog(ICommonDialogSettings settings)
        {
            if (settings == null) { return null; }

            CommonFileDialog? dialog = null;

            switch (settings)
            {
                case ApiPackFolderBrowsDialogSettings:
                    dialog = new CommonOpenFileDialog()
                    {
                        IsFolderPicker = true,
                    };
                    break;

                case ApiPackOpenFileDialogSettings:
                    dialog = new CommonOpenFileDialog();
                    break;

                case ApiPackSaveFileDialogSettings:
                    dialog = new CommonSaveFileDialog();
                    break;

                default:
                    return null;
            }
            // Only the three listed kinds reach this point; any other type has already returned
            // null.
            dialog.InitialDirectory = settings.InitialDirectory;
            dialog.Title = settings.Title;

            var filters = new List<CommonFileDialogFilter>();

            // Only open and save settings carry a Filter; folder settings return here with no
            // filters. Create throws when the filter splits into an odd number of parts.
            switch (settings)
            {
                case ApiPackOpenFileDialogSettings o:
                    filters = ApiPackDialogFilterCreator.Create(o.Filter);
                    break;

                case ApiPackSaveFileDialogSettings s:
                    filters = ApiPackDialogFilterCreator.Create(s.Filter);
                    break;
                default:
                    return dialog;
            }
            filters.ForEach(f => dialog.Filters.Add(f));



            return dialog;
        }

        private void setReturnValues(CommonFileDialog dialog, ICommonDialogSettings settings)
        {
            switch (settings)
            {
                case ApiPackOpenFileDialogSettings o:
                    o.FileName = dialog.FileName;
                    // Only an open dialog has FileNames, which lists every selected path.
                    o.FileNames = (dialog as CommonOpenFileDialog)?.FileNames.ToList();
                    break;

                case ApiPackSaveFileDialogSettings s:
                    s.FileName = dialog.FileName;
                    break;

                case ApiPackFolderBrowsDialogSettings s:
                    // With IsFolderPicker set, the dialog's FileName is the chosen folder's path.
                    s.SelectedFolderPath = dialog.FileName;
                    break;

                default:
                    return;
            }

        }

    }
}
