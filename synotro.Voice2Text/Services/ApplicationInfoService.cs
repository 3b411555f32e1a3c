/*
 * Keeps an in-memory list of timestamped notifications and publishes the newest one through
 * LatestMessage for binding. SetMessage appends a message and then recomputes the latest, while
 * GetVersion reads the file version of the running assembly.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using synotro.Voice2Text.Contracts.Services;
using synotro.Voice2Text.Models;
using synotro.Voice2Text.Properties;
using Reactive.Bindings;

namespace synotro.Voice2Text.Services;

public class ApplicationInfoService : IApplicationInfoService
{
    public ObservableCollection<NotificationInfo>   _message;
    public ReactiveProperty<NotificationInfo>       LatestMessage { get; set; }
    public ReactiveProperty<int>                    NotifyCount { get; set; }

    public ApplicationInfoService()
    {
        _message = new ObservableCollection<NotificationInfo>();
        // Starts with an all-empty notification so LatestMessage.Value is not null before the
        // first SetMessage.
        LatestMessage = new ReactiveProperty<NotificationInfo>(
            new NotificationInfo()
            {
                NotificationDate    = new ReactiveProperty<string>( string.Empty ),
                NotificationMessage = new ReactiveProperty<string>( string.Empty ),
                NotificationType    = new ReactiveProperty<string>( string.Empty ),
            }
        );
    }

    public Version GetVersion()
    {
        var info    = FileVersionInfo.GetVersionInfo( Assembly.GetExecutingAssembly().Location );
        var version = new Version( info.FileVersion );
        return version;
    }

    public void SetMessage( string message )
    {
        // The fixed-width yyyyMMddHHmmss local-time stamp sorts as text in time order, which the
        // ordering below relies on.
        var workMessage = new NotificationInfo()
        {
            NotificationDate    = new ReactiveProperty<string>(DateTime.Now.ToString("yyyyMMddHHmmss") ),
            NotificationMessage = new ReactiveProperty<string>(message),
            NotificationType    = new ReactiveProperty<string>( string.Empty ),
        };
        // Nothing here removes entries, so the list grows with each call.
        _message.Add( workMessage );

        // The newest message by timestamp becomes the latest; within one second, the last added.
        // The list was just added to, so the result is never null.
        var latestMessage = _message
            .OrderBy(x => x.NotificationDate.Value)
            .LastOrDefault();
        LatestMessage.Value = latestMessage;
        
    }
}
