/*
 * Folder picker settings; after an Ok result the service writes the chosen folder's path into
 * SelectedFolderPath.
 */
using synotro.CommonDialogService.Contracts;
using synotro.CommonDialogService.DialogSettings;

namespace synotro.CommonDialogService.Services.ApiPack
{
    public class ApiPackFolderBrowsDialogSettings:DialogSettingsBase
    {
        public string SelectedFolderPath { get; set; }=string.Empty;
    }
}
