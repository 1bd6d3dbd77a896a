// Stand-in for the Windows Phone 7 host: the phone's browser control, application bar, lifecycle
// service, launchers and store licence (Microsoft.Phone). No part of the product.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;

namespace Microsoft.Phone.Controls
{
    public class NavigatingEventArgs : EventArgs
    {
        public NavigatingEventArgs(Uri uri)
        {
            Uri = uri;
        }

        public Uri Uri { get; private set; }

        public bool Cancel { get; set; }
    }

    public class WebBrowser : Control
    {
        public event EventHandler<NavigatingEventArgs> Navigating;

        public void NavigateToString(string html)
        {
            Console.WriteLine("WebBrowser shows:{0}{1}", Environment.NewLine, html);
        }

        /// <summary>A person follows a link in the page: Navigating, and nothing more when cancelled.</summary>
        public void FollowLink(Uri uri)
        {
            Dispatcher.Perform(() =>
            {
                var e = new NavigatingEventArgs(uri);
                if (Navigating != null) Navigating(this, e);
                if (!e.Cancel) Console.WriteLine("WebBrowser opens {0}", uri);
            });
        }
    }
}

namespace Microsoft.Phone.Shell
{
    public interface IApplicationBar
    {
        IList Buttons { get; }
        IList MenuItems { get; }
    }

    public class ApplicationBar : IApplicationBar
    {
        private readonly ArrayList m_Buttons = new ArrayList();
        private readonly ArrayList m_MenuItems = new ArrayList();

        public IList Buttons
        {
            get { return m_Buttons; }
        }

        public IList MenuItems
        {
            get { return m_MenuItems; }
        }
    }

    public class ApplicationBarMenuItem
    {
        public ApplicationBarMenuItem()
        {
            IsEnabled = true;
        }

        public bool IsEnabled { get; set; }

        public string Text { get; set; }

        public event EventHandler Click;

        /// <summary>A person taps the item: Click, when it is enabled.</summary>
        public void Tap()
        {
            Deployment.Current.Dispatcher.Perform(() =>
            {
                if (IsEnabled && Click != null) Click(this, EventArgs.Empty);
            });
        }
    }

    public class ApplicationBarIconButton : ApplicationBarMenuItem
    {
    }

    /// <summary>
    /// The app's lifecycle service: the one made last is Current; its State outlives every page.
    /// </summary>
    public class PhoneApplicationService
    {
        static PhoneApplicationService()
        {
            new PhoneApplicationService();
        }

        public PhoneApplicationService()
        {
            State = new Dictionary<string, object>();
            Current = this;
        }

        public static PhoneApplicationService Current { get; private set; }

        public IDictionary<string, object> State { get; private set; }

        public event EventHandler Launching;
        public event EventHandler Activated;
        public event EventHandler Deactivated;
        public event EventHandler Closing;

        internal void RaiseLaunching() { Raise(Launching); }
        internal void RaiseActivated() { Raise(Activated); }
        internal void RaiseDeactivated() { Raise(Deactivated); }
        internal void RaiseClosing() { Raise(Closing); }

        private void Raise(EventHandler handler)
        {
            if (handler != null) handler(this, EventArgs.Empty);
        }
    }
}

namespace Microsoft.Phone.Tasks
{
    /// <summary>
    /// A launcher prints its task, then the phone leaves the app and comes back to it on the UI
    /// thread; with no frame running it only prints.
    /// </summary>
    public abstract class LauncherTask
    {
        protected void Launch(string description)
        {
            Console.WriteLine(description);
            PhoneApplicationFrame frame = PhoneApplicationFrame.Running;
            if (frame != null) frame.Dispatcher.BeginInvoke(frame.LeaveAndComeBack);
        }
    }

    public class WebBrowserTask : LauncherTask
    {
        public string URL { get; set; }

        public void Show()
        {
            Launch("WebBrowserTask URL: " + URL);
        }
    }

    public class MarketplaceDetailTask : LauncherTask
    {
        public void Show()
        {
            Launch("MarketplaceDetailTask: this app's details");
        }
    }

    public class EmailComposeTask : LauncherTask
    {
        public string To { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }

        public void Show()
        {
            Launch(string.Format("EmailComposeTask{0}To: {1}{0}Subject: {2}{0}Body: {3}", Environment.NewLine, To, Subject, Body));
        }
    }

    public class SmsComposeTask : LauncherTask
    {
        public string To { get; set; }
        public string Body { get; set; }

        public void Show()
        {
            Launch(string.Format("SmsComposeTask{0}To: {1}{0}Body: {2}", Environment.NewLine, To, Body));
        }
    }
}

namespace Microsoft.Phone.Marketplace
{
    /// <summary>The store's licence: this stand-in always answers that the app is a trial.</summary>
    public class LicenseInformation
    {
        public bool IsTrial()
        {
            return true;
        }
    }
}
