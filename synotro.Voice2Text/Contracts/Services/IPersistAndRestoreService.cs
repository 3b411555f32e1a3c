namespace synotro.Voice2Text.Contracts.Services;

public interface IPersistAndRestoreService
{
    /// <summary>
    /// PersistData runs at exit. RestoreData runs when the shell is created.
    /// </summary>
    void PersistData();

    void RestoreData();
}
