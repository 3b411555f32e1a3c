/*
 * Saves the WPF application Properties dictionary to a file under the user's local application
 * data folder and loads it back. The folder and file name come from AppConfig, and the file
 * service handles writing and reading.
 */
using synotro.Voice2Text.Contracts.Services;
using synotro.Voice2Text.Core.Contracts.Services;
using synotro.Voice2Text.Models;
using System.Collections;
using System.IO;
using System.Windows;
using System;

namespace synotro.Voice2Text.Services;

public class PersistAndRestoreService : IPersistAndRestoreService
{
    private readonly IFileService   _fileService;
    private readonly AppConfig      _appConfig;
    private readonly string         _localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData );


    public PersistAndRestoreService(IFileService fileService, AppConfig appConfig)
    {
        _fileService    = fileService;
        _appConfig      = appConfig;
    }

    public void PersistData()
    {
        if (Application.Current.Properties != null)
        {
            var folderPath = Path.Combine(_localAppData, _appConfig.ConfigurationsFolder);
            var fileName   = _appConfig.AppPropertiesFileName;

            _fileService.Save( folderPath, fileName, Application.Current.Properties );
        }
    }

    public void RestoreData()
    {
        var folderPath  = Path.Combine(_localAppData, _appConfig.ConfigurationsFolder);
        var fileName    = _appConfig.AppPropertiesFileName;

        var persistedProperties = _fileService.Read<IDictionary>(folderPath, fileName);
        // When the file service returns null, Properties is left unchanged; otherwise each stored
        // pair is added, so this must run before any of those keys is set, since Add throws on a
        // duplicate key.
        if (persistedProperties != null)
            foreach (DictionaryEntry item in persistedProperties)
                Application.Current.Properties.Add(item.Key, item.Value);
    }
}
