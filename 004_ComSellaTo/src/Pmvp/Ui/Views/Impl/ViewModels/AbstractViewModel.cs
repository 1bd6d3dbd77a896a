#region ================================================== using =
using System.Windows;
#endregion using

namespace Com.SellaTo.Pmvp.Ui.Views.Impl.ViewModels
{
	/// <summary>Derived view model classes provide functions for all properties of this class.</summary>
	public class AbstractViewModel: BaseINPC
	{
		#region ================================================== fields and properties =
		/// <summary>Set this at the time of association between this VM and ViewFacadeImpl and PageImpl classes.</summary>
		/// <remarks>This is a horrible way to do it, but I get a lot of calls to my page subclasses' OnNavigatedTo,
		/// which calls up to PageBase&lt;TViewModel&gt;.OnNavigatedTo method and results in double wiring.  I use this
		/// field to guard against that.  Typically explicitly called once by a model's navigation-to-page method.</remarks>
		public bool IsAssociatedWithViewFacadeAndPage { get; set; }

		public bool HasBeenLoaded { get; set; }

		public bool HasBeenUnloaded { get; set; }

		public bool AllControlsEnabled
		{
			get
			{
				return myAllControlsEnabled;
			}
			set
			{
				// Change is worked out before the store so the hook runs only on a real change.
				bool changed = myAllControlsEnabled != value;

				myAllControlsEnabled = value;

				// Raised even when the value is unchanged, so listeners like the page re-sync the
				// app bar anyway.
				RaisePropertyChanged (() => AllControlsEnabled);

				if (changed) OnAllControlsEnabledChanged ();
			}
		}

		private bool myAllControlsEnabled;
		#endregion fields and properties

		#region ================================================== methods =

		protected virtual void OnAllControlsEnabledChanged ()
		{
		}
		#endregion methods
	}
}
