#region ================================================== using =
using System;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.Linq;
using Com.SellaTo.Pmvp.Model.Services;
#endregion using

namespace Com.SellaTo.Pmvp.Model.Services.Impl
{
	public class PersistentAppStateService: IPersistentAppStateService
	{
		#region ================================================== fields and properties =
		/// <summary>
		/// Wraps the app-wide settings store; changes are kept only after Save.
		/// </summary>
		private readonly IsolatedStorageSettings myState = IsolatedStorageSettings.ApplicationSettings;
		#endregion fields and properties

		#region ================================================== methods =
		#region ================================================== IDictionary<string, object> =
		public IEnumerator<KeyValuePair<string, object>> GetEnumerator ()
		{
			foreach (KeyValuePair<string, object> kvp in myState) yield return kvp;
		}
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator () { return GetEnumerator (); }

		public void Add (KeyValuePair<string, object> item)
		{
			myState.Add (item.Key, item.Value);
		}

		public void Clear ()
		{
			myState.Clear ();
		}

		public bool Contains (KeyValuePair<string, object> item)
		{
			// Matches by key only; the value of the pair is ignored.
			return myState.Contains (item.Key);
		}

		/// <summary>
		/// No bounds check; array must have room for Count items from arrayIndex or indexing throws
		/// partway.
		/// </summary>
		public void CopyTo (KeyValuePair<string, object>[] array, int arrayIndex)
		{
			int i = -1;
			foreach (KeyValuePair<string, object> kvp in myState)
			{
				++i;
				array[arrayIndex + i] = kvp;
			}
		}

		public bool Remove (KeyValuePair<string, object> item)
		{
			return myState.Remove (item.Key);
		}
		#region ================================================== genericity =

		/// <summary>Returns number of items in this container.</summary>
		public int Count
		{
			get { return myState.Count; }
		}

		/// <summary>Always returns false.</summary>
		public bool IsReadOnly { get { return false; } }

		public bool ContainsKey (string key)
		{
			return myState.Contains (key);
		}

		/// <summary>ApplicationSettings.Add() does OldValue = oldValue; NewValue = value; if overwriting.</summary>
		public void Add (string key, object value)
		{
			// Delegates to the settings store, which rejects a key already present; use the
			// indexer to overwrite.
			myState.Add (key, value);
		}

		public bool Remove (string key)
		{
			return myState.Remove (key);
		}

		public bool TryGetValue (string key, out object value)
		{
			return myState.TryGetValue (key, out value);
		}

		/// <summary>Get or set the given state object.</summary>
		public object this[string key]
		{
			get { return myState[key]; }
			set { myState[key] = value; }
		}
		public ICollection<string> Keys
		{
			// Returns a copied list, so changes to it do not reach the store.
			get { return myState.Keys.Cast<string> ().ToList (); }
		}

		/// <summary>Returns an ICollection snapshot of values, i.e. for reads only.</summary>
		public ICollection<object> Values
		{
			get { return myState.Values.Cast<object> ().ToList (); }
		}
		#endregion genericity
		#endregion IDictionary<string, object>


		/// <summary>Save.
		/// Note:Save() should always be called when state has changed, with the
		/// exception that say file save will force an app state save later in that method.
		/// If the latter is ensured, a Save() can optionally be omitted before that.</summary>
		public void Save ()
		{
			myState.Save ();
		}
		#endregion methods
	}
}
