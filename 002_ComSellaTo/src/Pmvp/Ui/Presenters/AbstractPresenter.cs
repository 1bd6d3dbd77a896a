using System.Collections.Generic;
using System.Threading;
using System;
using Com.SellaTo.Utils;

namespace Com.SellaTo.Pmvp.Ui.Presenters {
	public abstract class AbstractPresenter {
		#region Properties

		protected List<IDisposable> components = new List<System.IDisposable>();

		/// <summary>
		/// Used for simple navigating back and forth between views
		/// This is not a stack, I did not want to go down the path of coding a full navigational stack
		/// This rather catches a view being loaded that should not have (it will immediately close it)
		/// Whenever that view loads a second time (i.e. the intended show)
		/// then the ReturnToPresenter is set to null: effectively removing the wrap around the view
		/// </summary>
		private static Type s_ReturnToPresenter;
		/// <summary>
		/// Only null or AbstractPresenter subtypes are accepted; this is static, so one value is
		/// shared by all presenters.
		/// </summary>
		protected static Type ReturnToPresenter {
			get {
				return s_ReturnToPresenter;
			}
			set {
				if (
					value != null &&
					!s_AbstractPresenterType.IsAssignableFrom(value)
					) {
					throw new ArgumentException("{0} is not assignable to {1}".FormatWith(value.Name, s_AbstractPresenterType.Name));
				}

				s_ReturnToPresenter = value;
			}
		}

		#endregion

		#region Fields

		private bool m_IsDisposing = false;
		private int m_NumAsyncThreads = 0;
		private readonly object lock_m_NumAsyncThreads = new object();
		protected readonly ManualResetEvent m_WaitForAsyncThreadsToFinishMre = new ManualResetEvent(true);

		#endregion

		#region Constructors

		protected AbstractPresenter() {
			DebugWriteLine("new");
		}

		#endregion

		#region Methods

		public void Dispose() {
			DebugWriteLine("Dispose");

			// Set before disposal so queued work not yet started returns instead of running.
			m_IsDisposing = true;
			OnDispose();

			// Components are disposed after OnDispose, so subclass cleanup can still use them.
			foreach (IDisposable item in components) {
				item.Dispose();
			}
		}

		protected virtual void OnDispose() {
		}

		protected void ExecuteAsync(Action a) {
			// execute and track the action in a worker thread

			ThreadPool.QueueUserWorkItem((obj) => {
				// Work queued before Dispose but started after it is skipped.
				if (m_IsDisposing) {
					return;
				}

				lock (lock_m_NumAsyncThreads) {
					// The first running action resets the event and the last one sets it, so
					// waiters block only while work is in flight.
					if (m_NumAsyncThreads == 0) {
						m_WaitForAsyncThreadsToFinishMre.Reset();
					}

					Interlocked.Increment(ref m_NumAsyncThreads);
				}

				try {
					// Checked again because Dispose may have begun while this thread waited for
					// the lock.
					if (!m_IsDisposing) {
						a();
					}
				}
				finally {
					lock (lock_m_NumAsyncThreads) {
						Interlocked.Decrement(ref m_NumAsyncThreads);

						if (m_NumAsyncThreads == 0) {
							m_WaitForAsyncThreadsToFinishMre.Set();
						}
					}
				}
			});
		}

		protected void DebugWriteLine(string msg) {
		}

		private static readonly Type s_AbstractPresenterType = typeof(AbstractPresenter);
		#endregion
	}
}
