namespace synotro.Voice2Text.Models;

public class AppConfig
{
    /// <summary>
    /// Folder name for the configuration files.
    /// </summary>
    public string ConfigurationsFolder { get; set; }

    /// <summary>
    /// File name for the saved application properties.
    /// </summary>
    public string AppPropertiesFileName { get; set; }
}
