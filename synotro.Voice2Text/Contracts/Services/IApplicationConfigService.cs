namespace synotro.Voice2Text.Contracts.Services;

public interface IApplicationConfigService
{
    /// <summary>
    /// Reads the configuration value stored under the key.
    /// </summary>
    string GetCurrentItem(string key);

    /// <summary>
    /// Stores the value under the key. The bool reports whether the store succeeded.
    /// </summary>
    bool SetItem(string key, string value);
}
