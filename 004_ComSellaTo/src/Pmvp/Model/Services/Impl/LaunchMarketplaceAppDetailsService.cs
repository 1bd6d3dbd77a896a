/*
 * Shows the Marketplace details page through MarketplaceDetailTask. No content identifier is set,
 * so the page is the one for the running app. Dispose holds nothing to release.
 */
#region ================================================== using =
using Com.SellaTo.Pmvp.Model.Services;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Tasks;
#endregion using

namespace Com.SellaTo.Pmvp.Model.Services.Impl
{
	public class LaunchMarketplaceAppDetailsService: ILaunchMarketplaceAppDetailsService
	{
		#region ================================================== fields and properties =
		#endregion fields and properties

		#region ================================================== methods =

		public void Dispose ()
		{
		}

		public void Launch ()
		{
			new MarketplaceDetailTask ().Show ();
		}
		#endregion methods
	}
}
