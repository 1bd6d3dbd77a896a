/*
 * Exposes whether the app is running as a trial, and can be disposed.
 */
using System;

namespace Com.SellaTo.Pmvp.Model.Services
{
  public interface ITrialModeService : IDisposable
  {
    #region Properties

    bool IsTrial { get; }

    #endregion
  }
}
