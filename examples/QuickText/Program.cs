using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using Com.SellaTo.Pmvp.Ui.Presenters;
using Com.SellaTo.Pmvp.Ui.Views.Impl.Pages;
using Com.SellaTo.Pmvp.Utils;
using Com.SellaTo.Utils;
using Com.SellaTo.Utils.AutoSerializer.Xml;
using Com.SellaTo.Utils.Mobile;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace QuickText
{
    public class Note
    {
        public string Title { get; set; }
        public DateTime Written { get; set; }
        public List<string> Tags { get; set; }
    }

    /// <summary>The app's service locator, as a phone app derives it.</summary>
    public class AppLocator : SilverlightServiceLocatorBase
    {
    }

    /// <summary>
    /// A phone app using the suite on the Windows Phone 7 stand-in: it opens the About page, sends
    /// feedback from it and comes back to the app.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            // The app's own data, saved and read back with the auto-serializer.
            var note = new Note { Title = "Groceries", Written = new DateTime(2011, 5, 6), Tags = new List<string> { "home", "today" } };
            string xml = AutoXmlSerializer.Serialize(note).ToString();
            Console.WriteLine(xml);
            Note read = AutoXmlSerializer.DeserializeStreaming<Note>(xml);
            Console.WriteLine("Read back: {0}, {1:yyyy-MM-dd}, tags {2}", read.Title, read.Written, read.Tags.Print(", "));

            var locator = new AppLocator { Dispatcher = Deployment.Current.Dispatcher };
            AppServiceLocator.Instance = locator;
            PmvpWp7ServiceLocator.AddServices(locator);
            PmvpUtilsWp7ServiceLocator.AddServices(locator);
            var navigation = new NavigationHelper();
            PmvpUtilsWp7ServiceLocator.AddNavigationHelperMappings(navigation);
            locator.CacheImpl(navigation);
            var version = new VersionInfo("Sella", "QuickText", 1, 0, 2, 7, null, new DateTime(2011, 6, 1));
            locator.CacheImpl(version);
            locator.CacheImpl(new AboutPresenterConfig
            {
                VersionInfo = version,
                ResourceAssembly = typeof(Program).Assembly,
                HelpContentResourceStreamName = "help.html",
                AppWebsiteLink = "http://localhost/quicktext",
            });
            locator.CacheImpl(new SendFeedbackPresenterConfig
            {
                VersionInfo = version,
                FeedbackEmailAddress = "feedback@localhost",
                FeedbackEmailSubject = "QuickText feedback",
                FeedbackEmailBodyFormat = "{0}",
            });
            var appHelper = new DefaultAppHelper();
            locator.CacheImpl<IAppHelper>(appHelper);
            var phoneService = new PhoneApplicationService();
            // Attached before PhoneApplicationFrame.Start, which raises Launching on the current
            // service as soon as it runs.
            phoneService.Launching += (s, e) => appHelper.OnAppLaunch();
            phoneService.Deactivated += (s, e) => appHelper.OnAppSuspend();
            phoneService.Activated += (s, e) => appHelper.OnAppResume();
            phoneService.Closing += (s, e) => appHelper.OnAppClose();

            // Starts on the About page by its component URI; the frame creates the page class that
            // the XAML's x:Class names.
            PhoneApplicationFrame frame = PhoneApplicationFrame.Start(new Uri("/PmvpUtilsWp7;component/Ui/Views/Impl/Pages/AboutPage.xaml", UriKind.Relative));
            // Content is already set here, because Start waits on the UI thread until its Navigate
            // has built and entered the page.
            var about = (AboutPage)frame.Content;
            // SpinUntil gives up after 10 000 ms without throwing, and its result is not checked.
            SpinWait.SpinUntil(() => about.ViewModel != null && about.ViewModel.AllControlsEnabled, 10000);
            Console.WriteLine("About page, version: {0}", about.ViewModel.AppVersionString);

            ((Button)about.FindName("g_btn_SendFeedback")).Tap();
            // Navigation asked for by the tap is queued on the UI thread and runs after Tap
            // returns, so the frame is polled; the lambda stores the page in feedback as it
            // checks.
            SendFeedbackPage feedback = null;
            SpinWait.SpinUntil(() => (feedback = frame.Content as SendFeedbackPage) != null && feedback.ViewModel != null && feedback.ViewModel.AllControlsEnabled, 10000);
            Console.WriteLine("Feedback page: {0}", feedback.ViewModel.Prompt);
            ((TextBox)feedback.FindName("field_UserText")).Type("Please add reminders.");
            ((ApplicationBarIconButton)feedback.ApplicationBar.Buttons[0]).Tap();

            // The stand-in leaves for the email and comes back: thanks, then the About page again.
            SpinWait.SpinUntil(() => frame.Content is AboutPage && frame.Content != about, 10000);
            // Requiring a page other than about means the wait ends only on an About page built
            // anew, as Arrive does after LeaveAndComeBack has dropped every page; the first About
            // instance does not count.
            Console.WriteLine("Back on the About page.");
        }
    }
}
