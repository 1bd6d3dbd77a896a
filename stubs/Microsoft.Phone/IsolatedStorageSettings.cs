// Stand-in for the Windows Phone 7 host: System.IO.IsolatedStorage.IsolatedStorageSettings, a
// dictionary kept in the application's isolated store. No part of the product.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml;

namespace System.IO.IsolatedStorage
{
    /// <summary>
    /// Loaded on first use from a file in the application's isolated store; Save writes it back
    /// with DataContractSerializer, naming the value types it needs.
    /// </summary>
    public sealed class IsolatedStorageSettings : IEnumerable<KeyValuePair<string, object>>
    {
        private const string FILE = "__ApplicationSettings";
        private static IsolatedStorageSettings s_ApplicationSettings;
        private readonly Dictionary<string, object> m_Values;

        private IsolatedStorageSettings(Dictionary<string, object> values)
        {
            m_Values = values;
        }

        public static IsolatedStorageSettings ApplicationSettings
        {
            get { return s_ApplicationSettings ?? (s_ApplicationSettings = new IsolatedStorageSettings(Load())); }
        }

        public object this[string key]
        {
            get { return m_Values[key]; }
            set { m_Values[key] = value; }
        }

        public int Count
        {
            get { return m_Values.Count; }
        }

        public ICollection Keys
        {
            get { return m_Values.Keys; }
        }

        public ICollection Values
        {
            get { return m_Values.Values; }
        }

        public void Add(string key, object value)
        {
            m_Values.Add(key, value);
        }

        public bool Contains(string key)
        {
            return m_Values.ContainsKey(key);
        }

        public bool Remove(string key)
        {
            return m_Values.Remove(key);
        }

        public void Clear()
        {
            m_Values.Clear();
        }

        public bool TryGetValue<T>(string key, out T value)
        {
            object found;
            bool ok = m_Values.TryGetValue(key, out found) && found is T;
            value = ok ? (T)found : default(T);
            return ok;
        }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator()
        {
            return m_Values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Values reach the file only when Save is called; the phone's IsolatedStorageSettings also
        /// saves ApplicationSettings when the application shuts down.
        /// </summary>
        public void Save()
        {
            Type[] known = m_Values.Values.Where(v => v != null).Select(v => v.GetType()).Distinct().ToArray();
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            using (Stream stream = store.OpenFile(FILE, FileMode.Create))
            using (XmlWriter writer = XmlWriter.Create(stream))
            {
                writer.WriteStartElement("Settings");
                writer.WriteAttributeString("types", string.Join("|", known.Select(t => t.AssemblyQualifiedName)));
                new DataContractSerializer(typeof(Dictionary<string, object>), known).WriteObject(writer, m_Values);
                writer.WriteEndElement();
            }
        }

        private static Dictionary<string, object> Load()
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (!store.FileExists(FILE)) return new Dictionary<string, object>();
                using (Stream stream = store.OpenFile(FILE, FileMode.Open))
                using (XmlReader reader = XmlReader.Create(stream))
                {
                    reader.MoveToContent();
                    Type[] known = reader.GetAttribute("types").Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries).Select(n => Type.GetType(n, true)).ToArray();
                    reader.ReadStartElement("Settings");
                    return (Dictionary<string, object>)new DataContractSerializer(typeof(Dictionary<string, object>), known).ReadObject(reader);
                }
            }
        }
    }
}
