/*
 * Exposes the phone application service's current State dictionary as a string-to-object
 * dictionary. Every dictionary and collection member is forwarded to it unchanged, with no logic
 * added. Because myState reads PhoneApplicationService.Current.State on each access instead of
 * storing it, nothing is cached. Every instance therefore reads and changes the same shared
 * dictionary.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.Phone.Shell;

namespace Com.SellaTo.Pmvp.Model.Services.Impl
{
    /// <summary>
    /// It's our custom implementation and wrapper to use WP7's internal transient state dictionary.
    /// </summary>
    public class TransientAppStateService : ITransientAppStateService
    {
        /// <summary>
        /// Fetched again on each access rather than held in a field, so the wrapper always reflects
        /// whatever State the current application service holds at the time of the call.
        /// </summary>
        private IDictionary<String, Object> myState
        {
            get { return PhoneApplicationService.Current.State; }
        }

        #region Implementation of IEnumerable

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator()
        {
            return myState.GetEnumerator();
        }

        /// <summary>
        /// The non-generic enumerator returns the generic one, so both kinds of enumeration yield
        /// the same key/value pairs.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion

        #region Implementation of ICollection<KeyValuePair<string,object>>

        public void Add(KeyValuePair<string, object> item)
        {
            myState.Add(item);
        }

        public void Clear()
        {
            myState.Clear();
        }

        public bool Contains(KeyValuePair<string, object> item)
        {
            return myState.Contains(item);
        }

        public void CopyTo(KeyValuePair<string, object>[] array, int arrayIndex)
        {
            myState.CopyTo(array, arrayIndex);
        }

        public bool Remove(KeyValuePair<string, object> item)
        {
            return myState.Remove(item);
        }

        public Int32 Count
        {
            get { return myState.Count; }
        }

        public Boolean IsReadOnly
        {
            get { return myState.IsReadOnly; }
        }

        #endregion

        #region Implementation of IDictionary<string,object>

        public bool ContainsKey(string key)
        {
            return myState.ContainsKey(key);
        }

        /// <summary>
        /// Add throws for a key that is already present, whereas the indexer setter below
        /// overwrites the existing value.
        /// </summary>
        public void Add(string key, object value)
        {
            myState.Add(key, value);
        }

        public bool Remove(string key)
        {
            return myState.Remove(key);
        }

        public bool TryGetValue(string key, out object value)
        {
            return myState.TryGetValue(key, out value);
        }

        /// <summary>
        /// Under the IDictionary contract the getter throws KeyNotFoundException for a missing key,
        /// so use TryGetValue or ContainsKey to probe; the setter adds the key or replaces its
        /// value.
        /// </summary>
        public Object this[String key]
        {
            get { return myState[key]; }
            set { myState[key] = value; }
        }

        public ICollection<string> Keys
        {
            get { return myState.Keys; }
        }

        public ICollection<object> Values
        {
            get { return myState.Values; }
        }

        #endregion
    }
}
