/*
 * Runs the library's phone pages end to end through a PhoneApp harness. It waits for pages to
 * load, finds controls by name, taps or types into them, and checks the screen text the harness
 * reports for launched tasks and message boxes. Tests cover the About page's version, help and
 * links, the feedback and bug-report email flows, drafts kept or dropped across navigation, query
 * strings, view facades called off and on the UI thread, and service registration. Page work
 * happens on the UI dispatcher, so assertions spin or wait with time limits. FeedbackView extends
 * the core FakeView so presenters can also run without any page.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Navigation;
using Com.SellaTo.Pmvp.Model.Services;
using Com.SellaTo.Pmvp.Ui.Presenters;
using Com.SellaTo.Pmvp.Ui.Views;
using Com.SellaTo.Pmvp.Ui.Views.Impl.Pages;
using Com.SellaTo.Pmvp.Ui.Views.Impl.ViewFacades;
using Com.SellaTo.Pmvp.Utils;
using Com.SellaTo.Utils;
using Com.SellaTo.Utils.Mobile;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Xunit;

namespace ComSellaTo.Tests.Pages
{
    public class PagesTests
    {
        /// <summary>
        /// Component path of the feedback page. The navigation test expects query pairs to be
        /// appended to it exactly as given.
        /// </summary>
        const string FeedbackUri = "/PmvpUtilsWp7;component/Ui/Views/Impl/Pages/SendFeedbackPage.xaml";

        [Fact]
        public void About_ShowsVersionAndHelpAndOpensItsLinks()
        {
            using (var app = new PhoneApp())
            {
                AboutPage about = app.WaitForPage<AboutPage>();
                Assert.True(app.Screen.Shows("QuickText help: type, then send."));
                // The version string is filled in after the page loads, so the test spins for up
                // to 5 s.
                Assert.True(SpinWait.SpinUntil(() => about.ViewModel.AppVersionString == "QuickText v1.2.3.4", 5000));

                // Each link launches a phone task. The About page is awaited again before the next
                // button is tapped.
                app.Find<Button>(about, "g_btn_LaunchAppRateLink").Tap();
                Assert.True(app.Screen.Shows("MarketplaceDetailTask"));
                about = app.WaitForPage<AboutPage>(about);

                app.Find<Button>(about, "g_btn_LaunchAppWebsiteLink").Tap();
                Assert.True(app.Screen.Shows("WebBrowserTask URL: http://localhost/quicktext"));
                about = app.WaitForPage<AboutPage>(about);

                app.Find<Button>(about, "g_btn_SendFeedback").Tap();
                SendFeedbackPage feedback = app.WaitForPage<SendFeedbackPage>();
                // ViewModel is still null until the page is wired, so it is checked before Prompt.
                // The expected prompt names the app.
                Assert.True(SpinWait.SpinUntil(() => feedback.ViewModel != null && feedback.ViewModel.Prompt == "How can QuickText be improved?", 5000));
            }
        }

        [Fact]
        public void About_LinkInHelpOpensTheBrowserNotThePage()
        {
            using (var app = new PhoneApp())
            {
                AboutPage about = app.WaitForPage<AboutPage>();
                Assert.True(app.Screen.Shows("QuickText help"));
                // A link followed inside the embedded help browser goes to a WebBrowserTask; the
                // test expects no report of the embedded browser opening it.
                app.Find<WebBrowser>(about, "g_WebBrowser").FollowLink(new Uri("http://localhost/more"));

                Assert.True(app.Screen.Shows("WebBrowserTask URL: http://localhost/more"));
                Assert.DoesNotContain("WebBrowser opens", app.Screen.Text);
            }
        }

        [Fact]
        public void SendFeedback_SendsTheTypedTextThenThanksAndCloses()
        {
            using (var app = new PhoneApp(""))
            {
                AboutPage about = app.WaitForPage<AboutPage>();
                app.Find<Button>(about, "g_btn_SendFeedback").Tap();
                SendFeedbackPage page = app.WaitForPage<SendFeedbackPage>();
                var send = (ApplicationBarIconButton)page.ApplicationBar.Buttons[0];
                var text = app.Find<TextBox>(page, "field_UserText");
                // Controls start disabled until the presenter enables them, so typing waits for
                // AllControlsEnabled.
                Assert.True(SpinWait.SpinUntil(() => page.ViewModel != null && page.ViewModel.AllControlsEnabled, 5000));

                // Send is enabled only for text that is not blank.
                Assert.False(send.IsEnabled);
                text.Type("   ");
                Assert.False(send.IsEnabled);
                // Typing appends, so the field now holds "   Works well".
                text.Type("Works well");
                Assert.True(send.IsEnabled);

                send.Tap();
                // The body is "Feedback: " followed by the field as typed: one separator space
                // plus the three typed spaces gives four spaces before "Works well".
                Assert.True(app.Screen.Shows("Body: Feedback:    Works well"));
                Assert.Contains("To: feedback@localhost", app.Screen.Text);
                Assert.Contains("Subject: QuickText feedback", app.Screen.Text);

                // Coming back from the email the page is built again: thanks, then back to About.
                Assert.True(app.Screen.Shows("MessageBox [Thanks] Your feedback is appreciated!"));
                app.WaitForPage<AboutPage>();
                // Returning from the email task counts as a resume, so LaunchStatus is IsResume.
                Assert.Equal(AppLaunchStatus.IsResume, app.Helper.LaunchStatus);
            }
        }

        [Fact]
        public void SendFeedback_SentAgainInOneRunGetsANewView()
        {
            using (var app = new PhoneApp("", ""))
            {
                // Two full send rounds in one run. Each round must get a fresh view with an empty
                // field.
                for (int round = 0; round < 2; round++)
                {
                    app.Find<Button>(app.WaitForPage<AboutPage>(), "g_btn_SendFeedback").Tap();
                    SendFeedbackPage page = app.WaitForPage<SendFeedbackPage>();
                    var send = (ApplicationBarIconButton)page.ApplicationBar.Buttons[0];
                    Assert.True(SpinWait.SpinUntil(() => page.ViewModel != null && page.ViewModel.AllControlsEnabled, 5000));
                    // The feedback sent before is not restored: the form opens empty.
                    Assert.True(string.IsNullOrEmpty(page.ViewModel.UserText));
                    Assert.False(send.IsEnabled);
                    app.Find<TextBox>(page, "field_UserText").Type("round " + round);
                    send.Tap();
                    Assert.True(app.Screen.Shows("Body: Feedback: round " + round + Environment.NewLine));
                    // The next round taps a button on About, so the loop waits for it to be back
                    // in the frame.
                    Assert.True(SpinWait.SpinUntil(() => app.Frame.Content is AboutPage, 5000));
                }
            }
        }

        [Fact]
        public void SendFeedback_DraftSavedOnDeactivatedAndRestoredAfterActivated()
        {
            using (var app = new PhoneApp(""))
            {
                app.Find<Button>(app.WaitForPage<AboutPage>(), "g_btn_SendFeedback").Tap();
                SendFeedbackPage page = app.WaitForPage<SendFeedbackPage>();
                Assert.True(SpinWait.SpinUntil(() => page.ViewModel != null && page.ViewModel.AllControlsEnabled, 5000));
                app.Find<TextBox>(page, "field_UserText").Type("my draft");

                SendFeedbackPage rebuilt = null;
                var restored = new ManualResetEvent(false);
                // The handler catches the page built on return, and its Loaded handler checks that
                // the draft typed before sending was restored.
                app.Navigation.Navigated += (s, e) =>
                {
                    rebuilt = e.Content as SendFeedbackPage;
                    if (rebuilt != null) rebuilt.Loaded += (o, a) => { if (rebuilt.ViewModel.UserText == "my draft") restored.Set(); };
                };
                ((ApplicationBarIconButton)page.ApplicationBar.Buttons[0]).Tap();

                Assert.True(restored.WaitOne(10000));
                // It is a new page instance, so the text came from saved state and not from the
                // old control.
                Assert.NotSame(page, rebuilt);
            }
        }

        [Fact]
        public void SendFeedback_BackDropsTheDraft()
        {
            using (var app = new PhoneApp())
            {
                app.Find<Button>(app.WaitForPage<AboutPage>(), "g_btn_SendFeedback").Tap();
                SendFeedbackPage page = app.WaitForPage<SendFeedbackPage>();
                // A draft is planted under the state key the presenter uses. Pressing back must
                // remove it.
                app.Service.State["AbstractEmailSendingPresenter.USER_TEXT"] = "old";

                app.Frame.PressBack();
                app.WaitForPage<AboutPage>();
                Assert.False(app.Service.State.ContainsKey("AbstractEmailSendingPresenter.USER_TEXT"));
            }
        }

        [Fact]
        public void SendFeedback_BlankTextRefusedWithAMessage()
        {
            using (var app = new PhoneApp())
            {
                // Presenters run directly on FeedbackView with no page, so messages land in Calls
                // as "caption: text".
                var view = new FeedbackView { UserText = "  " };
                new SendFeedbackPresenter(view).Show();
                view.Send();
                Assert.Contains("Error: Please enter your feedback.", view.Calls);
                // A refused send never launches the email task.
                Assert.DoesNotContain("EmailComposeTask", app.Screen.Text);

                // A bug report without details is refused and its log kept for the next try.
                var log = app.Locator.GetImpl<IExceptionLogService>();
                log.LogException(new InvalidOperationException("disk on fire"));
                var bugView = new FeedbackView { UserText = " " };
                new ReportBugPresenter(bugView).Show();
                bugView.Send();
                Assert.Contains("Error: Please enter some details about the crash/error.", bugView.Calls);
                // The log survives the refusal. The test deletes it so nothing is left behind.
                Assert.True(log.HasExceptionLog);
                log.DeleteExceptionLog();
            }
        }

        [Fact]
        public void ReportBug_YesSendsTheTextWithTheLogThenDeletesIt()
        {
            using (var app = new PhoneApp("ok", ""))
            {
                var log = app.Locator.GetImpl<IExceptionLogService>();
                log.LogException(new InvalidOperationException("disk on fire"));
                AboutPage about = app.WaitForPage<AboutPage>();

                // Show runs on a pool thread and returns within 10 s, by which time the apology
                // message box is on screen.
                Task asked = Task.Run(() => { if (log.HasExceptionLog) new ReportBugPresenter().Show(); });
                Assert.True(asked.Wait(10000));
                Assert.Contains("MessageBox [Sorry!] Looks like an error occurred", app.Screen.Text);
                SendFeedbackPage page = app.WaitForPage<SendFeedbackPage>();
                Assert.Equal("What were you doing when the application crashed or errored?", page.ViewModel.Prompt);
                app.Find<TextBox>(page, "field_UserText").Type("Saving a note");
                Assert.True(SpinWait.SpinUntil(() => page.ViewModel != null && page.ViewModel.AllControlsEnabled, 5000));
                ((ApplicationBarIconButton)page.ApplicationBar.Buttons[0]).Tap();

                // The body holds "Bug: ", the typed text, " Log: " and then the logged exception,
                // whose message "disk on fire" appears on screen.
                Assert.True(app.Screen.Shows("Body: Bug: Saving a note Log: "));
                Assert.Contains("disk on fire", app.Screen.Text);
                Assert.Contains("To: bugs@localhost", app.Screen.Text);
                Assert.True(app.Screen.Shows("MessageBox [Thanks]"));
                app.WaitForPage<AboutPage>(about);
                // The log is deleted after sending; the test spins until it is gone.
                Assert.True(SpinWait.SpinUntil(() => !log.HasExceptionLog, 5000));
            }
        }

        [Fact]
        public void ReportBug_NoDeletesTheLogAndCloses()
        {
            using (var app = new PhoneApp("no"))
            {
                var log = app.Locator.GetImpl<IExceptionLogService>();
                log.LogException(new InvalidOperationException("disk on fire"));
                AboutPage about = app.WaitForPage<AboutPage>();

                Task.Run(() => new ReportBugPresenter().Show());
                Assert.True(app.Screen.Shows("MessageBox [Sorry!]"));
                // Declining returns to the very same About page, deletes the log and sends no
                // email.
                Assert.Same(about, app.WaitForPage<AboutPage>());
                Assert.False(log.HasExceptionLog);
                Assert.DoesNotContain("EmailComposeTask", app.Screen.Text);
            }
        }

        [Fact]
        public void Navigation_QueryStringCurrentPageAndWiringOnce()
        {
            using (var app = new PhoneApp())
            {
                AboutPage about = app.WaitForPage<AboutPage>();
                Assert.Same(about, app.Navigation.CurrentPage);
                // The test expects false when wiring the page already on screen.
                Assert.False(app.Navigation.WireToPresenter(about));

                var uris = new List<Uri>();
                app.Navigation.Navigated += (s, e) => uris.Add(e.Uri);
                app.Navigation.NavigateTo<SendFeedbackPage>(new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("id", "5"), new KeyValuePair<string, string>("m", "x") });
                SendFeedbackPage page = app.WaitForPage<SendFeedbackPage>();
                Assert.Same(page, app.Navigation.CurrentPage);
                // Pairs are joined as ?id=5&m=x after the page's component path, in the order
                // given.
                Assert.Equal(new[] { FeedbackUri + "?id=5&m=x" }, uris.ConvertAll(u => u.OriginalString));
                Assert.False(app.Navigation.WireToPresenter(page));

                app.Frame.PressBack();
                AboutPage back = app.WaitForPage<AboutPage>();
                Assert.Same(back, app.Navigation.CurrentPage);
                // Called on the dispatcher. PhoneApplicationPage has no registered page mapping,
                // so NavigateTo throws KeyNotFoundException.
                System.Windows.Deployment.Current.Dispatcher.Invoke(() => Assert.Throws<KeyNotFoundException>(() => app.Navigation.NavigateTo<PhoneApplicationPage>()));
            }
        }

        [Fact]
        public void ViewFacade_ShowAndMessagesWaitForTheirOwnPage()
        {
            using (var app = new PhoneApp("ok"))
            {
                app.WaitForPage<AboutPage>();
                int feedbackPages = 0;
                app.Navigation.Navigated += (s, e) => { if (e.Content is SendFeedbackPage) Interlocked.Increment(ref feedbackPages); };
                var d = System.Windows.Deployment.Current.Dispatcher;
                var gate = new ManualResetEventSlim();
                // While the UI thread is busy, Show and a message both ask for the page; another
                // page is navigated to before it.
                d.BeginInvoke(() => { gate.Wait(); app.Frame.NavigationService.Navigate(new Uri(PhoneApp.AboutUri, UriKind.Relative)); });
                var view = new SendFeedbackViewFacade();
                // Show is issued first and DisplayMessage 300 ms later, both while the UI thread
                // is blocked on the gate.
                Task show = Task.Run(() => view.Show());
                Thread.Sleep(300);
                Task message = Task.Run(() => view.DisplayMessage("Hi", "Note"));
                Thread.Sleep(300);
                // Releasing the gate lets the About navigation run first. The facade must still
                // wait for its own feedback page before showing the message.
                gate.Set();

                Assert.True(Task.WaitAll(new[] { show, message }, 10000));
                Assert.True(app.Screen.Shows("MessageBox [Note] Hi"));
                // Show and the message share one feedback page, so exactly one navigation to it
                // happens.
                Assert.Equal(1, feedbackPages);

                // On the UI thread the page can never arrive while the caller waits, so it throws.
                Exception onUi = null;
                // Invoke runs the call on the UI thread. The outer task with a 5 s limit keeps a
                // hang from blocking the test.
                Assert.True(Task.Run(() => d.Invoke(() => { try { new SendFeedbackViewFacade().DisplayMessage("x", "y"); } catch (Exception e) { onUi = e; } })).Wait(5000));
                Assert.NotNull(onUi);
            }
        }

        [Fact]
        public void TrialMode_FromTheStoreLicence()
        {
            using (var app = new PhoneApp())
            {
                // Under the harness the licence reports a trial, so IsTrial is expected to be
                // true.
                Assert.True(app.Locator.GetImpl<ITrialModeService>().IsTrial);
            }
        }

        [Fact]
        public void Registration_MapsServicesViewsAndPages()
        {
            using (var app = new PhoneApp())
            {
                Assert.IsType<AboutViewFacade>(app.Locator.GetImpl<IAboutView>());
                Assert.IsType<SendFeedbackViewFacade>(app.Locator.GetImpl<ISendFeedbackView>());
                // One facade class serves both the feedback view and the bug-report view.
                Assert.IsType<SendFeedbackViewFacade>(app.Locator.GetImpl<IReportBugView>());
                // A bare PhoneApplicationPage has no presenter registered for it, so wiring throws
                // a plain Exception.
                Assert.Throws<Exception>(() => app.Navigation.WireToPresenter(new PhoneApplicationPage()));
            }
        }
    }

    /// <summary>A feedback view that records the messages shown and lets a test press send.</summary>
    public class FeedbackView : ComSellaTo.Tests.Core.FakeView, ISendFeedbackView, IReportBugView
    {
        public bool IsBugReport { get; set; }
        /// <summary>
        /// Starts with a no-op delegate, so Send does not throw when nothing has subscribed.
        /// </summary>
        public event Action DoSendEmail = delegate { };
        public string Prompt { get; set; }
        public string UserText { get; set; }
        public void FocusOnUserTextControl() { }
        /// <summary>
        /// Raises DoSendEmail as the send button would, so a test can submit without a page.
        /// </summary>
        public void Send() { DoSendEmail(); }
    }
}
