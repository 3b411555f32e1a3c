using Reactive.Bindings;

namespace synotro.Voice2Text.Models
{
    public class NotificationInfo
    {
        /// <summary>
        /// Holds a "yyyyMMddHHmmss" stamp, which sorts in time order as a plain string.
        /// </summary>
        public ReactiveProperty<string> NotificationDate { get; set; }
        public ReactiveProperty<string> NotificationMessage { get; set; }
        public ReactiveProperty<string> NotificationType { get; set; }
    }
}
