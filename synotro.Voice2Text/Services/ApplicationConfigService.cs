/*
 * Reads and writes string settings in the WPF application-wide Properties dictionary, which the
 * persist-and-restore service saves to a file and reloads.
 */
using synotro.Voice2Text.Contracts.Services;
using System;
using System.Windows;

namespace synotro.Voice2Text.Services;

public class ApplicationConfigService : IApplicationConfigService
{
    /// <summary>
    /// A missing key or a null entry yields null.
    /// </summary>
    public string GetCurrentItem( string key ) 
        => Application.Current.Properties[ key ]?.ToString();

    /// <summary>
    /// A null value is rejected with false and leaves any stored entry unchanged; otherwise the key
    /// is added or overwritten and true is returned.
    /// </summary>
    public bool SetItem( string key, string value )
    {
        if ( value is not null )
        {
            if ( !Application.Current.Properties.Contains( key ) )
                Application.Current.Properties.Add( key, value );
            else
                Application.Current.Properties[ key ] = value;

            return true;
        }
        return false;
    }
}
