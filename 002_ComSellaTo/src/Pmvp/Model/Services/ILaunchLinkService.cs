/*
 * Disposable service contract that opens a link given as a URL string.
 */
using System;

namespace Com.SellaTo.Pmvp.Model.Services
{
    public interface ILaunchLinkService : IDisposable
    {
        void LaunchLink(string url);
    }
}
