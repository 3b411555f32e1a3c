/*
 * Marker type that makes the service show an open-file dialog.
 */
using synotro.CommonDialogService.DialogSettings;

namespace synotro.CommonDialogService.Services.ApiPack
{
    public class ApiPackOpenFileDialogSettings:OpenFileDialogSettings
    {

    }
}
