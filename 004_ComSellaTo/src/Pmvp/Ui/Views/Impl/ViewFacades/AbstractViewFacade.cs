using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Windows.Threading;
using Com.SellaTo.Pmvp.Ui.Views.Impl.Pages;
using Com.SellaTo.Pmvp.Ui.Views.Impl.ViewModels;
using Com.SellaTo.Utils;
using Com.SellaTo.Utils.Mobile;
using Microsoft.Phone.Controls;
using System.Threading;

namespace Com.SellaTo.Pmvp.Ui.Views.Impl.ViewFacades
{
    /// <summary>
    /// Binds one presenter-facing view to a page type and its view model. The page is created by
    /// navigation, so the view itself can live on any thread and marshals every page or view model
    /// access onto the page's dispatcher.
    /// </summary>
    public abstract class AbstractViewFacade<TPage, TPageModel> : IView, IDisposable where TPageModel : AbstractViewModel where TPage : PageBase<TPageModel>
    {
        /// <summary>
        /// Upper bound on how long a deferred action waits for the page to be shown; if Shown never
        /// fires within this time the action is dropped, not run.
        /// </summary>
        private const int SHOWN_WAIT_TIMEOUT_MS = 10000;

        #region Events

        /// <summary>
        /// Each handler chain starts with an empty delegate so firing never needs a null check,
        /// even after every subscriber has been removed.
        /// </summary>
        private Action m_LoadedHandlers = () => { };
        public event Action Loaded
        {
            add { m_LoadedHandlers += value; }
            remove { m_LoadedHandlers -= value; }
        }

        private Action m_ShownHandlers = () => { };
        public event Action Shown
        {
            add { m_ShownHandlers += value; }
            remove { m_ShownHandlers -= value; }
        }

        private EventHandler<CancelEventArgs> m_DoCloseHandlers = (a, e) => { };
        public event EventHandler<CancelEventArgs> DoClose
        {
            add { m_DoCloseHandlers += value; }
            remove { m_DoCloseHandlers -= value; }
        }

        private Action m_ClosedHandlers = () => { };
        public event Action Closed
        {
            add { m_ClosedHandlers += value; }
            remove { m_ClosedHandlers -= value; }
        }

        private Action m_UnloadedHandlers = () => { };
        public event Action Unloaded
        {
            add { m_UnloadedHandlers += value; }
            remove { m_UnloadedHandlers -= value; }
        }

        #endregion


        #region Fields

        protected TPageModel myViewModel;
        protected TPage myPage;
        private NavigationHelper m_NavHelper;
        /// <summary>
        /// Signalled once the navigated page has been captured and wired, which releases the thread
        /// blocked in ShowPage.
        /// </summary>
        private readonly ManualResetEvent m_NavHelperMre = new ManualResetEvent(false);

        private readonly Object lock_myPage = new object();
        private readonly ManualResetEvent m_LoadedMre = new ManualResetEvent(false);
        /// <summary>
        /// Reset and set around the Shown handlers, so actions queued with
        /// WaitForShownThenBeginInvokeAsync run only once a show has completed.
        /// </summary>
        private readonly ManualResetEvent m_ShownMre = new ManualResetEvent(false);

        private readonly Object lock_m_CloseExecuted = new object();
        /// <summary>
        /// Set by the first Close call; later Close calls return early and back key presses are
        /// cancelled while it is set.
        /// </summary>
        private bool m_IsClosing;
        private bool m_CloseExecuted;

        private readonly Object lock_Dispose = new object();
        #endregion



        #region Properties

        public bool IsDisposed { get; private set; }
        protected bool IsDisposing { get; private set; }

        #endregion



        #region Constructors

        protected AbstractViewFacade()
        {
            DebugWriteLine("new");
        }

        #endregion



        #region Public Methods

        public virtual void Dispose()
        {
            DebugWriteLine("Dispose");
            // Unlocked pre-check so repeat calls skip the lock; the check is repeated inside the
            // lock because two threads can both pass it.
            if (IsDisposing || IsDisposed) return;
            // We should never get a deadlock because sure, UI code spawned thread should wait
            // for the UI thread to free itself and run the stuff because stuff inside lock_Dispose is
            // fast to execute, but if for some reason it were slow (which shouldn't because
            // the only thing that we do is flip a boolean "true") we should finish execution
            // and then wait for the UI to free itself, although depending on where we invoked
            // the callback, we might be blocking the UI thread the whole time.
            // That should be okay theoretically.
            lock (lock_Dispose)
            {
                if (!IsDisposing && !IsDisposed)
                {
                    IsDisposing = true;
                    // Unwiring touches page events and must run on the page's dispatcher;
                    // InvokeIfRequired returns false when already on that thread, so it runs
                    // inline here.
                    if (myPage != null && !myPage.Dispatcher.InvokeIfRequired(UnWirePage))
                    {
                        UnWirePage();
                    }
                    // Fields are cleared only after unwiring, because UnWirePage still reads
                    // myPage.
                    myViewModel = null;
                    myPage = null;
                    if (m_NavHelper != null) m_NavHelper.Navigated -= NavHelperNavigated;
                    m_NavHelper = null;
                    IsDisposing = false;
                    IsDisposed = true;
                }
            }
        }

        #endregion



        #region Protected Methods

        /// <summary>
        /// Runs until the page of this view arrives: it unsubscribes itself first so the shared
        /// NavigationHelper does not keep this view reachable, and listens on after another page.
        /// </summary>
        private void NavHelperNavigated(object sender, NavigationEventArgs e)
        {
            // Don't keep the NavigationHelper alive if we don't need to.
            // If we want notifications on more events we'll deal with GC
            // issues then.
            m_NavHelper.Navigated -= NavHelperNavigated;

            if (myPage != null) return;
            lock (lock_myPage)
            {
                if (myPage != null) return;

                // Navigation landed on some other page type, so nothing is wired yet and the
                // handler waits for the navigation to this view's page.
                if (!(e.Content is TPage))
                {
                    m_NavHelper.Navigated += NavHelperNavigated;
                    return;
                }

                myPage = (TPage)m_NavHelper.CurrentPage;

                WireUpPage();

                // Loaded is raised here for the initial navigation; later PageLoaded events go
                // through FireLoadedAndCheckFireReload.
                FireLoaded();

                m_NavHelperMre.Set();
            }
        }

        protected void ShowPage()
        {
            ShowPage(null);
        }

        protected void ShowPage(IList<KeyValuePair<String, String>> parms)
        {
            // Double-checked so only one caller starts a navigation; a later caller waits for the
            // page of the navigation already started.
            if (myPage != null) return;

            lock (lock_myPage)
            {
                if (myPage != null) return;

                if (m_NavHelper == null)
                {
                    m_NavHelper = AppServiceLocator.Instance.GetImpl<NavigationHelper>();
                    m_NavHelper.Navigated += NavHelperNavigated;
                    // Reset before navigating so the wait below cannot pass on a signal from an
                    // earlier navigation.
                    m_NavHelperMre.Reset();

                    // Navigation to a page cannot be done on a background thread.
                    // OTOH this ViewFacade construction (and optionally Show) might
                    // not take place on the UI thread, depending on where the P connects
                    // us at. We thus have to make sure here this is run on the UI thread.
                    m_NavHelper.NavigateTo<TPage>(parms);
                }
            }

            // Waits outside the lock with no timeout, so a navigation that never reaches a TPage
            // blocks the caller indefinitely. On the UI thread it could never see Navigated,
            // because that event is raised on the same thread, so there it throws instead.
            ThrowIfUiThread();
            m_NavHelperMre.WaitOne();
        }

        /// <summary>
        /// Must detach exactly the handlers attached in WireUpPage, or the page keeps this view
        /// alive.
        /// </summary>
        protected virtual void UnWirePage()
        {
            if (myPage == null) return;
            myPage.Unloaded -= FireUnloaded;
            // ReSharper disable PossibleNullReferenceException
            myPage.Hidden -= FireClosed;
            myPage.BackKeyPress -= FireDoClose;
            myPage.Shown -= FireShown;
            myPage.PageLoaded -= FireLoadedAndCheckFireReload;
            myPage.ViewModel = null;
            // ReSharper restore PossibleNullReferenceException
        }

        protected virtual void WireUpPage()
        {
            if (myPage == null) return;
            myPage.ViewModel = myViewModel;
            myPage.PageLoaded += FireLoadedAndCheckFireReload;
            myPage.Shown += FireShown;
            myPage.BackKeyPress += FireDoClose;
            myPage.Hidden += FireClosed;
            myPage.Unloaded += FireUnloaded;
        }

        protected virtual void FireLoaded()
        {
            DebugWriteLine("FireLoaded");
            // ReSharper disable PossibleNullReferenceException
            m_LoadedHandlers();
            m_LoadedMre.Set();
        }

        protected virtual void FireLoadedAndCheckFireReload()
        {
            DebugWriteLine("FireLoadedAndCheckFireReload");
            // ReSharper disable PossibleNullReferenceException
            m_LoadedHandlers();
            // A view model that is missing or has never loaded needs its data reloaded, for
            // example after the page is recreated.
            if (myViewModel == null || !myViewModel.HasBeenLoaded)
            {
                FireReload();
            }
            m_LoadedMre.Set();
        }

        protected virtual void FireReload()
        {
            DebugWriteLine("FireReload");
        }

        protected virtual void FireShown()
        {
            DebugWriteLine("FireShown");
            m_ShownMre.Reset();
            m_ShownHandlers();
            m_ShownMre.Set();
        }

        protected virtual void FireDoClose(object sender, CancelEventArgs e)
        {
            DebugWriteLine("FireDoClose");
            // ReSharper disable PossibleNullReferenceException
            if (m_IsClosing)
            {
                e.Cancel = true;
                return;
            }
            m_DoCloseHandlers(sender, e);
        }

        protected virtual void FireClosed()
        {
            DebugWriteLine("FireClosed");
            // ReSharper disable PossibleNullReferenceException
            m_ClosedHandlers();
        }

        protected virtual void FireUnloaded(object sender, EventArgs e)
        {
            DebugWriteLine("FireUnloaded");
            if (myViewModel != null)
            {
                // Marks the view model so later calls through DoNotAccessViewModel leave it alone.
                myViewModel.HasBeenUnloaded = true;
            }
            // ReSharper disable PossibleNullReferenceException
            m_UnloadedHandlers();
        }

        #endregion



        #region Implementation of IView

        public virtual void EnableAllControls(bool enabled)
        {
            if (DoNotAccessViewModel()) return;

            Invoke(() =>
            {
                if (IsDisposedOrDisposing()) return;
                // ReSharper disable PossibleNullReferenceException
                myViewModel.AllControlsEnabled = enabled;
            });
        }

        public virtual void Close()
        {
            DebugWriteLine("Close");

            // Close runs at most once per view, even when the page is gone or the view is
            // disposed.
            if (m_IsClosing) return;
            m_IsClosing = true;

            if (IsDisposedOrDisposing()) return;
            if (myPage == null) return;

            // Disables input at once; the back navigation itself waits until the page has been
            // shown.
            EnableAllControls(false);

            WaitForShownThenBeginInvokeAsync(CloseThis);
        }

        public virtual void Show()
        {
            DebugWriteLine("Show");
            if (myPage != null) return;
            ShowPage();
        }

        public virtual void DisplayErrorMessage(String text, String caption)
        {
            if (IsDisposedOrDisposing()) return;
            // A message needs a page to host it, so the page is shown first; ShowPage returns at
            // once if it already exists.
            ShowPage();
            // ReSharper disable PossibleNullReferenceException
            myPage.DisplayErrorMessage(text, caption);
        }

        public virtual void DisplayMessage(String text, String caption)
        {
            if (IsDisposedOrDisposing()) return;
            ShowPage();
            // ReSharper disable PossibleNullReferenceException
            myPage.DisplayMessage(text, caption);
        }

        public virtual Boolean DisplayYesNoChoice(String text, String caption)
        {
            if (IsDisposedOrDisposing()) return false;
            ShowPage();
            // ReSharper disable PossibleNullReferenceException
            return myPage.DisplayYesNoChoice(text, caption);
        }

        #endregion


        #region Protected / Thread-save stuff

        /// <summary>
        /// Before a page is captured, the dispatcher of the navigation helper's current page stands
        /// in. Returns null before ShowPage, so callers then run inline or skip.
        /// </summary>
        protected Dispatcher GetDispatcher()
        {
            return myPage == null
                ? m_NavHelper == null ? null : m_NavHelper.CurrentPage.Dispatcher
                : myPage.Dispatcher;
        }

        protected void ThrowIfUiThread()
        {
            Dispatcher dispatcher = GetDispatcher();
            if (dispatcher != null && dispatcher.CheckAccess())
            {
                throw new Exception("This method cannot be called on the UI thread");
            }
        }

        protected void InvokeSet<T>(Action<T> a, T value)
        {
            Dispatcher d = GetDispatcher();
            // Blocks until the UI thread has run the action; when already on that thread it runs
            // inline.
            if (d != null && d.InvokeIfRequired(() => a(value))) return;
            a(value);
        }

        protected T InvokeGet<T>(Func<T> f)
        {
            T result = default(T);
            Dispatcher d = GetDispatcher();
            if (d != null && d.InvokeIfRequired(() => { result = f(); })) return result;
            return f();
        }

        protected void BeginInvoke(Action a)
        {
            Dispatcher dispatcher = GetDispatcher();
            if (dispatcher == null || IsDisposedOrDisposing()) return;
            dispatcher.BeginInvoke(a);
        }

        protected void WaitForShownThenBeginInvokeAsync(Action a)
        {
            WaitForShownThenBeginInvokeAsync(a, null);
        }
        
        protected void WaitForShownThenBeginInvokeAsync(Action a, Int32? delayMs)
        {
            // Waiting happens on a pool thread so the caller, often the UI thread, is not blocked
            // while Shown is pending.
            ThreadPool.QueueUserWorkItem(obj =>
            {
                if (!m_ShownMre.WaitOne(SHOWN_WAIT_TIMEOUT_MS)) return;
                // Disposal is checked again after each wait, because the view may have been
                // disposed meanwhile.
                if (IsDisposedOrDisposing()) return;
                if (delayMs.HasValue) Thread.Sleep(delayMs.Value);
                BeginInvoke(() =>
                {
                    if (IsDisposedOrDisposing()) return;
                    a();
                });
            });
        }

        protected void Invoke(Action a)
        {
            if (IsDisposedOrDisposing()) return;
            Dispatcher dispatcher = GetDispatcher();
            if (dispatcher == null) return;
            if (dispatcher.InvokeIfRequired(a)) return;
            a();
        }

        protected Boolean IsDisposedOrDisposing()
        {
            return IsDisposing || IsDisposed;
        }

        protected Boolean DoNotAccessViewModel()
        {
            return IsDisposedOrDisposing() || myViewModel == null || myViewModel.HasBeenUnloaded;
        }

        #endregion


        protected void DebugWriteLine(String msg)
        {
        }

        private void CloseThis()
        {
            // Double-checked so GoBack is called only once even if CloseThis is queued twice.
            if (m_CloseExecuted) return;
            lock (lock_m_CloseExecuted)
            {
                if (m_CloseExecuted) return;

                // ReSharper disable PossibleNullReferenceException
                myPage.NavigationService.GoBack();

                m_CloseExecuted = true;
            }

        }

    }
}
