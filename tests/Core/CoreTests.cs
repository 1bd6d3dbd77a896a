/*
 * Exercises the core presenter framework, the service locator, the app helper, the reflective
 * equality helper, version comparison and the stream and collection extensions against
 * hand-written fakes. FakeView records each call made on it as a string in Calls, so tests compare
 * the exact sequence of calls a presenter makes. FakeApp counts Init calls and notes their thread.
 * The presenter subclasses expose protected hooks such as ExecuteAsync, ReturnToPresenter and
 * DoAppSuspendingWork so tests can drive them. Presenters do work on other threads, so several
 * tests wait on ManualResetEvents or spin with time limits instead of asserting at once.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Threading;
using Com.SellaTo.Pmvp.Model;
using Com.SellaTo.Pmvp.Ui.Presenters;
using Com.SellaTo.Pmvp.Ui.Views;
using Com.SellaTo.Pmvp.Utils;
using Com.SellaTo.Utils;
using Xunit;

namespace ComSellaTo.Tests.Core
{
    /// <summary>
    /// Acts on nothing and only logs. Show logs "show" before raising Shown, so anything a
    /// presenter does in response to Shown appears after it in Calls.
    /// </summary>
    public class FakeView : IView
    {
        /// <summary>
        /// Each event starts with a no-op delegate, so raising it with no subscriber does not throw
        /// a NullReferenceException.
        /// </summary>
        public event Action Loaded = delegate { };
        public event Action Shown = delegate { };
        public event EventHandler<CancelEventArgs> DoClose = delegate { };
        public event Action Closed = delegate { };
        public event Action Unloaded = delegate { };

        public readonly List<string> Calls = new List<string>();
        /// <summary>
        /// Set by Dispose, so a test on another thread can wait for disposal or poll it with
        /// WaitOne(0).
        /// </summary>
        public readonly ManualResetEvent Disposed = new ManualResetEvent(false);

        public void RaiseLoaded() { Loaded(); }
        public void RaiseUnloaded() { Unloaded(); }

        public void EnableAllControls(bool enabled) { Calls.Add("enable " + enabled); }
        public void Close() { Calls.Add("close"); }
        public void Show() { Calls.Add("show"); Shown(); }
        public void DisplayErrorMessage(string text, string caption) { }
        /// <summary>
        /// Logged as "caption: text". The feedback tests look for this form, for example "Error:
        /// Please enter your feedback.".
        /// </summary>
        public void DisplayMessage(string text, string caption) { Calls.Add(caption + ": " + text); }
        /// <summary>
        /// Always answers yes, so any confirmation a presenter asks for goes ahead.
        /// </summary>
        public bool DisplayYesNoChoice(string text, string caption) { return true; }
        public void Dispose() { Disposed.Set(); }
    }

    public class FakeApp : IApp
    {
        public event Action Launching = delegate { };
        public event Action Initialized = delegate { };
        public event Action Suspending = delegate { };
        public event Action Resuming = delegate { };
        public event Action Closing = delegate { };

        /// <summary>
        /// Incremented with Interlocked because Init may run on a pool thread. The app presenter
        /// test expects exactly 1 after two presenters share the app.
        /// </summary>
        public int Inits;
        /// <summary>
        /// Holds the managed thread id of the last Init, so a test can check that Init did not run
        /// on the test thread.
        /// </summary>
        public int InitThread;
        public readonly ManualResetEvent InitDone = new ManualResetEvent(false);
        public bool IsInitialized { get; private set; }

        /// <summary>
        /// loadAsync is ignored. Init always completes synchronously on whatever thread calls it.
        /// </summary>
        public void Init(bool loadAsync)
        {
            Interlocked.Increment(ref Inits);
            InitThread = Thread.CurrentThread.ManagedThreadId;
            IsInitialized = true;
            Initialized();
            // Set last, after IsInitialized and the Initialized handlers, so a thread woken by it
            // sees the app fully initialised.
            InitDone.Set();
        }

        public void RaiseSuspending() { Suspending(); }
    }

    public class ListPresenter : AbstractGenericPresenter<FakeView>
    {
        public int Refreshes;
        public ListPresenter(FakeView view) : base(view) { }
        protected override void RefreshData() { Refreshes++; }
        /// <summary>
        /// Logs "update N" with the current refresh count, so the expected call list shows that
        /// RefreshData ran before UpdateToView.
        /// </summary>
        protected override void UpdateToView() { View.Calls.Add("update " + Refreshes); }
        public void Run(Action a) { ExecuteAsync(a); }
        /// <summary>
        /// Makes this presenter's own type the return target. The return test expects views of
        /// other presenters to be closed when they load, until a view of this type loads.
        /// </summary>
        public void ReturnHere() { ReturnToPresenter = GetType(); }
    }

    public class OtherPresenter : AbstractGenericPresenter<FakeView>
    {
        public OtherPresenter(FakeView view) : base(view) { }
    }

    public class AppPresenter : AbstractAppPresenter<FakeView, FakeApp>
    {
        public readonly ManualResetEvent SuspendStarted = new ManualResetEvent(false);
        /// <summary>
        /// Volatile because it is written on the thread that raises Suspending and read on the test
        /// thread after Dispose.
        /// </summary>
        public volatile bool SuspendWorkDone;
        public AppPresenter(FakeApp app, FakeView view) : base(app, view) { }
        /// <summary>
        /// Signals the start, then takes 300 ms before setting the flag. This leaves a window in
        /// which the test calls Dispose, to show that Dispose waits for this work.
        /// </summary>
        protected override void DoAppSuspendingWork()
        {
            SuspendStarted.Set();
            Thread.Sleep(300);
            SuspendWorkDone = true;
        }
    }

    /// <summary>
    /// Members marked with the plain attribute take part in equality, hashing, cloning and copying.
    /// The test shows that Note, marked with three false flags, is left out of all of them. Rank is
    /// a field, which shows fields are covered as well as properties. The copy constructor sets
    /// only Name; CloneByConstructor relies on it.
    /// </summary>
    public class Versioned
    {
        [SimpleEqualsAndHashcode]
        public string Name { get; set; }
        [SimpleEqualsAndHashcode]
        public List<int> Parts { get; set; }
        [SimpleEqualsAndHashcode]
        public KeyValuePair<string, string[]> Tag { get; set; }
        [SimpleEqualsAndHashcode(false, false, false)]
        public string Note { get; set; }
        [SimpleEqualsAndHashcode]
        public int Rank;

        public Versioned() { }
        public Versioned(Versioned other) { Name = "copy of " + other.Name; }
    }

    public class CoreTests
    {
        [Fact]
        public void ServiceLocator_ThroughAppServiceLocator()
        {
            // The locator is also installed as AppServiceLocator.Instance, so mappings added
            // through either reference land in the same object.
            var locator = new ServiceLocatorBase();
            AppServiceLocator.Instance = locator;
            AppServiceLocator.Instance.AddMapping(typeof(IList<string>), typeof(List<string>));
            AppServiceLocator.Instance.AddMapping(typeof(StringBuilder), false);

            // A mapping with no flag caches its instance, so two lookups return the same List.
            Assert.Same(AppServiceLocator.Instance.GetImpl<IList<string>>(), AppServiceLocator.Instance.GetImpl<IList<string>>());
            // A mapping with false builds a fresh StringBuilder on every lookup.
            Assert.NotSame(AppServiceLocator.Instance.GetImpl<StringBuilder>(), AppServiceLocator.Instance.GetImpl<StringBuilder>());
            // Random has no mapping yet, so the lookup throws.
            Assert.Throws<ArgumentException>(() => AppServiceLocator.Instance.GetImpl<Random>());

            var mine = new Random();
            // CacheImpl registers an existing object under its type, which makes Random resolvable
            // and returns that very instance.
            AppServiceLocator.Instance.CacheImpl(mine);
            Assert.Same(mine, AppServiceLocator.Instance.GetImpl<Random>());

            var built = new List<Type>();
            // The factory receives the implementation type Uri, not the requested type object.
            // built therefore ends up holding exactly one entry, typeof(Uri).
            locator.AddMapping(typeof(object), typeof(Uri), false, t => { built.Add(t); return new Uri("http://localhost/"); });
            locator.GetImpl<object>();
            Assert.Equal(new[] { typeof(Uri) }, built);
        }

        [Fact]
        public void GenericPresenter_ControlsWaitForShowAndDataIsPushed()
        {
            var view = new FakeView();
            var presenter = new ListPresenter(view);
            // The constructor has already disabled the controls before Show is called.
            Assert.Equal(new[] { "enable False" }, view.Calls);

            // Expected order: refresh and update the view, show it, then enable the controls. The
            // count in "update 1" shows a single refresh.
            presenter.Show();
            // Show refreshes once; the Shown that follows does not refresh again.
            Assert.Equal(new[] { "enable False", "update 1", "show", "enable True" }, view.Calls);

            // Unloading makes the presenter release and dispose its view. This happens off the
            // calling thread, hence the spin of up to 2 s.
            view.RaiseUnloaded();
            Assert.True(SpinWait.SpinUntil(() => presenter.View == null, 2000));
            Assert.True(view.Disposed.WaitOne(0));
        }

        [Fact]
        public void Presenter_AsyncWorkSkippedAfterDisposeAndDisposeWaits()
        {
            var view = new FakeView();
            var presenter = new ListPresenter(view);
            var release = new ManualResetEvent(false);
            var started = new ManualResetEvent(false);
            bool finished = false;
            // The action blocks on release, so the work is still running when Dispose is called.
            presenter.Run(() => { started.Set(); release.WaitOne(); finished = true; });
            Assert.True(started.WaitOne(2000));

            presenter.Dispose();
            bool ran = false;
            // Queued after Dispose, so the test expects it never to run and ran to stay false.
            presenter.Run(() => ran = true);
            // Gives the queued action a chance to run if it were going to, and gives Dispose a
            // chance to dispose the view early.
            Thread.Sleep(100);
            // The view is not disposed while work is still running.
            Assert.False(view.Disposed.WaitOne(0));
            // Releasing the work lets it finish. Only then is the view disposed, and finished is
            // already true by that point.
            release.Set();
            Assert.True(view.Disposed.WaitOne(2000));
            Assert.True(finished);
            Assert.False(ran);
        }

        [Fact]
        public void ReturnToPresenter_ClosesOtherViewsUntilItsOwnLoads()
        {
            // mine's view is created but not loaded yet, so the return target is set while no view
            // of its type has loaded.
            var mine = new ListPresenter(new FakeView());
            mine.ReturnHere();

            var otherView = new FakeView();
            new OtherPresenter(otherView);
            // While the target is set, a different presenter's view is closed as soon as it loads.
            otherView.RaiseLoaded();
            Assert.Contains("close", otherView.Calls);

            // Once the target's own view loads it is not closed, and views loaded afterwards stay
            // open as well.
            mine.View.RaiseLoaded();
            Assert.DoesNotContain("close", mine.View.Calls);
            var laterView = new FakeView();
            new OtherPresenter(laterView);
            laterView.RaiseLoaded();
            Assert.DoesNotContain("close", laterView.Calls);
        }

        [Fact]
        public void AppPresenter_InitsOffThreadOnceAndDisposeWaitsForSuspend()
        {
            var app = new FakeApp();
            var presenter = new AppPresenter(app, new FakeView());
            // Constructing the presenter starts Init on another thread; the test waits up to 2 s
            // for it.
            Assert.True(app.InitDone.WaitOne(2000));
            Assert.NotEqual(Thread.CurrentThread.ManagedThreadId, app.InitThread);
            // The app already reports IsInitialized, so this second presenter must not call Init
            // again. The sleep gives a stray asynchronous Init time to be counted.
            new AppPresenter(app, new FakeView());
            Thread.Sleep(100);
            Assert.Equal(1, app.Inits);

            // Suspending is raised from a pool thread, so the 300 ms suspend work runs there while
            // the test thread calls Dispose.
            ThreadPool.QueueUserWorkItem(o => app.RaiseSuspending());
            Assert.True(presenter.SuspendStarted.WaitOne(2000));
            presenter.Dispose();
            // Dispose returned only after the suspend work finished, so the flag is read at once
            // with no waiting.
            Assert.True(presenter.SuspendWorkDone);
        }

        [Fact]
        public void AppHelper_LifecycleAndUnhandledChain()
        {
            var helper = new DefaultAppHelper();
            var seen = new List<string>();
            // The handler reads Status while the event is being raised. The test expects Launching
            // at that moment and Launched after OnAppLaunch returns.
            helper.Launching += () => seen.Add("launching " + helper.Status);
            helper.Suspending += () => seen.Add("suspending");
            helper.Resuming += () => seen.Add("resuming");
            helper.Closing += () => seen.Add("closing");

            helper.OnAppLaunch();
            Assert.Equal(AppStatus.Launched, helper.Status);
            helper.OnAppSuspend();
            Assert.Equal(AppStatus.Suspended, helper.Status);
            helper.OnAppResume();
            Assert.Equal(AppStatus.Resumed, helper.Status);
            helper.OnAppClose();
            Assert.Equal(AppStatus.Closed, helper.Status);
            Assert.Equal(new[] { "launching Launching", "suspending", "resuming", "closing" }, seen);

            var handlers = new List<int>();
            // This handler marks the exception as handled, which stops the handlers after it in
            // the chain.
            Action<object, HandledEventArgs<Exception>> second = (s, e) => { handlers.Add(2); e.Handled = true; };
            helper.UnhandledException += (s, e) => handlers.Add(1);
            helper.UnhandledException += second;
            helper.UnhandledException += (s, e) => handlers.Add(3);
            var args = new HandledEventArgs<Exception>(new Exception());
            // Handlers run in subscription order and stop once one sets Handled. Handler 3 is
            // therefore skipped and handlers is [1, 2].
            helper.OnUnhandledException(this, args);
            Assert.True(args.Handled);
            Assert.Equal(new[] { 1, 2 }, handlers);

            helper.UnhandledException -= second;
            // With the handling one removed, both remaining handlers run and append 1 and 3,
            // giving [1, 2, 1, 3].
            helper.OnUnhandledException(this, new HandledEventArgs<Exception>(new Exception()));
            Assert.Equal(new[] { 1, 2, 1, 3 }, handlers);
        }

        [Fact]
        public void SimpleEqualsAndHashcode_ComparesMarkedMembers()
        {
            Func<Versioned> make = () => new Versioned
            {
                Name = "a",
                Parts = new List<int> { 1, 2 },
                Tag = new KeyValuePair<string, string[]>("k", new[] { "v" }),
                Note = "one",
            };
            // Each call to make builds new List and array instances, so any equality below
            // compares contents, not references.
            Versioned a = make(), b = make();
            b.Note = "two";
            // Only the excluded Note differs, so the objects are equal and hash alike.
            Assert.True(SimpleEqualsAndHashcode.Equals(a, b));
            Assert.Equal(SimpleEqualsAndHashcode.GetHashCode(a), SimpleEqualsAndHashcode.GetHashCode(b));
            // Changing the marked field Rank is enough to make them unequal.
            b.Rank = 1;
            Assert.False(SimpleEqualsAndHashcode.Equals(a, b));

            b = make();
            // The list contents differ, [1, 2] against [1, 2, 3].
            b.Parts.Add(3);
            Assert.False(SimpleEqualsAndHashcode.Equals(a, b));
            b = make();
            // The array inside the KeyValuePair is compared by its elements: "v" against "w".
            b.Tag = new KeyValuePair<string, string[]>("k", new[] { "w" });
            Assert.False(SimpleEqualsAndHashcode.Equals(a, b));
            Assert.False(SimpleEqualsAndHashcode.Equals(a, null));
            // Null and an object of another type are both unequal.
            Assert.False(SimpleEqualsAndHashcode.Equals(a, "a"));

            var clone = (Versioned)SimpleEqualsAndHashcode.Clone(a);
            Assert.True(SimpleEqualsAndHashcode.Equals(a, clone));
            // Clone copies the marked members but not Note, which stays null.
            Assert.Null(clone.Note);
            Assert.Equal("copy of a", ((Versioned)SimpleEqualsAndHashcode.CloneByConstructor(a)).Name);
            // Assert.Throws matches the exact type, so this expects a plain Exception and not a
            // subclass. object has no constructor that takes an instance of itself.
            Assert.Throws<Exception>(() => SimpleEqualsAndHashcode.CloneByConstructor(new object()));

            var target = new Versioned { Note = "kept" };
            // Copy writes the marked members from a into target and leaves the excluded Note as
            // "kept".
            SimpleEqualsAndHashcode.Copy(target, a);
            Assert.Equal("a", target.Name);
            Assert.Equal("kept", target.Note);
        }

        [Fact]
        public void VersionInfo_StringsAndComparison()
        {
            var v = new VersionInfo("Co", "Prod", 1, 2, 3, 4, "beta", new DateTime(2011, 2, 3));
            // The four numbers are joined with dots and the suffix follows after a space.
            Assert.Equal("1.2.3.4 beta", v.VersionString);
            // The full id adds company and product, a "v" before the version, and the release date
            // in parentheses.
            Assert.Equal("Co Prod v1.2.3.4 beta (02/03/2011)", v.FullProductId);
            // ProductId keeps only the major number.
            Assert.Equal("Co Prod v1", v.ProductId);
            Assert.Equal("Prod v1.2.3.4 beta", v.ToString());

            // Missing parts count as zero, so 1.2 equals 1.2.0.0.
            Assert.Equal(0, VersionInfo.CompareVersions("1.2", "1.2.0.0"));
            // Parts compare as numbers, not text: 10 is greater than 9.
            Assert.True(VersionInfo.CompareVersions("1.10", "1.9") > 0);
            // With the same numbers, a version with a suffix ranks below one without.
            Assert.True(VersionInfo.CompareVersions("1.0.0.12", "1.0.0.12 beta") < 0);
            // Between suffixes on the same numbers, the test expects rc above beta.
            Assert.True(VersionInfo.CompareVersions("1.0.0.12 rc", "1.0.0.12 beta") > 0);
            // Numbers are decided before suffixes, so 9 rc is below 12.
            Assert.True(VersionInfo.CompareVersions("1.0.0.9 rc", "1.0.0.12") < 0);
            Assert.Throws<ArgumentNullException>(() => VersionInfo.CompareVersions(null, "1"));
        }

        [Fact]
        public void StreamUtilsAndExtensions()
        {
            var source = new MemoryStream(Encoding.UTF8.GetBytes("héllo"));
            var target = new MemoryStream();
            // A two-byte buffer forces many reads. It splits "héllo" so that the two UTF-8 bytes
            // of é arrive in different reads: the first read is h plus é's first byte.
            StreamUtils.CopyStream(source, target, new byte[2]);
            Assert.Equal(source.ToArray(), target.ToArray());
            Assert.Equal("héllo", new MemoryStream(target.ToArray()).ToString(Encoding.UTF8));
            // A character split between two reads of the stream.
            string longText = new string('a', 128 * 1024 - 1) + "é";
            // The a's fill 131071 bytes, so é takes bytes 131071 and 131072 and straddles a read
            // boundary at 128 KiB.
            Assert.Equal(longText, new MemoryStream(Encoding.UTF8.GetBytes(longText)).ToString(Encoding.UTF8));

            Assert.True(" \t".IsNullOrEmptyOrBlank());
            // The comparison ignores leading and trailing spaces as well as case.
            Assert.True(" abc".EqualsInsensitive("ABC "));
            // Matches a substring of any element, here "ell" inside "Hello".
            Assert.True(new[] { "x", "Hello" }.ContainsInsensitive("ell"));
            Assert.Equal("1, 2, 3", new[] { 1, 2, 3 }.Print(", "));
            // Both bounds are inclusive: two items satisfy "at least 2", and three items fail "at
            // most 2".
            Assert.True(new[] { 1, 2 }.CountGreaterThanOrEqualTo(2));
            Assert.False(new[] { 1, 2, 3 }.CountLessThanOrEqualTo(2));
            Assert.Equal(5, "x".IntTryParseOrDefault(5));
            Assert.True(3.In(1, 2, 3));

            var list = new List<string> { "a", "b", "c" };
            list.Replace("b", "B");
            // RemoveWhere reports true when it removed something. After the earlier Replace the
            // list is [B, c].
            Assert.True(list.RemoveWhere(s => s == "a"));
            Assert.Equal(new[] { "B", "c" }, list);
            Assert.Throws<KeyNotFoundException>(() => list.Replace(s => s == "z", "Z"));
            // The int list holds 0, the default of int, and a predicate that matches nothing must
            // still throw.
            Assert.Throws<KeyNotFoundException>(() => new List<int> { 0, 1 }.Replace(i => i == 5, 7));

            var shade = DayOfWeek.Monday;
            // Parsing is case-sensitive. "friday" fails and leaves shade at Friday from the call
            // before.
            Assert.True(Extensions.EnumTryParse("Friday", ref shade));
            Assert.False(Extensions.EnumTryParse("friday", ref shade));
            Assert.Equal(DayOfWeek.Friday, shade);
        }
    }
}
