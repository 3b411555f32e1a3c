/*
 * Marker type that makes the service show a save-file dialog.
 */
using synotro.CommonDialogService.DialogSettings;

namespace synotro.CommonDialogService.Services.ApiPack
{
    public class ApiPackSaveFileDialogSettings:SaveFileDialogSettings
    {
    }
}
