/*
 * Supplies the help view's page address: each time Prism navigates here, OnNavigatedTo builds a
 * URI from the HelpPageUri resource and publishes it through the bindable NavUri property. Because
 * IsNavigationTarget accepts every request, repeated visits reuse one instance and recompute
 * NavUri each time.
 */
using synotro.Voice2Text.Contracts.Services;
using synotro.Voice2Text.Helpers;
using synotro.Voice2Text.Properties;
using Prism.Logging;
using Prism.Mvvm;
using Prism.Regions;
using System;

namespace synotro.Voice2Text.ViewModels
{
    public class HelpViewModel : BindableBase, INavigationAware
    {
        #region "メンバー変数"

        private ILoggerFacade _logger;
        private readonly IApplicationConfigService _applicationConfigService;
        private readonly IApplicationInfoService _applicationInfoService;


        #endregion

        #region "プロパティ"

        private Uri _navUri;
        public Uri NavUri
        {
            get => _navUri;
            set => SetProperty(ref _navUri, value);
        }

        #endregion

        #region "コンストラクタ"

        public HelpViewModel(ILoggerFacade logger, IApplicationConfigService applicationConfigService, IApplicationInfoService applicationInfoService)
        {
            _logger = logger;
            _applicationConfigService = applicationConfigService;
            _applicationInfoService = applicationInfoService;
        }

        #endregion

        #region "メソッド"

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            _logger.Log(Extensions.AddCallerInfo(), Category.Debug, Priority.None);

            try
            {
                // A fresh GUID in the query makes each string differ. SetProperty raises
                // PropertyChanged only when the new value is unequal to the old one, so the view
                // is notified on every visit, even when the resource address is unchanged.
                var uriString = Properties.Resources.HelpPageUri + "?refreshToken=" + Guid.NewGuid().ToString();
                NavUri = new Uri(uriString);
            }
            catch (Exception e)
            {
                // An invalid address makes the Uri constructor throw; the message is logged and
                // NavUri keeps its previous value.
                _logger.Log(Extensions.AddCallerInfo(e.Message), Category.Exception, Priority.High);
            }
        }

        /// <summary>
        /// Returning true makes Prism reuse this instance for every navigation request to this
        /// view.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            _logger.Log(Extensions.AddCallerInfo(), Category.Debug, Priority.None);

            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            _logger.Log(Extensions.AddCallerInfo(), Category.Debug, Priority.None);
        }

        #endregion

    }
}
