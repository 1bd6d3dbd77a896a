/*
 * Extension helpers that run delegates on a Dispatcher's thread and block the caller until they
 * finish. UI utilities are built on them: a depth-first walk of nested panels, message boxes, and
 * enabling or disabling application bar items. Each marshalling helper first calls CheckAccess.
 * From another thread it queues the delegate with BeginInvoke and waits on a ManualResetEvent; on
 * the dispatcher's own thread it either runs the delegate directly or returns false. The message
 * box helpers call themselves again through Invoke, so MessageBox.Show always runs on the page's
 * dispatcher thread.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Com.SellaTo.Utils;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System.Threading;

namespace Com.SellaTo.Utils.Mobile
{
    public static class AppExtensions
    {
        /// <summary>
        /// From another thread this queues a and blocks until a has completed. On d's own thread it
        /// calls a inline, because waiting there for a queued item would block the very thread that
        /// has to run it.
        /// </summary>
        public static void Invoke(this Dispatcher d, Action a)
        {
            if (!d.CheckAccess())
            {
                ManualResetEvent mre = new ManualResetEvent(false);
                d.BeginInvoke(() =>
                {
                    a();
                    mre.Set();
                });
                mre.WaitOne();
            }
            else
            {
                a();
            }
        }

        /// <summary>
        /// The queued lambda captures ret, and the caller reads it only after the event is set, so
        /// the caller receives exactly the value a returned.
        /// </summary>
        public static T Invoke<T>(this Dispatcher d, Func<T> a)
        {
            if (!d.CheckAccess())
            {
                ManualResetEvent mre = new ManualResetEvent(false);
                T ret = default(T);
                d.BeginInvoke(() =>
                {
                    ret = a();
                    mre.Set();
                });
                mre.WaitOne();
                return ret;
            }
            else
            {
                return a();
            }
        }

        /// <summary>
        /// Returns true only when it had to marshal, and by then a has already run. False means the
        /// caller is on d's thread and a was not run, so callers follow the pattern "if
        /// (!d.InvokeIfRequired(x)) x();".
        /// </summary>
        public static bool InvokeIfRequired(this Dispatcher d, Action a)
        {
            if (!d.CheckAccess())
            {
                ManualResetEvent mre = new ManualResetEvent(false);
                d.BeginInvoke(() =>
                {
                    a();
                    mre.Set();
                });
                mre.WaitOne();
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// When this returns false, a is not called and result is left unchanged.
        /// </summary>
        public static bool InvokeIfRequired<T>(this Dispatcher d, Func<T> a, ref T result)
        {
            if (!d.CheckAccess())
            {
                ManualResetEvent mre = new ManualResetEvent(false);
                T ret = default(T);
                d.BeginInvoke(() =>
                {
                    ret = a();
                    mre.Set();
                });
                mre.WaitOne();
                result = ret;
                return true;
            }
            else
            {
                return false;
            }
        }


        /// <summary>
        /// If the calling thread is not the UI thread, the UI thread
        /// will be blocked.
        /// </summary>
        public static T InvokeGet<T>(this UserControl self, Func<T> getter)
        {
            // Invoke already waits for its queued delegate, so this second event is set before
            // Invoke returns and WaitOne completes immediately.
            if (!self.Dispatcher.CheckAccess())
            {
                T value = default(T);
                ManualResetEvent mre = new ManualResetEvent(false);
                Invoke(self.Dispatcher, () =>
                    {
                        value = getter();
                        mre.Set();
                    });
                mre.WaitOne();
                return value;
            }
            else
            {
                return getter();
            }
        }

        public static void InvokeSet<T>(this UserControl self, Action<T> setter, T value)
        {
            if (!self.Dispatcher.CheckAccess())
            {
                ManualResetEvent mre = new ManualResetEvent(false);
                Invoke(self.Dispatcher, () =>
                {
                    setter(value);
                    mre.Set();
                });
                mre.WaitOne();
            }
            else
            {
                setter(value);
            }
        }

        /// <summary>
        /// Yields in depth-first pre-order, and only Panel children are descended into. For
        /// example, a Grid holding a StackPanel with two buttons yields the StackPanel, then both
        /// buttons. Because this is an iterator, ThrowIfNull runs only when enumeration starts, not
        /// when the method is called.
        /// </summary>
        public static IEnumerable<UIElement> GetAllChildren(this Panel self)
        {
            self.ThrowIfNull("self");
            foreach (UIElement child in self.Children)
            {
                yield return child;
                var p = child as Panel;
                if (p != null)
                {
                    foreach (UIElement descendant in p.GetAllChildren())
                    {
                        yield return descendant;
                    }
                }
            }
        }

        /// <summary>
        /// Shows the same OK-only box as DisplayMessage.
        /// </summary>
        public static void DisplayErrorMessage(this PhoneApplicationPage self, String text, String caption)
        {
            self.DisplayMessage(text, caption);
        }

        public static void DisplayMessage(this PhoneApplicationPage self, String text, String caption)
        {
            // From another thread, the caller stays blocked until the user dismisses the box.
            if (!self.Dispatcher.CheckAccess())
            {
                self.Dispatcher.Invoke(() => self.DisplayMessage(text, caption));
            }
            else
            {
                MessageBox.Show(text, caption, MessageBoxButton.OK);
            }
        }

        /// <summary>
        /// Returns true only when the user picks OK; any other result, such as Cancel, gives false.
        /// </summary>
        public static Boolean DisplayYesNoChoice(this PhoneApplicationPage self, String text, String caption)
        {
            if (!self.Dispatcher.CheckAccess())
            {
                return self.Dispatcher.Invoke(() => self.DisplayYesNoChoice(text, caption));
            }
            else
            {
                return MessageBox.Show(text, caption, MessageBoxButton.OKCancel) == MessageBoxResult.OK;
            }
        }

        /// <summary>
        /// Does nothing when the page has no ApplicationBar; otherwise it sets IsEnabled on every
        /// icon button and every menu item alike.
        /// </summary>
        public static void SetApplicationBarEnabled(this PhoneApplicationPage self, Boolean enabled)
        {
            if (self.ApplicationBar == null) return;

            // foreach casts each entry, so an entry that is not an ApplicationBarIconButton would
            // throw InvalidCastException.
            foreach (ApplicationBarIconButton iconButton in self.ApplicationBar.Buttons)
            {
                iconButton.IsEnabled = enabled;
            }

            foreach (ApplicationBarMenuItem menuItem in self.ApplicationBar.MenuItems)
            {
                menuItem.IsEnabled = enabled;
            }
        }
    }
}
