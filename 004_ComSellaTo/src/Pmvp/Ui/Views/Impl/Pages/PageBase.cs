#region ================================================== using =
using System;
using Microsoft.Phone.Controls;
using System.Windows;
using System.Windows.Navigation;
using Microsoft.Phone.Shell;
using Com.SellaTo.Pmvp.Ui.Views.Impl.ViewModels;
using Com.SellaTo.Utils;
using Com.SellaTo.Utils.Mobile;
#endregion using

namespace Com.SellaTo.Pmvp.Ui.Views.Impl.Pages
{
	public class PageBase<TViewModel>: PhoneApplicationPage where TViewModel: AbstractViewModel
	{
		#region ================================================== events =
		/// <summary>The page has been navigated to and wired up to its presenter.</summary>
		public event Action PageLoaded = delegate { };

		/// <summary>The page has been navigated to and shown to UI.</summary>
		public event Action Shown = delegate { };

		/// <summary>The page has been "navigated from."</summary>
		public event Action Hidden = delegate { };
		#endregion events

		#region ================================================== fields and properties =
		public TViewModel ViewModel
		{
			get
			{
				return myViewModel;
			}
			set
			{
				// The setter is routed through InvokeSet, so the swap is done on the page's UI
				// thread.
				AppExtensions.InvokeSet (this, val =>
				{
					// Detach from the old view model first so it stops driving this page's app
					// bar.
					if (myViewModel != null) myViewModel.PropertyChanged -= OnViewModelPropertyChanged;

					// DataContext and the field are set together so bindings and code see the same
					// view model.
					DataContext = myViewModel = val;

					if (myViewModel != null)
					{
						myViewModel.PropertyChanged += OnViewModelPropertyChanged;
						// Sync the app bar right away, since no change event fires for the initial
						// value.
						UpdateApplicationBarItems ();
						OnViewModelAttached ();
					}
				}, value);
			}
		}

		private TViewModel myViewModel;
		#endregion fields and properties

		#region ================================================== methods =
		/// <summary>Calls DebugWriteLine ("new").</summary>
		protected PageBase () { DebugWriteLine ("new"); }

		/// <summary>Registers as the current page and calls <see cref="NavigationHelper.WireToPresenter"/>.</summary>
		protected override void OnNavigatedTo (NavigationEventArgs e)
		{
			DebugWriteLine ("OnNavigatedTo");

			// Registering the page first lets NavigationHelper follow this page's
			// NavigationService before wiring.
			AppServiceLocator.Instance.GetImpl<NavigationHelper> ().CurrentPage = this;

			// PageLoaded fires only on the first wiring; Shown fires on every navigation to the
			// page.
			if (AppServiceLocator.Instance.GetImpl<NavigationHelper> ().WireToPresenter (this)) PageLoaded ();
			Shown ();
		}

		/// <summary>Raises Hidden.</summary>
		protected override void OnNavigatedFrom (NavigationEventArgs e)
		{
			DebugWriteLine ("OnNavigatedFrom");

			Hidden ();

			base.OnNavigatedFrom (e);
		}

		/// <summary>Navigates back.</summary>
		public void Close ()
		{
			// Throws if there is no back entry.
			NavigationService.GoBack ();
		}

		/// <summary>One time initialization of the global application bar.</summary>
		protected virtual void SetApplicationBarItems ()
		{
		}

		/// <summary>Override to do stuff when a ViewModel has been set.</summary>
		protected virtual void OnViewModelAttached ()
		{
		}

		/// <summary>Updates app bar items when <see cref="UpdateApplicationBarItemsWhen"/> returns true.</summary>
		protected virtual void OnViewModelPropertyChanged (object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (UpdateApplicationBarItemsWhen (e.PropertyName)) UpdateApplicationBarItems ();
		}

		/// <summary>Return true if <paramref name="propertyName"/> says to update app bars.</summary>
		protected virtual bool UpdateApplicationBarItemsWhen (string propertyName)
		{
			// The lambda only names the property; it is never evaluated, so a null view model is
			// fine here.
			return propertyName == INPCHelper.GetPropertyName (() => ViewModel.AllControlsEnabled);
		}

		/// <summary>Calls SetApplicationBarEnabled with the view model's AllControlsEnabled.</summary>
		protected virtual void UpdateApplicationBarItems ()
		{
			// Needs a view model; called only after one is attached or from its own change events.
			AppExtensions.SetApplicationBarEnabled (this, ViewModel.AllControlsEnabled);
		}

		/// <summary>Debug output hook; does nothing.</summary>
		protected void DebugWriteLine (string msg)
		{
		}
		#endregion methods
	}
}
