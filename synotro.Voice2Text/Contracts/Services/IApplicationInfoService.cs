using System;
using synotro.Voice2Text.Models;
using Reactive.Bindings;

namespace synotro.Voice2Text.Contracts.Services;

public interface IApplicationInfoService
{
    /// <summary>
    /// Holds the newest notification so views can bind to it.
    /// </summary>
    ReactiveProperty<NotificationInfo> LatestMessage { get; set; }

    Version GetVersion();

    void SetMessage(string message);
}
