/*
 * Sets up an app for tests the way the phone would run it. The constructor feeds scripted answers
 * to console input, registers the utility services, navigation mappings, presenter configs and the
 * app helper in the locator, and ties the lifecycle service's four events to the helper; starting
 * the frame on the About page is the last step. WaitForPage polls the frame's content, and Dispose
 * presses Back until the content is gone, then restores console input and disposes the screen.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Com.SellaTo.Pmvp.Ui.Presenters;
using Com.SellaTo.Pmvp.Utils;
using Com.SellaTo.Utils;
using Com.SellaTo.Utils.Mobile;
using ComSellaTo.Tests.Wp7;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace ComSellaTo.Tests.Pages
{
    /// <summary>
    /// An app as the phone runs it: services, configs and a DefaultAppHelper wired to the phone's
    /// lifecycle, started on the About page, with the screen captured and the user's answers given.
    /// </summary>
    public sealed class PhoneApp : IDisposable
    {
        public const string AboutUri = "/PmvpUtilsWp7;component/Ui/Views/Impl/Pages/AboutPage.xaml";

        public readonly Screen Screen = new Screen();
        public readonly AppLocator Locator;
        public readonly NavigationHelper Navigation = new NavigationHelper();
        public readonly DefaultAppHelper Helper = new DefaultAppHelper();
        public readonly PhoneApplicationService Service = new PhoneApplicationService();
        public readonly PhoneApplicationFrame Frame;
        /// <summary>
        /// The console input in place before construction is kept here so Dispose can put it back
        /// after the scripted answers replace it.
        /// </summary>
        private readonly TextReader m_In = Console.In;

        public PhoneApp(params string[] answers)
        {
            // The parts block pool threads while they wait for pages and the UI thread.
            ThreadPool.SetMinThreads(32, 32);
            // The answers become one line each, with a trailing newline so the last one is also a
            // complete line; for example "yes", "no" become "yes", newline, "no", newline, and no
            // answers give a single empty line.
            Console.SetIn(new StringReader(string.Join(Environment.NewLine, answers) + Environment.NewLine));
            Locator = AppLocator.Register();
            PmvpUtilsWp7ServiceLocator.AddServices(Locator);
            PmvpUtilsWp7ServiceLocator.AddNavigationHelperMappings(Navigation);
            Locator.CacheImpl(Navigation);
            // One VersionInfo from the locator is shared by all three presenter configs below.
            VersionInfo version = Locator.GetImpl<VersionInfo>();
            Locator.CacheImpl(new AboutPresenterConfig
            {
                VersionInfo = version,
                ResourceAssembly = typeof(PhoneApp).Assembly,
                HelpContentResourceStreamName = "help.html",
                AppWebsiteLink = "http://localhost/quicktext",
            });
            Locator.CacheImpl(new SendFeedbackPresenterConfig
            {
                VersionInfo = version,
                FeedbackEmailAddress = "feedback@localhost",
                FeedbackEmailSubject = "QuickText feedback",
                FeedbackEmailBodyFormat = "Feedback: {0}",
            });
            Locator.CacheImpl(new ReportBugPresenterConfig
            {
                VersionInfo = version,
                FeedbackEmailAddress = "bugs@localhost",
                FeedbackEmailSubject = "QuickText bug",
                FeedbackEmailBodyFormat = "Bug: {0} Log: {1}",
            });
            Locator.CacheImpl<IAppHelper>(Helper);
            // The handlers are attached before the frame starts, so the helper sees any lifecycle
            // event the service raises from then on.
            Service.Launching += (s, e) => Helper.OnAppLaunch();
            Service.Deactivated += (s, e) => Helper.OnAppSuspend();
            Service.Activated += (s, e) => Helper.OnAppResume();
            Service.Closing += (s, e) => Helper.OnAppClose();

            Frame = PhoneApplicationFrame.Start(new Uri(AboutUri, UriKind.Relative));
        }

        /// <summary>Waits for a page of this type that is not the one given.</summary>
        public T WaitForPage<T>(object notThis = null) where T : PhoneApplicationPage
        {
            T page = null;
            // Each poll casts the frame's content to T. Waiting ends once that is a T other than
            // notThis, or after 10000 ms.
            SpinWait.SpinUntil(() => (page = Frame.Content as T) != null && !ReferenceEquals(page, notThis), 10000);
            // A null page here means the content never became a T in time.
            if (page == null) throw new TimeoutException("No " + typeof(T).Name + " shown");
            return page;
        }

        public T Find<T>(PhoneApplicationPage page, string name)
        {
            // The cast throws InvalidCastException if the named element is not a T.
            return (T)page.FindName(name);
        }

        /// <summary>The person presses Back until the app closes.</summary>
        public void Dispose()
        {
            // At most five presses, stopping early once the frame has no content.
            for (int i = 0; i < 5 && Frame.Content != null; i++)
            {
                Frame.PressBack();
            }
            Console.SetIn(m_In);
            Screen.Dispose();
        }
    }
}
