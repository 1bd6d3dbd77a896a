#region ================================================== using =
using System;
using System.Collections.Generic;
using System.Threading;
using System.IO;
using System.Net;
using System.Collections.ObjectModel;
using System.Reflection;
#endregion using

namespace Com.SellaTo.Utils.Mobile
{
	public static class Extensions
	{
		#region ================================================== methods =
		/// <summary>
		/// Turns the async request into a blocking call; must not run on the thread that would
		/// deliver the callback or it waits out the full timeout.
		/// </summary>
		public static void DoResponseStreamWork (this WebRequest req, int timeoutMs, Action<Stream> work)
		{
			ManualResetEvent finished = new ManualResetEvent (false);
			Exception thrown = null;

			req.BeginGetResponse (
				ar =>
				{
					try
					{
						using (var resp = req.EndGetResponse (ar))
						using (var rmStream = resp.GetResponseStream ())
							work (rmStream);
					}
					catch (Exception ex) { thrown = ex; }

					// Set after the work and any failure are recorded so the waiting thread sees
					// the final state.
					finished.Set ();
				},
				null);

			bool timeout = !finished.WaitOne (timeoutMs);

			if (timeout)
			{
				// On timeout the request is aborted; the callback may still run and set its fields
				// afterwards, but nobody reads them.
				req.Abort ();
				throw new WebException ("Timeout during WebRequest.GetResponse ()", WebExceptionStatus.Timeout);
			}

			// Rethrowing here resets the stack trace of the callback's exception.
			if (thrown != null) throw thrown;
		}

		/// <summary>Converts enumerable to observable collection by adding each item.</summary>
		/// <remarks>Throws if <paramref name="items"/> is null.</remarks>
		public static ObservableCollection<T> ToObservable<T>(this IEnumerable<T> items)
		{
			items.ThrowIfNull ("items");

			var c = new ObservableCollection<T> ();
			foreach (var item in items) c.Add (item);

			return c;
		}

		/// <summary>Adds each item iff <paramref name="self"/> is not null and <paramref name="items"/> are not null and <paramref name="items"/> has one or more.</summary>
		public static void AddRange<T>(this ObservableCollection<T> self, IEnumerable<T> items)
		{
			self.ThrowIfNull ("self");

			if (items.IsNullOrEmpty ()) return;
			foreach (var item in items) self.Add (item);
		}

		/// <summary>Lazy way to get enum values: type <paramref name="T"/> must be an enum type.</summary>
		/// <returns>Array parallel to <see cref="Type.GetFields"/> as values.</returns>
		/// <exception cref="ArgumentException">if <paramref name="T"/> is not an enum.</exception>
		public static T[] EnumGetValues<T>()
		{
			var type = typeof (T);

			// Only direct subclasses of Enum pass; any other type throws below.
			if (type.BaseType == typeof (Enum))
			{
				// Public static fields of an enum are exactly its members, in declared order.
				var fields = type.GetFields (BindingFlags.Public | BindingFlags.Static);

				var ret = new T[fields.Length];

				for (int i = 0; i < fields.Length; ++i) ret[i] = (T)fields[i].GetValue (null);

				return ret;
			}

			throw new ArgumentException ("Given type {0} is not a System.Enum type".FormatWith (type.Name));
		}

		/// <summary>Easy generic version of Enum.TryParse that returns false and sets <paramref name="result"/> to default(T) if parsing fails.</summary>
		/// <typeparam name="T">Must be an enum type.</typeparam>
		public static bool EnumTryParse<T>(string s, out T result)
		{
			try
			{
				// Case-sensitive; null, empty or unknown names all land in the catch and return
				// false.
				result = (T)Enum.Parse (typeof (T), s, false);
				return true;
			}
			catch
			{
				result = default(T);
				return false;
			}
		}
		#endregion methods
	}
}
