/*
 * Exercises the phone services an app resolves through its service locator: isolated-storage
 * files, the exception log, app state, launchers, and the dispatcher and control helpers. Each
 * test first calls AppLocator.Register, which installs a new locator as the shared static
 * AppServiceLocator.Instance, so GetImpl calls made before it would reach whatever locator an
 * earlier test left behind. File tests work under a root named with a fresh GUID, so runs don't
 * collide, and delete that root at the end. Launcher tests read what the services print by
 * capturing console output with Screen. Threading tests compare where work runs against the
 * deployment dispatcher's own thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Com.SellaTo.Pmvp.Model.Services;
using Com.SellaTo.Pmvp.Ui.Views.Impl.ViewModels;
using Com.SellaTo.Pmvp.Utils;
using Com.SellaTo.Utils;
using Com.SellaTo.Utils.Mobile;
using Com.SellaTo.Utils.Wp7;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Xunit;
using MobileExtensions = Com.SellaTo.Utils.Mobile.Extensions;

namespace ComSellaTo.Tests.Wp7
{
    /// <summary>The service locator an app derives, as the phone apps do.</summary>
    public class AppLocator : SilverlightServiceLocatorBase
    {
        public static AppLocator Register()
        {
            var locator = new AppLocator { Dispatcher = Deployment.Current.Dispatcher };
            AppServiceLocator.Instance = locator;
            PmvpWp7ServiceLocator.AddServices(locator);
            locator.CacheImpl(new VersionInfo("Sella", "QuickText", 1, 2, 3, 4, null, new DateTime(2011, 1, 2)));
            return locator;
        }
    }

    /// <summary>Standard output as the phone's screen.</summary>
    public sealed class Screen : IDisposable
    {
        /// <summary>
        /// Holds the writer that was current at construction so Dispose can put it back.
        /// </summary>
        private readonly TextWriter m_Out = Console.Out;
        private readonly StringWriter m_Screen = new StringWriter();
        private readonly TextWriter m_Synchronized;

        public Screen()
        {
            Console.SetOut(m_Screen);
            // Read right after SetOut, Console.Out is the writer Console actually writes through,
            // not m_Screen itself; Text locks that writer while copying the buffer.
            m_Synchronized = Console.Out;
        }

        public string Text
        {
            get { lock (m_Synchronized) return m_Screen.ToString(); }
        }

        /// <summary>
        /// Polls Text for up to 10000 ms and returns true as soon as it contains text, or false on
        /// timeout, which suits output written from another thread.
        /// </summary>
        public bool Shows(string text)
        {
            return SpinWait.SpinUntil(() => Text.Contains(text), 10000);
        }

        public void Dispose()
        {
            Console.SetOut(m_Out);
        }
    }

    public class ProbeControl : Control
    {
        public bool BuiltOnUiThread { get; private set; }
        /// <summary>
        /// Records whether the constructor ran on the thread that owns the control's dispatcher,
        /// which shows the tests where the locator built it.
        /// </summary>
        public ProbeControl() { BuiltOnUiThread = Dispatcher.CheckAccess(); }
    }

    public class FaultyControl : Control
    {
        /// <summary>
        /// Always throws from its constructor, so a test can see how the locator hands a
        /// construction fault back.
        /// </summary>
        public FaultyControl() { throw new InvalidOperationException("no such control"); }
    }

    public class Wp7Tests
    {
        [Fact]
        public void AppFile_FilesAndDirectoriesInIsolatedStorage()
        {
            AppLocator.Register();
            IAppFile files = AppServiceLocator.Instance.GetImpl<IAppFile>();
            string root = "apptest-" + Guid.NewGuid().ToString("N");

            // The nested paths below are written without first creating "deep", so FileCreate and
            // FileAppendText are expected to make missing directories, and appending creates a
            // file that doesn't yet exist.
            files.CreateDirectoryIfNotExists(root + "/sub");
            Assert.True(files.DirectoryExists(root + "/sub"));
            files.FileCreate(root + "/deep/a.txt", s => s.Write(new byte[] { 65, 66 }, 0, 2));
            files.FileAppendText(root + "/deep/a.txt", w => w.Write("C"));
            files.FileAppendText(root + "/sub/b.txt", w => w.Write("new"));
            string read = null;
            files.FileOpenRead(root + "/deep/a.txt", s => read = new StreamReader(s).ReadToEnd());
            Assert.Equal("ABC", read);
            // GetFilesIn yields the directory joined with the file name, not bare names;
            // GetDirectoriesIn(root) counts "sub" and "deep", hence 2.
            Assert.Equal(new[] { Path.Combine(root + "/sub", "b.txt") }, files.GetFilesIn(root + "/sub"));
            Assert.Equal(2, files.GetDirectoriesIn(root).Count());
            Assert.True(files.GetFreeSpace() > 0);

            // A file created again starts empty.
            files.FileCreate(root + "/deep/a.txt", s => s.WriteByte(90));
            files.FileOpenRead(root + "/deep/a.txt", s => read = new StreamReader(s).ReadToEnd());
            Assert.Equal("Z", read);

            files.DeleteDirectory(root, true);
            Assert.False(files.DirectoryExists(root));
            // Deleting a file that doesn't exist is expected to pass without an exception.
            files.FileDelete(root + "/never.txt");
        }

        [Fact]
        public void AppFile_MissingFilesAndDirectoriesAndNonRecursiveDelete()
        {
            AppLocator.Register();
            IAppFile files = AppServiceLocator.Instance.GetImpl<IAppFile>();
            string root = "apptest-" + Guid.NewGuid().ToString("N");

            // A missing file fails with IsolatedStorageException, but a missing directory fails
            // with DirectoryNotFoundException; ToList enumerates the result so an error raised
            // during enumeration still surfaces inside the lambda.
            Assert.Throws<IsolatedStorageException>(() => files.FileOpenRead(root + "/missing.txt", s => { }));
            Assert.Throws<DirectoryNotFoundException>(() => files.GetFilesIn(root).ToList());

            files.FileCreate(root + "/x.txt", s => s.WriteByte(1));
            // A non-recursive delete of a directory that still holds a file throws and leaves the
            // file in place.
            Assert.Throws<IsolatedStorageException>(() => files.DeleteDirectory(root, false));
            Assert.True(files.FileExists(root + "/x.txt"));
            files.DeleteDirectory(root, true);
        }

        [Fact]
        public void AppFile_OneLockPerPath()
        {
            AppLocator.Register();
            IAppFile files = AppServiceLocator.Instance.GetImpl<IAppFile>();
            string root = "apptest-" + Guid.NewGuid().ToString("N");
            files.CreateDirectory(root);
            files.FileAppendText(root + "/a.txt", w => w.Write(""));
            var inRead = new ManualResetEvent(false);
            var release = new ManualResetEvent(false);
            var order = new List<string>();

            // The reader keeps its callback open until release is set; inRead tells the test the
            // lock on a.txt is held before the other writes start.
            var reader = new Thread(() => files.FileOpenRead(root + "/a.txt", s => { inRead.Set(); release.WaitOne(); lock (order) order.Add("read"); }));
            reader.Start();
            Assert.True(inRead.WaitOne(2000));

            // Another path is free while a.txt is held; the same path under other case waits.
            files.FileAppendText(root + "/b.txt", w => w.Write("b"));
            // The 200 ms sleep gives this writer time to reach its callback; an empty order
            // afterwards shows it is blocked behind the reader.
            var writer = new Thread(() => files.FileAppendText(root + "/A.TXT", w => { lock (order) order.Add("append"); }));
            writer.Start();
            Thread.Sleep(200);
            lock (order) Assert.Empty(order);
            release.Set();
            reader.Join();
            writer.Join();
            // "read" before "append" proves the writer waited for the reader's callback to finish,
            // not just for the test.
            Assert.Equal(new[] { "read", "append" }, order);
            files.DeleteDirectory(root, true);
        }

        [Fact]
        public void ExceptionLog_LogsReadsAndDeletes()
        {
            AppLocator.Register();
            IExceptionLogService log = AppServiceLocator.Instance.GetImpl<IExceptionLogService>();
            // Clears any log left by earlier runs so HasExceptionLog starts false.
            log.DeleteExceptionLog();
            Assert.False(log.HasExceptionLog);

            log.LogException(new InvalidOperationException("first fault"));
            log.LogException(new ArgumentException("second fault"));
            Assert.True(log.HasExceptionLog);
            // Both faults appear in one text, so LogException adds to the log rather than
            // replacing it.
            string text = log.GetExceptionLog();
            Assert.Contains("first fault", text);
            Assert.Contains("second fault", text);
            Assert.Contains("QuickText v1.2.3.4", text);
            Assert.Contains(DateTime.UtcNow.ToString("yyyy-MM-dd"), text);

            log.DeleteExceptionLog();
            Assert.False(log.HasExceptionLog);
        }

        [Fact]
        public void AppState_TransientAndPersistent()
        {
            AppLocator.Register();
            // Values set through the transient service are expected to land in this service's
            // State dictionary.
            var service = new PhoneApplicationService();
            var transient = AppServiceLocator.Instance.GetImpl<ITransientAppStateService>();
            transient["draft"] = "hello";
            Assert.Equal("hello", service.State["draft"]);
            Assert.True(transient.Remove("draft"));

            var persistent = AppServiceLocator.Instance.GetImpl<IPersistentAppStateService>();
            string key = "key-" + Guid.NewGuid().ToString("N");
            persistent[key] = 42;
            Assert.Contains(key, persistent.Keys);
            // Add on an existing key throws, while the indexer above sets or replaces a value.
            Assert.Throws<ArgumentException>(() => persistent.Add(key, 1));
            persistent.Save();
            // After Save the test reads the raw settings file from the user store and only checks
            // that the key's text appears in it.
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            using (var reader = new StreamReader(store.OpenFile("__ApplicationSettings", FileMode.Open)))
            {
                Assert.Contains(key, reader.ReadToEnd());
            }
            Assert.True(persistent.Remove(key));
            persistent.Save();
            Assert.False(DesignModeDetector.IsInDesignMode);
        }

        [Fact]
        public void Launchers_PrintTheirTasks()
        {
            AppLocator.Register();
            // The launchers print their task details to the console, which Screen captures for the
            // checks below.
            using (var screen = new Screen())
            {
                AppServiceLocator.Instance.GetImpl<ILaunchLinkService>().LaunchLink("http://localhost/help");
                AppServiceLocator.Instance.GetImpl<ILaunchMarketplaceAppDetailsService>().Launch();
                Assert.True(AppServiceLocator.Instance.GetImpl<ISendEmailService>().Send("me@localhost", "Hi", "Body text"));
                Assert.True(AppServiceLocator.Instance.GetImpl<ISendMessageService>().Send(new[] { "+100", "+200" }, "sms text"));

                Assert.Contains("WebBrowserTask URL: http://localhost/help", screen.Text);
                Assert.Contains("MarketplaceDetailTask", screen.Text);
                Assert.Contains("To: me@localhost", screen.Text);
                Assert.Contains("Subject: Hi", screen.Text);
                Assert.Contains("Body: Body text", screen.Text);
                // Several message recipients are printed joined with "; ".
                Assert.Contains("To: +100; +200", screen.Text);
                Assert.Contains("Body: sms text", screen.Text);
            }
            // An empty link is rejected with ArgumentNullException; this runs after Screen has
            // restored the console.
            Assert.Throws<ArgumentNullException>(() => AppServiceLocator.Instance.GetImpl<ILaunchLinkService>().LaunchLink(""));
        }

        [Fact]
        public void SilverlightLocator_BuildsControlsOnTheUiThread()
        {
            AppLocator locator = AppLocator.Register();
            // StringBuilder, which is not a control, is mapped alongside the control to compare
            // how the two are built.
            locator.AddMapping(typeof(ProbeControl), false);
            locator.AddMapping(typeof(StringBuilder), false);

            // GetImpl is called from the test thread, which is not the dispatcher's thread
            // (SilverlightHelpers checks this), yet the control reports being built on the UI
            // thread.
            Assert.True(locator.GetImpl<ProbeControl>().BuiltOnUiThread);
            Assert.NotNull(locator.GetImpl<StringBuilder>());

            // Asked for on the UI thread itself, the control is built there at once.
            bool builtOnUi = false;
            // A worker thread invokes onto the dispatcher and asks from there; Wait(5000) keeps
            // the test from hanging if the dispatcher never runs it.
            Assert.True(System.Threading.Tasks.Task.Run(() => Deployment.Current.Dispatcher.Invoke(() => builtOnUi = locator.GetImpl<ProbeControl>().BuiltOnUiThread)).Wait(5000));
            Assert.True(builtOnUi);

            // A control that cannot be built hands its fault to the caller.
            locator.AddMapping(typeof(FaultyControl), false);
            // The constructor's exception must pass through GetImpl; Wait wraps a task fault in an
            // AggregateException, so the test accepts any exception and searches its full text for
            // the message.
            var faulty = System.Threading.Tasks.Task.Run(() => locator.GetImpl<FaultyControl>());
            Exception fault = Assert.ThrowsAny<Exception>(() => faulty.Wait(5000));
            Assert.Contains("no such control", fault.ToString());
        }

        [Fact]
        public void SilverlightHelpers()
        {
            Dispatcher d = Deployment.Current.Dispatcher;
            // The test thread is not the dispatcher's thread, while code run through Invoke is.
            Assert.False(d.CheckAccess());
            Assert.True(d.Invoke(() => d.CheckAccess()));
            bool ranHere = false;
            // Called on the dispatcher's own thread, InvokeIfRequired is expected to return false
            // and not run the action.
            Assert.False(d.Invoke(() => d.InvokeIfRequired(() => ranHere = true)));
            Assert.False(ranHere);

            var grid = new Grid();
            var inner = new StackPanel();
            var a = new TextBlock();
            var b = new TextBlock();
            grid.Children.Add(inner);
            inner.Children.Add(a);
            grid.Children.Add(b);
            // Descendants come depth-first: inner, then its child a, then b.
            Assert.Equal(new UIElement[] { inner, a, b }, grid.GetAllChildren());

            var page = new PhoneApplicationPage { ApplicationBar = new ApplicationBar() };
            page.ApplicationBar.Buttons.Add(new ApplicationBarIconButton());
            page.ApplicationBar.MenuItems.Add(new ApplicationBarMenuItem());
            // One call is expected to disable both the bar's buttons and its menu items.
            page.SetApplicationBarEnabled(false);
            Assert.False(((ApplicationBarMenuItem)page.ApplicationBar.Buttons[0]).IsEnabled);
            Assert.False(((ApplicationBarMenuItem)page.ApplicationBar.MenuItems[0]).IsEnabled);

            // EnumGetValues returns values in declared order and throws ArgumentException for a
            // type that is not an enum; EnumTryParse returns false for an unknown name.
            Assert.Equal(new[] { DayOfWeek.Sunday, DayOfWeek.Monday }, MobileExtensions.EnumGetValues<DayOfWeek>().Take(2));
            Assert.Throws<ArgumentException>(() => MobileExtensions.EnumGetValues<int>());
            DayOfWeek day;
            Assert.False(MobileExtensions.EnumTryParse("nonsense", out day));
            var items = new[] { 1, 2 }.ToObservable();
            // AddRange appends to the collection made by ToObservable, giving 1, 2, 3.
            items.AddRange(new[] { 3 });
            Assert.Equal(new[] { 1, 2, 3 }, items);
            Assert.Equal("AllControlsEnabled", INPCHelper.GetPropertyName(() => new AbstractViewModel().AllControlsEnabled));

            string path = Path.GetTempFileName();
            File.WriteAllText(path, "from a request");
            string body = null;
            // A file URI makes the request read the temp file; DoResponseStreamWork hands the
            // response stream to the callback within the 5000 ms limit.
            WebRequest.Create(new Uri(path)).DoResponseStreamWork(5000, s => body = new StreamReader(s).ReadToEnd());
            Assert.Equal("from a request", body);
            File.Delete(path);
            // Once the file is deleted, the same request is expected to throw.
            Assert.ThrowsAny<Exception>(() => WebRequest.Create(new Uri(path)).DoResponseStreamWork(5000, s => { }));
        }
    }
}
