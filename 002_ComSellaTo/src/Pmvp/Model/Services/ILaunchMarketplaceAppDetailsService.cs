/*
 * Disposable service contract exposing one parameterless Launch method.
 */
using System;

namespace Com.SellaTo.Pmvp.Model.Services
{
    public interface ILaunchMarketplaceAppDetailsService : IDisposable
    {
        void Launch();
    }
}
