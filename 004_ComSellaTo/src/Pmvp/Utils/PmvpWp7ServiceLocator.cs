/*
 * Registers service implementations with a service locator, pairing each service interface with
 * one concrete class.
 */
using Com.SellaTo.Pmvp.Model.Services;
using Com.SellaTo.Pmvp.Model.Services.Impl;
using Com.SellaTo.Utils;
using Com.SellaTo.Utils.Mobile;

namespace Com.SellaTo.Pmvp.Utils
{
    public static class PmvpWp7ServiceLocator
    {
        public static void AddServices(IServiceLocator locator)
        {
            // AddMapping receives true as its third argument for all eight mappings; what that
            // flag means is decided by the locator.
            locator.AddMapping(typeof(IAppFile), typeof(AppFileWp7Impl), true);
            // ITransientAppStateService resolves to the wrapper over the shared application State
            // dictionary.
            locator.AddMapping(typeof(ITransientAppStateService), typeof(TransientAppStateService), true);
            locator.AddMapping(typeof(IPersistentAppStateService), typeof(PersistentAppStateService), true);
            locator.AddMapping(typeof(IExceptionLogService), typeof(ExceptionLogService), true);
            locator.AddMapping(typeof(ISendMessageService), typeof(SendMessageService), true);
            locator.AddMapping(typeof(ISendEmailService), typeof(SendEmailService), true);
            locator.AddMapping(typeof(ILaunchMarketplaceAppDetailsService), typeof(LaunchMarketplaceAppDetailsService), true);
            locator.AddMapping(typeof(ILaunchLinkService), typeof(LaunchLinkService), true);
        }
    }
}
