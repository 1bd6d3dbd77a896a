using System;
using System.Windows.Controls;
using System.Windows.Threading;
using Com.SellaTo.Utils;
using System.Threading;

namespace Com.SellaTo.Utils.Mobile
{
    public abstract class SilverlightServiceLocatorBase : ServiceLocatorBase
    {
        //服务初始化时所在的Dispatcher
        public Dispatcher Dispatcher { get; set; }

        //Control子类在Dispatcher线程上创建，其余类型直接创建
        protected override Func<Type, object> DefaultInitializer
        {
            get
            {
                // Dispatcher must be set before any Control subclass is resolved; on its own thread
                // the control is built at once.
                return (t) =>
                {
                    if (!t.IsSubclassOf(typeof(Control)) || this.Dispatcher.CheckAccess())
                    {
                        return this.CreateInstance(t);
                    }
                    else
                    {
                        object impl = null;
                        Exception error = null;
                        ManualResetEvent mre = new ManualResetEvent(false);

                        // Controls must be built on the interface thread; the caller blocks until
                        // the dispatcher has run the creation, and gets its fault if it threw.
                        this.Dispatcher.BeginInvoke(() =>
                        {
                            try { impl = this.CreateInstance(t); }
                            catch (Exception e) { error = e; }
                            mre.Set();
                        });

                        mre.WaitOne();
                        mre.Close();
                        if (error != null) throw error;

                        return impl;
                    }
                };
            }
        }

        /// <summary>
        /// Override to build instances some other way; the default needs a public parameterless
        /// constructor.
        /// </summary>
        protected virtual object CreateInstance(Type t)
        {
            return Activator.CreateInstance(t);
        }
    }
}
