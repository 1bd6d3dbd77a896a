/*
 * Binds a presenter to one view and drives that view's lifecycle. The constructor registers the
 * view, subscribes to its Loaded, Shown, DoClose, Closed and Unloaded events, and disables its
 * controls. Show, or else the Shown event, loads data into the view, and the controls are enabled
 * once the view is shown. Unloading disposes the presenter, which unsubscribes and then disposes
 * the view on a pool thread. That happens once async work tracked by the base class finishes or a
 * timeout passes. Subclasses fill in RefreshData and UpdateToView and can block on the loaded and
 * shown signals.
 */
using System;
using System.Threading;
using Com.SellaTo.Utils;

namespace Com.SellaTo.Pmvp.Ui.Presenters {
	public abstract class AbstractGenericPresenter<TView> : AbstractPresenter where TView : class, Views.IView {
		#region Constants

		/// <summary>
		/// Upper bound for the wait in OnDispose: after 5 seconds the view is disposed even if
		/// async work is still running.
		/// </summary>
		private const int TIME_TO_WAIT_FOR_THREADS_BEFORE_DISPOSE_MS = 5000;

		#endregion

		#region Properties

		public TView View { get; set; }

		private void SetView(TView view) {
			view.ThrowIfNull("view");

			// A second registration throws, so one presenter never listens to two views.
			if (!ReferenceEquals(View, default(TView))) {
				throw new ArgumentException("Already registered a view");
			}

			View = view;
			SubscribeToViewEvents();
			OnViewRegistered();
		}

		#endregion

		#region Fields

		/// <summary>
		/// Both signals start unset and are only set in the event handlers, never reset, so after
		/// the first set the Wait helpers return at once.
		/// </summary>
		private readonly ManualResetEvent m_ViewLoadedMre = new ManualResetEvent(false);
		private readonly ManualResetEvent m_ViewShownMre = new ManualResetEvent(false);

		/// <summary>
		/// Set by RefreshDataAndUpdateToView and cleared in OnViewShown. When Show has already
		/// loaded data, OnViewShown does not load it a second time.
		/// </summary>
		private bool m_RefreshedDataAndUpdatedToViewBeforeShown = false;
		/// <summary>
		/// When a subclass sets this, OnViewShown neither refreshes nor enables the controls,
		/// leaving both to the subclass.
		/// </summary>
		protected bool m_IsReloadingDataOnViewLoaded = false;

		#endregion

		#region Constructors

		protected AbstractGenericPresenter(TView view) {
			SetView(view);
		}

		#endregion

		#region Methods

		protected override void OnDispose() {
			if (!ReferenceEquals(View, default(TView))) {
				UnsubscribeFromViewEvents();

				// View.Dispose() blocks, we don't want to block the UI
				ThreadPool.QueueUserWorkItem(obj => {
					// The wait lets async actions still running in the base class finish before
					// the view they may touch is disposed.
					m_WaitForAsyncThreadsToFinishMre.WaitOne(TIME_TO_WAIT_FOR_THREADS_BEFORE_DISPOSE_MS);
					View.Dispose();
					View = null;
				});
			}

			base.OnDispose();
		}

		protected virtual void OnViewRegistered() {
			View.EnableAllControls(false);
		}

		protected virtual void SubscribeToViewEvents() {
			View.Loaded += OnViewLoaded;
			View.Shown += OnViewShown;
			View.DoClose += OnDoClose;
			View.Closed += OnClosed;
			View.Unloaded += OnUnloaded;
		}

		protected virtual void UnsubscribeFromViewEvents() {
			View.Unloaded -= OnUnloaded;
			View.Closed -= OnClosed;
			View.DoClose -= OnDoClose;
			View.Shown -= OnViewShown;
			View.Loaded -= OnViewLoaded;
		}

		protected virtual void RefreshData() {
		}

		protected virtual void UpdateToView() {
		}

		protected virtual void UpdateFromView() {
		}

		protected virtual void OnViewLoaded() {
			DebugWriteLine("OnViewLoaded");

			// A pending ReturnToPresenter of another type closes this view as soon as it loads,
			// without setting the loaded signal. A load by the matching presenter type clears it.
			if (ReturnToPresenter != null) {
				if (GetType() == ReturnToPresenter) {
					ReturnToPresenter = null;
				}
				else {
					View.Close();
					return;
				}
			}

			m_ViewLoadedMre.Set();
		}

		protected virtual void OnViewShown() {
			DebugWriteLine("OnViewShown");

			if (!m_IsReloadingDataOnViewLoaded) {
				if (!m_RefreshedDataAndUpdatedToViewBeforeShown) {
					RefreshDataAndUpdateToView();
				}

				m_RefreshedDataAndUpdatedToViewBeforeShown = false;
				View.EnableAllControls(true);
			}

			m_ViewShownMre.Set();
		}

		protected virtual void OnDoClose(object sender, System.ComponentModel.CancelEventArgs e) {
			DebugWriteLine("OnDoClose");
		}

		protected virtual void OnClosed() {
			DebugWriteLine("OnClosed");
		}

		protected virtual void OnUnloaded() {
			DebugWriteLine("OnUnloaded");
			Dispose();
		}

		/// <summary>
		/// Loads data before showing, so the Shown handler skips its own refresh.
		/// </summary>
		public virtual void Show() {
			RefreshDataAndUpdateToView();
			View.Show();
		}

		#endregion

		#region Helpers

		protected void RefreshDataAndUpdateToView() {
			RefreshData();
			UpdateToView();
			m_RefreshedDataAndUpdatedToViewBeforeShown = true;
		}

		/// <summary>
		/// No timeout: if the view never loads, or was closed by the ReturnToPresenter check, the
		/// caller blocks.
		/// </summary>
		protected void WaitForViewLoaded() {
			m_ViewLoadedMre.WaitOne();
		}

		protected void WaitForViewShown() {
			m_ViewShownMre.WaitOne();
		}

		#endregion
	}
}
