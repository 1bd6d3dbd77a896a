// Stand-in for the Windows Phone 7 host: navigation (System.Windows.Navigation), the root frame and
// the phone page (Microsoft.Phone.Controls). No part of the product.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Shell;

namespace System.Windows.Navigation
{
    public class NavigationEventArgs : EventArgs
    {
        public NavigationEventArgs(object content, Uri uri)
        {
            Content = content;
            Uri = uri;
        }

        public object Content { get; private set; }

        public Uri Uri { get; private set; }
    }

    public delegate void NavigatedEventHandler(object sender, NavigationEventArgs e);

    /// <summary>The frame's navigation; every page in the frame returns this one.</summary>
    public sealed class NavigationService
    {
        private readonly Microsoft.Phone.Controls.PhoneApplicationFrame m_Frame;

        internal NavigationService(Microsoft.Phone.Controls.PhoneApplicationFrame frame)
        {
            m_Frame = frame;
        }

        public event NavigatedEventHandler Navigated;

        internal void RaiseNavigated(NavigationEventArgs e)
        {
            if (Navigated != null) Navigated(this, e);
        }

        /// <summary>
        /// Like the phone's, navigation is queued on the UI thread and done after the caller
        /// returns.
        /// </summary>
        public bool Navigate(Uri source)
        {
            m_Frame.Dispatcher.BeginInvoke(() => m_Frame.Navigate(source));
            return true;
        }

        public void GoBack()
        {
            if (!m_Frame.CanGoBack) throw new InvalidOperationException("No entry to go back to");
            m_Frame.Dispatcher.BeginInvoke(m_Frame.GoBack);
        }
    }
}

namespace Microsoft.Phone.Controls
{
    public class PhoneApplicationPage : UserControl
    {
        private IDictionary<string, object> m_State = new Dictionary<string, object>();

        public NavigationService NavigationService { get; internal set; }

        public IDictionary<string, object> State
        {
            get { return m_State; }
            internal set { m_State = value; }
        }

        public IApplicationBar ApplicationBar { get; set; }

        public event EventHandler<CancelEventArgs> BackKeyPress;

        protected virtual void OnNavigatedTo(NavigationEventArgs e)
        {
        }

        protected virtual void OnNavigatedFrom(NavigationEventArgs e)
        {
        }

        internal void NavigatedTo(NavigationEventArgs e)
        {
            OnNavigatedTo(e);
        }

        internal void NavigatedFrom(NavigationEventArgs e)
        {
            OnNavigatedFrom(e);
        }

        internal bool RaiseBackKeyPress()
        {
            var e = new CancelEventArgs();
            if (BackKeyPress != null) BackKeyPress(this, e);
            return e.Cancel;
        }
    }

    /// <summary>
    /// The root frame: a journal of entries, each with its URI, its page's State and the page
    /// while it is alive.
    /// </summary>
    public class PhoneApplicationFrame : Control
    {
        private class JournalEntry
        {
            public Uri Uri;
            public IDictionary<string, object> State = new Dictionary<string, object>();
            public PhoneApplicationPage Page;
        }

        private readonly List<JournalEntry> m_Journal = new List<JournalEntry>();
        private PhoneApplicationPage m_Content;

        /// <summary>The frame that launchers leave and come back to; null before Start.</summary>
        internal static PhoneApplicationFrame Running { get; private set; }

        private PhoneApplicationFrame()
        {
            NavigationService = new NavigationService(this);
        }

        public NavigationService NavigationService { get; private set; }

        /// <summary>The page shown now: set once its navigation has finished, null while leaving.</summary>
        public PhoneApplicationPage Content
        {
            get { return m_Content; }
        }

        internal bool CanGoBack
        {
            get { return m_Journal.Count > 1; }
        }

        private JournalEntry Top
        {
            get { return m_Journal[m_Journal.Count - 1]; }
        }

        /// <summary>
        /// Starts the phone: the UI thread and the root frame, Launching on the current
        /// PhoneApplicationService, then navigation to the start URI.
        /// </summary>
        public static PhoneApplicationFrame Start(Uri startUri)
        {
            var frame = new PhoneApplicationFrame();
            Running = frame;
            frame.Dispatcher.Perform(() =>
            {
                PhoneApplicationService.Current.RaiseLaunching();
                frame.Navigate(startUri);
            });
            return frame;
        }

        /// <summary>
        /// A person presses the hardware Back key: BackKeyPress, then GoBack unless cancelled; on
        /// the first page the app closes and the frame stops running.
        /// </summary>
        public void PressBack()
        {
            Dispatcher.Perform(() =>
            {
                if (Content.RaiseBackKeyPress()) return;
                if (CanGoBack)
                {
                    GoBack();
                    return;
                }
                Leave(null);
                m_Journal.Clear();
                Running = null;
                PhoneApplicationService.Current.RaiseClosing();
            });
        }

        internal void Navigate(Uri uri)
        {
            Leave(uri);
            m_Journal.Add(new JournalEntry { Uri = uri });
            Arrive();
        }

        internal void GoBack()
        {
            if (!CanGoBack) throw new InvalidOperationException("No entry to go back to");
            Leave(m_Journal[m_Journal.Count - 2].Uri);
            m_Journal.RemoveAt(m_Journal.Count - 1);
            Arrive();
        }

        /// <summary>
        /// What the phone does after a launcher: Deactivated, every page dropped, Activated, and
        /// the top entry built again from its URI with its State.
        /// </summary>
        internal void LeaveAndComeBack()
        {
            if (m_Journal.Count == 0) return;
            PhoneApplicationService.Current.RaiseDeactivated();
            m_Content = null;
            Top.Page.NavigatedFrom(new NavigationEventArgs(null, null));
            foreach (JournalEntry entry in m_Journal)
            {
                if (entry.Page != null) entry.Page.RaiseInTree(false);
                entry.Page = null;
            }
            PhoneApplicationService.Current.RaiseActivated();
            Arrive();
        }

        private void Leave(Uri to)
        {
            PhoneApplicationPage page = m_Content;
            m_Content = null;
            if (page == null) return;
            page.NavigatedFrom(new NavigationEventArgs(null, to));
            page.RaiseInTree(false);
        }

        private void Arrive()
        {
            JournalEntry entry = Top;
            if (entry.Page == null)
            {
                entry.Page = (PhoneApplicationPage)Activator.CreateInstance(Application.GetComponentClass(entry.Uri));
            }
            entry.Page.State = entry.State;
            entry.Page.NavigationService = NavigationService;

            var e = new NavigationEventArgs(entry.Page, entry.Uri);
            NavigationService.RaiseNavigated(e);
            entry.Page.NavigatedTo(e);
            entry.Page.RaiseInTree(true);
            m_Content = entry.Page;
        }
    }
}
