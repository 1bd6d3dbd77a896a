#region ================================================== using =
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Com.SellaTo.Pmvp.Ui.Views.Impl.ViewModels;
using System.Threading;
#endregion using

namespace Com.SellaTo.Utils.Mobile
{
	/// <summary>
	/// Does init work on basis of NavigationService event Navigated and check for AbstractViewModel.IsAssociatedWithViewFacadeAndPage attrib.
	/// </summary>
	public class NavigationHelper
	{
		#region ================================================== fields and properties =
		/// <summary>
		/// Keyed by page type; the constructor taking mappings throws on duplicate page types,
		/// while AddMapping silently replaces an existing entry.
		/// </summary>
		private readonly Dictionary<Type, NavigationHelperMapping> m_PageTypeToMapping;
		#endregion fields and properties

		#region ================================================== properties =

		public NavigationService NavigationService
		{
			get
			{
				return myNavigationService;
			}
			set
			{
				// Unhook the old service before swapping so a replaced service no longer drives
				// CurrentPage through the Navigated handler.
				if (myNavigationService != null) UnregisterNavigationService();
				myNavigationService = value;
				if (myNavigationService != null) RegisterNavigationService();
			}
		}
		private NavigationService myNavigationService;

		public PhoneApplicationPage CurrentPage
		{
			get
			{
				return myCurrentPage;
			}
			set
			{
				// Same page again is a no-op, so the event and the service hookup are not redone
				// on repeated navigations to one page.
				if (Object.ReferenceEquals(myCurrentPage, value)) return;

				myCurrentPage = value;

				// Follows the page's own NavigationService, which also moves the Navigated
				// subscription to it; without a page the service is kept, so navigation is still
				// followed.
				if (myCurrentPage != null) NavigationService = myCurrentPage.NavigationService;

				// Releases any thread blocked in WaitForCurrentPage; clearing the page blocks them
				// again.
				if (myCurrentPage != null) m_CurrentPageMre.Set();
				else m_CurrentPageMre.Reset();
			}
		}
		private PhoneApplicationPage myCurrentPage;
		#endregion properties

		#region ================================================== events =

		/// <summary>
		/// Starts with an empty delegate so raising it never needs a null check.
		/// </summary>
		public event NavigatedEventHandler Navigated = delegate { };
		#endregion events

		#region ================================================== methods =

		public NavigationHelper ()
		{
			m_PageTypeToMapping = new Dictionary<Type, NavigationHelperMapping> ();
		}

		public NavigationHelper (IEnumerable<NavigationHelperMapping> mappings)
		{
			mappings.ThrowIfNull ("mappings");
			m_PageTypeToMapping = mappings.ToDictionary (m => m.PageType);
		}
		
		public void AddMapping (NavigationHelperMapping mapping)
		{
			m_PageTypeToMapping[mapping.PageType] = mapping;
		}

		/// <summary>Wire up events on navigation service.</summary>
		private void RegisterNavigationService ()
		{
			if (myNavigationService == null) return;

			myNavigationService.Navigated += myNavigationService_Navigated;
		}
		
		private void myNavigationService_Navigated (object sender, NavigationEventArgs e)
		{
			// Non-page content sets CurrentPage to null, which resets the wait event.
			CurrentPage = e.Content as PhoneApplicationPage;
			Navigated(sender, e);
		}

		/// <summary>Unwire all events on navigation service.</summary>
		private void UnregisterNavigationService ()
		{
			if (myNavigationService == null) return;

			myNavigationService.Navigated -= myNavigationService_Navigated;
		}

		public void NavigateTo<PageType> () where PageType: PhoneApplicationPage
		{
			NavigateTo<PageType> (null);
		}

		public void NavigateTo<PageType> (IList<KeyValuePair<string, string>> parms)
			where PageType: PhoneApplicationPage
		{
			// If called off the UI thread, the call is re-posted to the page's dispatcher and this
			// invocation returns; CurrentPage must already be set or this throws.
			if (AppExtensions.InvokeIfRequired (CurrentPage.Dispatcher, () => NavigateTo<PageType> (parms))) return;

			Type type = typeof (PageType);

			if (!m_PageTypeToMapping.ContainsKey (type))
				throw new KeyNotFoundException ("No mapping found for {0}".FormatWith (type.Name));

			StringBuilder sb = new StringBuilder ();

			sb.Append (m_PageTypeToMapping[type].PageUrl);

			// Values are escaped; e.g. [("id","5"),("m","x y")] gives "/Page.xaml?id=5&m=x%20y" for
			// a PageUrl of "/Page.xaml".
			if (parms != null && parms.Count > 0)
			{
				sb.Append ('?');
				foreach (KeyValuePair<string, string> kvp in parms)sb.AppendFormat ("{0}={1}&", kvp.Key, Uri.EscapeDataString (kvp.Value));
				sb.Remove (sb.Length - 1, 1); // remove last '&'
			}

			NavigationService.Navigate (new Uri (sb.ToString (), UriKind.Relative));
		}

		/// <summary>Invokes the mapped wire-up action for the given page, unless the page's view model
		/// is already associated with its view facade and page.</summary>
		/// <param name="page">The page which you wish to wire up</param>
		/// <returns>If <paramref name="page"/> was already wired up, then returns false, else true.</returns>
		public bool WireToPresenter (PhoneApplicationPage page)
		{
			page.ThrowIfNull ("page");

			AbstractViewModel viewModel = page.DataContext as AbstractViewModel;
			
			// A view model already associated means the page was wired before, so repeated
			// OnNavigatedTo calls do not wire twice.
			if (viewModel != null && viewModel.IsAssociatedWithViewFacadeAndPage) return false;

			Type pageType = page.GetType ();

			NavigationHelperMapping mapping;
			// An unmapped page type is an error here rather than a silent skip.
			if (!m_PageTypeToMapping.TryGetValue (pageType, out mapping)) throw new Exception (
				"Could not wire up page {0}".FormatWith (page.GetType ().Name));

			mapping.WireToViewFacadeAndPresenter (page);

			return true;
		}
		#endregion methods

		/// <summary>Set while a current page is available.</summary>
		private readonly ManualResetEvent m_CurrentPageMre = new ManualResetEvent (false);

		/// <summary>
		/// Blocks until a page is set; calling this on the UI thread before any navigation can
		/// hang, since the event is set by navigation on that thread.
		/// </summary>
		public PhoneApplicationPage WaitForCurrentPage ()
		{
			m_CurrentPageMre.WaitOne ();
			return CurrentPage;
		}
	}

	/// <summary>
	/// Ties a page type to its relative URL and to the action that wires the page to its view
	/// facade and presenter.
	/// </summary>
	public class NavigationHelperMapping
	{
		public Type PageType { get; set; }

		public string PageUrl { get; set; }

		public Action<PhoneApplicationPage> WireToViewFacadeAndPresenter { get; set; }

		public NavigationHelperMapping (Type pageType, string url, Action<PhoneApplicationPage> wireAction)
		{
			PageType = pageType;
			PageUrl = url;
			WireToViewFacadeAndPresenter = wireAction;
		}
	}
}
