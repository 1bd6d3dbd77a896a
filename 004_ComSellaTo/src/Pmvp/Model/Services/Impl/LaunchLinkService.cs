/*
 * Opens a link in the phone's web browser through WebBrowserTask; the link is checked with
 * ThrowIfNullOrEmpty first, and Dispose does nothing.
 */
#region ================================================== using =
using Com.SellaTo.Utils;
using Microsoft.Phone.Tasks;
#endregion using

namespace Com.SellaTo.Pmvp.Model.Services.Impl
{
	public class LaunchLinkService: ILaunchLinkService
	{
		#region ================================================== methods =

		public void Dispose () { }

		public void LaunchLink (string link)
		{
			link.ThrowIfNullOrEmpty ("link");

			new WebBrowserTask () {URL = link}.Show ();
		}
		#endregion methods
	}
}
