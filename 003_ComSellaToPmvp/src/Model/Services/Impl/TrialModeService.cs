/*
 * Reads the marketplace license once, when the service is built, and keeps the trial flag for the
 * object's lifetime; Dispose does nothing.
 */
using Microsoft.Phone.Marketplace;
using Com.SellaTo.Utils;

namespace Com.SellaTo.Pmvp.Model.Services.Impl
{
  public class TrialModeService : ITrialModeService
  {
    public TrialModeService()
    {
      LicenseInformation licenseInformation = new LicenseInformation();
      IsTrial = licenseInformation.IsTrial();
    }

    public void Dispose()
    {
    }

    public bool IsTrial { get; private set; }
  }
}
