/*
 * Provides the notification popup's text by mirroring the latest notification held by the
 * application info service and turning it into a display string in Message. The constructor wires
 * the mirror and its subscription, so Message is filled as soon as the view model exists and then
 * follows each change. IsOpenChangedCommand is bound to the popup's open state and does nothing
 * beyond logging.
 */
using synotro.Voice2Text.Contracts.Services;
using synotro.Voice2Text.Helpers;
using synotro.Voice2Text.Models;
using synotro.Voice2Text.Properties;
using Prism.Commands;
using Prism.Logging;
using Prism.Mvvm;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using System;

namespace synotro.Voice2Text.ViewModels
{
    public class NotificationViewModel : BindableBase
    {
        #region "メンバー変数"

        private ILoggerFacade _logger;
        private readonly IApplicationInfoService _applicationInfoService;

        #endregion

        #region "プロパティ"

        public DelegateCommand<object> IsOpenChangedCommand { get; private set; }

        public ReactiveProperty<NotificationInfo> LatestMessage { get; set; }

        public ReactiveProperty<string> Message { get; set; } = new ReactiveProperty<string>(string.Empty);

        #endregion

        #region "コンストラクタ"

        public NotificationViewModel(ILoggerFacade logger, IApplicationInfoService applicationInfoService)
        {
            _logger = logger;
            _applicationInfoService = applicationInfoService;

            // 最終メッセージ
            LatestMessage = _applicationInfoService.LatestMessage.ToReactivePropertyAsSynchronized(m => m.Value);

            // LatestMessage is two-way synchronized with the service's LatestMessage.Value, so
            // each notification published there arrives here. ReactiveProperty replays its latest
            // value to new subscribers by default, so this handler also runs once immediately with
            // the current value.
            LatestMessage.Subscribe(x =>
            {
                // Null, empty or whitespace-only text is replaced by the msgNoMessage resource
                // string, so the popup never shows a blank message.
                if (string.IsNullOrWhiteSpace(x.NotificationMessage.Value))
                {
                    Message.Value = Voice2Text.Properties.Resources.msgNoMessage;
                }
                else
                {
                    Message.Value = x.NotificationMessage.Value;
                }
            });

            #region "コマンド"

            // IsOpenChanged
            IsOpenChangedCommand = new DelegateCommand<object>(
                (o) => this.OnIsOpenChanged(o),
                o => true
            );

            #endregion
        }

        #endregion

        #region "メソッド"

        private void OnIsOpenChanged(object obj)
        {
            _logger.Log(Extensions.AddCallerInfo(), Category.Debug, Priority.None);

            try
            {
                // The cast result is discarded. A non-bool argument, including null, which cannot
                // unbox to bool, throws and is logged below.
                _ = (bool)obj;
            }
            catch (Exception e)
            {
                _logger.Log(Extensions.AddCallerInfo(e.Message), Category.Exception, Priority.High);
            }
        }

        #endregion
    }
}
