/*
 * Initial folder and title applied to every dialog the service builds.
 */
namespace synotro.CommonDialogService.Contracts
{
    public interface ICommonDialogSettings
    {
        string InitialDirectory { get; set; }
        string Title { get; set; }
    }
}
