/*
 * Holds the app lifecycle events (unhandled exception, launching, suspending, resuming, closing)
 * and the current launch and status values. Each On* method sets an in-progress status, raises its
 * event synchronously, then sets the finished status, so handlers see the in-progress value.
 * Adding and removing handlers is lock-free: the delegate is rebuilt and swapped in with
 * Interlocked.CompareExchange, retrying when another thread changed the field in between. Each
 * backing field starts as a no-op delegate, so raising needs no null check.
 */
using System;
using System.Collections.Generic;
using Com.SellaTo.Utils;

namespace Com.SellaTo.Pmvp.Utils {
	public class DefaultAppHelper : IAppHelper {
		/// <summary>
		/// The no-op is private and no subscriber can remove it. It stays first in the invocation
		/// list and keeps the field from being null.
		/// </summary>
		private Action<object, HandledEventArgs<Exception>> m_UnhandledException = new Action<object, HandledEventArgs<Exception>>((a, b) => { });
		public event Action<object, HandledEventArgs<Exception>> UnhandledException {
			add {
				Action<object, HandledEventArgs<Exception>> wasValue;
				Action<object, HandledEventArgs<Exception>> isValue = m_UnhandledException;

				// If CompareExchange returns something other than wasValue, another thread swapped
				// in a new delegate, and the combine is redone on that newer value. Delegates are
				// immutable, so no list is changed in place.
				do {
					wasValue = isValue;
					var newValue = (Action<object, HandledEventArgs<Exception>>) Delegate.Combine(wasValue, value);
					isValue = System.Threading.Interlocked.CompareExchange(ref m_UnhandledException, newValue, wasValue);
				}
				while (isValue != wasValue);
			}

			// Same retry pattern with Delegate.Remove. It drops the last matching occurrence and
			// leaves the list unchanged when the handler is absent.
			remove {
				Action<object, HandledEventArgs<Exception>> wasValue;
				Action<object, HandledEventArgs<Exception>> isValue = m_UnhandledException;

				do {
					wasValue = isValue;
					var newValue = (Action<object, HandledEventArgs<Exception>>) Delegate.Remove(wasValue, value);
					isValue = System.Threading.Interlocked.CompareExchange(ref m_UnhandledException, newValue, wasValue);
				}
				while (isValue != wasValue);
			}
		}

		/// <summary>
		/// Invokes handlers one at a time in subscription order, starting with the no-op, and stops
		/// as soon as one sets Handled, so later handlers skip an exception already dealt with.
		/// DynamicInvoke wraps a handler's exception in TargetInvocationException.
		/// </summary>
		protected void FireUnhandledException(object sender, HandledEventArgs<Exception> e) {
			foreach (var i in m_UnhandledException.GetInvocationList()) {
				i.DynamicInvoke(sender, e);
				if (e.Handled) {
					break;
				}
			}
		}

		private Action m_Launching = new Action(() => { });
		public event Action Launching {
			add {
				Action wasValue;
				Action isValue = m_Launching;

				do {
					wasValue = isValue;
					var newValue = (Action) Delegate.Combine(wasValue, value);
					isValue = System.Threading.Interlocked.CompareExchange(ref m_Launching, newValue, wasValue);
				}
				while (isValue != wasValue);
			}

			remove {
				Action wasValue;
				Action isValue = m_Launching;

				do {
					wasValue = isValue;
					var newValue = (Action) Delegate.Remove(wasValue, value);
					isValue = System.Threading.Interlocked.CompareExchange(ref m_Launching, newValue, wasValue);
				}
				while (isValue != wasValue);
			}
		}

		/// <summary>
		/// Invokes every handler on the calling thread; an exception from one skips the rest.
		/// </summary>
		protected void FireLaunching() {
			m_Launching();
		}

		private Action m_Suspending = new Action(() => { });
		public event Action Suspending {
			add {
				Action wasValue;
				Action isValue = m_Suspending;

				do {
					wasValue = isValue;
					var newValue = (Action) Delegate.Combine(wasValue, value);
					isValue = System.Threading.Interlocked.CompareExchange(ref m_Suspending, newValue, wasValue);
				}
				while (isValue != wasValue);
			}

			remove {
				Action wasValue;
				Action isValue = m_Suspending;

				do {
					wasValue = isValue;
					var newValue = (Action) Delegate.Remove(wasValue, value);
					isValue = System.Threading.Interlocked.CompareExchange(ref m_Suspending, newValue, wasValue);
				}
				while (isValue != wasValue);
			}
		}

		protected void FireSuspending() {
			m_Suspending();
		}

		private Action m_Resuming = new Action(() => { });
		public event Action Resuming {
			add {
				Action wasValue;
				Action isValue = m_Resuming;

				do {
					wasValue = isValue;
					var newValue = (Action) Delegate.Combine(wasValue, value);
					isValue = System.Threading.Interlocked.CompareExchange(ref m_Resuming, newValue, wasValue);
				}
				while (isValue != wasValue);
			}

			remove {
				Action wasValue;
				Action isValue = m_Resuming;

				do {
					wasValue = isValue;
					var newValue = (Action) Delegate.Remove(wasValue, value);
					isValue = System.Threading.Interlocked.CompareExchange(ref m_Resuming, newValue, wasValue);
				}
				while (isValue != wasValue);
			}
		}

		protected void FireResuming() {
			m_Resuming();
		}

		private Action m_Closing = new Action(() => { });
		public event Action Closing {
			add {
				Action wasValue;
				Action isValue = m_Closing;

				do {
					wasValue = isValue;
					var newValue = (Action) Delegate.Combine(wasValue, value);
					isValue = System.Threading.Interlocked.CompareExchange(ref m_Closing, newValue, wasValue);
				}
				while (isValue != wasValue);
			}

			remove {
				Action wasValue;
				Action isValue = m_Closing;

				do {
					wasValue = isValue;
					var newValue = (Action) Delegate.Remove(wasValue, value);
					isValue = System.Threading.Interlocked.CompareExchange(ref m_Closing, newValue, wasValue);
				}
				while (isValue != wasValue);
			}
		}

		protected void FireClosing() {
			m_Closing();
		}

		/// <summary>
		/// IsFresh after OnAppLaunch, IsResume after OnAppResume; suspend and close leave it
		/// unchanged.
		/// </summary>
		public AppLaunchStatus LaunchStatus { get; protected set; }

		public AppStatus Status { get; protected set; }

		public virtual void OnUnhandledException(object sender, HandledEventArgs<Exception> e) {
			FireUnhandledException(sender, e);
		}

		/// <summary>
		/// If a Launching handler throws, Status stays at Launching rather than Launched.
		/// </summary>
		public virtual void OnAppLaunch() {
			LaunchStatus = AppLaunchStatus.IsFresh;
			Status = AppStatus.Launching;
			FireLaunching();
			Status = AppStatus.Launched;
		}

		public virtual void OnAppSuspend() {
			Status = AppStatus.Suspending;
			FireSuspending();
			Status = AppStatus.Suspended;
		}

		/// <summary>
		/// Overwrites LaunchStatus, so it reports how the app last started.
		/// </summary>
		public virtual void OnAppResume() {
			LaunchStatus = AppLaunchStatus.IsResume;
			Status = AppStatus.Resuming;
			FireResuming();
			Status = AppStatus.Resumed;
		}

		/// <summary>
		/// The same bracket pattern as launch, suspend and resume: Closing during the handlers,
		/// then Closed.
		/// </summary>
		public virtual void OnAppClose() {
			Status = AppStatus.Closing;
			FireClosing();
			Status = AppStatus.Closed;
		}

		/// <summary>
		/// Runs the close sequence first so Closing handlers get a chance to run, then ends the
		/// process with exit code 0. Code after this call does not run.
		/// </summary>
		public virtual void ForceExit() {
			OnAppClose();
			Environment.Exit(0);
		}
	}
}
