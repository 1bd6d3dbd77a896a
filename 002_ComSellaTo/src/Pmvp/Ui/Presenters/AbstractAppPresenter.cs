/*
 * Base presenter that ties one IApp to its view. Construction registers the app, subscribes to its
 * Initialized and Suspending events and, by default, starts App.Init through ExecuteAsync when the
 * app is not yet initialized. Three ManualResetEvents carry signals from those handlers to waiting
 * code. Initialized releases WaitForAppInit. Suspending marks that suspension began, runs
 * DoAppSuspendingWork and then marks it finished, and OnDispose waits on that before
 * unsubscribing.
 */
using System;
using System.Threading;
using Com.SellaTo.Pmvp.Model;
using Com.SellaTo.Pmvp.Ui.Views;
using Com.SellaTo.Utils;

namespace Com.SellaTo.Pmvp.Ui.Presenters
{
    public abstract class AbstractAppPresenter<TView, TApp> : AbstractGenericPresenter<TView>
        where TView : class, IView
        where TApp : class, IApp
    {
        public TApp App { get; private set; }

        private readonly ManualResetEvent m_AppInitializedMre = new ManualResetEvent(false);
        private readonly ManualResetEvent m_WaitForAppSuspendingMre = new ManualResetEvent(false);
        private readonly ManualResetEvent m_AppSuspendingWorkFinishedMre = new ManualResetEvent(false);

        protected AbstractAppPresenter(TApp app, TView view) : base(view)
        {
            SetApp(app);
        }

        private void SetApp(TApp app)
        {
            app.ThrowIfNull("app");
            if (App != null) throw new ArgumentException("Already registered an app");
            App = app;
            SubscribeToAppEvents();
            // This runs after subscribing, so an Initialized event raised by the Init it starts
            // reaches OnAppInitialized.
            OnAppRegistered();
        }

        protected override void OnDispose()
        {
            // Suspending gets up to WaitForAppSuspendingMs (250 ms by default) to begin, and the
            // wait returns at once if it already began. Only when it did begin does this wait,
            // with no timeout, for DoAppSuspendingWork to finish before the handlers are removed.
            if (WaitForAppSuspending())
                WaitForAppSuspendingWorkFinished();
            UnsubscribeToAppEvents();
            base.OnDispose();
        }

        protected virtual bool LoadDataAsync { get { return false; } }

        protected virtual int WaitForAppSuspendingMs { get { return 250; } }

        protected virtual void SubscribeToAppEvents()
        {
            App.Initialized += OnAppInitialized;
            App.Suspending += OnAppSuspending;
        }

        protected virtual void OnAppRegistered()
        {
            CheckAppInitAsync();
        }

        protected virtual void UnsubscribeToAppEvents()
        {
            App.Initialized -= OnAppInitialized;
            App.Suspending -= OnAppSuspending;
        }

        protected virtual void OnAppInitialized()
        {
            DebugWriteLine("OnAppInitialized");

            // The event is never reset, so every later WaitForAppInit call returns at once.
            m_AppInitializedMre.Set();
        }

        protected void WaitForAppInit()
        {
            // The flag check covers an app that was already initialized before this presenter
            // subscribed, whose Initialized event would never reach it; otherwise this blocks with
            // no timeout.
            if (App.IsInitialized) return;
            m_AppInitializedMre.WaitOne();
        }

        private bool WaitForAppSuspending()
        {
            return m_WaitForAppSuspendingMre.WaitOne(WaitForAppSuspendingMs);
        }

        private void WaitForAppSuspendingWorkFinished()
        {
            m_AppSuspendingWorkFinishedMre.WaitOne();
        }

        protected void OnAppSuspending()
        {
            DebugWriteLine("OnAppSuspending");

            // This is signalled before the work starts, so OnDispose's short wait succeeds and it
            // then waits on the finished event instead.
            m_WaitForAppSuspendingMre.Set();
            DoAppSuspendingWork();
            m_AppSuspendingWorkFinishedMre.Set();
        }

        protected virtual void DoAppSuspendingWork() { }

        protected void CheckAppInitAsync()
        {
            ExecuteAsync(() =>
            {
                if (!App.IsInitialized)
                {
                    App.Init(LoadDataAsync);
                }
            });
        }
    }
}
