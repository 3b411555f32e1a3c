/*
 * Contract for showing a dialog described by a settings object.
 */
namespace synotro.CommonDialogService.Contracts
{
    public interface ICommonDialogService
    {
        bool ShowDialog(ICommonDialogSettings settings);


    }
}
