// Stand-in for the Windows Phone 7 host: the one UI thread (System.Windows.Deployment and
// System.Windows.Threading.Dispatcher). No part of the product.
using System.Collections.Concurrent;
using System.Threading;

namespace System.Windows
{
    public sealed class Deployment
    {
        private static readonly Deployment s_Current = new Deployment();

        private Deployment()
        {
            Dispatcher = new Threading.Dispatcher();
        }

        public static Deployment Current
        {
            get { return s_Current; }
        }

        public Threading.Dispatcher Dispatcher { get; private set; }
    }
}

namespace System.Windows.Threading
{
    /// <summary>
    /// Runs queued work, one item at a time, on its own thread; work that throws is written to
    /// standard error and the queue goes on.
    /// </summary>
    public sealed class Dispatcher
    {
        private readonly BlockingCollection<Action> m_Queue = new BlockingCollection<Action>();
        private readonly Thread m_Thread;

        internal Dispatcher()
        {
            m_Thread = new Thread(Loop) { IsBackground = true, Name = "UI thread" };
            m_Thread.Start();
        }

        public bool CheckAccess()
        {
            return Thread.CurrentThread == m_Thread;
        }

        public void BeginInvoke(Action a)
        {
            m_Queue.Add(a);
        }

        /// <summary>
        /// Runs what a person does on the UI thread and waits for it; a fault is handed back to
        /// the caller.
        /// </summary>
        internal void Perform(Action a)
        {
            if (CheckAccess())
            {
                a();
                return;
            }

            Exception thrown = null;
            using (var done = new ManualResetEventSlim(false))
            {
                m_Queue.Add(() =>
                {
                    try { a(); }
                    catch (Exception ex) { thrown = ex; }
                    finally { done.Set(); }
                });
                done.Wait();
            }
            if (thrown != null) throw new InvalidOperationException(thrown.Message, thrown);
        }

        private void Loop()
        {
            foreach (Action a in m_Queue.GetConsumingEnumerable())
            {
                try
                {
                    a();
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine(ex);
                }
            }
        }
    }
}
