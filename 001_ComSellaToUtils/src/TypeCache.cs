/*
 * Keeps a bounded, least-recently-used cache of Type objects looked up by assembly-qualified name
 * or by any alias. myTypeNamesQueue holds one TypeNames entry per cached type, oldest use first.
 * myTypeNamesMap and myTypeCacheMap map every name of a type to that entry and to the Type. All
 * three change together under lock_TypeCache.
 */
using System;
using System.Collections.Generic;

namespace Com.SellaTo.Utils
{
	class TypeCache
	{
		Dictionary<string, TypeNames> myTypeNamesMap = new Dictionary<string, TypeNames>();
		List<TypeNames> myTypeNamesQueue = new List<TypeNames>();

		Dictionary<string, Type> myTypeCacheMap = new Dictionary<string, Type>();

		/// <summary>
		/// Limit on the number of types in the queue, not on the number of names.
		/// </summary>
		int myTypeCacheSize = 30;

		object lock_TypeCache = new object();

		public TypeCache() {}
		public TypeCache(int cacheSize) {
			myTypeCacheSize = cacheSize;
		}

		/// <summary>
		/// A hit moves the type's entry to the end of the queue, marking it most recently used; a
		/// miss returns null.
		/// </summary>
		public Type GetTypeFromCache(string classname) {
			lock (lock_TypeCache) {
				if (myTypeCacheMap.ContainsKey(classname)) {
					myTypeNamesQueue.Remove(myTypeNamesMap[classname]);
					myTypeNamesQueue.Add(myTypeNamesMap[classname]);
					return myTypeCacheMap[classname];
				}
			}
			return null;
		}
		public void AddToTypeCache(Type t, params string[] aliases) {
			lock (lock_TypeCache) {
				TypeNames typeNames = null;
				// An existing entry is found by assembly-qualified name first, then by the first
				// alias already known, and new aliases are merged into it. So one type keeps one
				// queue slot however many names it gains.
				if (myTypeNamesMap.ContainsKey(t.AssemblyQualifiedName)) {
					typeNames = myTypeNamesMap[t.AssemblyQualifiedName];
				} else {
					foreach (string alias in aliases) {
						if (alias != null && myTypeNamesMap.ContainsKey(alias)) {
							typeNames = myTypeNamesMap[alias];
							break;
						}
					}
				}

				if (typeNames == null) {
					typeNames = new TypeNames(t.AssemblyQualifiedName, aliases);
				} else {
					foreach (string alias in aliases) {
						if (alias != null && !typeNames.Aliases.Contains(alias)) {
							typeNames.Aliases.Add(alias);
						}
					}
				}

				myTypeNamesQueue.Remove(typeNames);
				myTypeNamesQueue.Add(typeNames);

				myTypeNamesMap[typeNames.AssemblyQualifiedName] = typeNames;
				myTypeCacheMap[typeNames.AssemblyQualifiedName] = t;

				foreach (string alias in typeNames.Aliases) {
					if (alias != null) {
						myTypeNamesMap[alias] = typeNames;
						myTypeCacheMap[alias] = t;
					}
				}
			}
			// Trimming takes the lock again on its own after the update.
			TrimTypeCache();
		}
		private void TrimTypeCache() {
			lock (lock_TypeCache) {
				// Evicts from the front, where the type unused longest sits, and removes every
				// name of that type from both maps. Example: with the default size 30, adding a
				// 31st type drops one.
				while (myTypeNamesQueue.Count > myTypeCacheSize) {
					TypeNames typeNames = myTypeNamesQueue[0];
					myTypeNamesQueue.RemoveAt(0);
					if (myTypeCacheMap.ContainsKey(typeNames.AssemblyQualifiedName)) {
						myTypeCacheMap.Remove(typeNames.AssemblyQualifiedName);
					}
					foreach (string alias in typeNames.Aliases) {
						if (myTypeCacheMap.ContainsKey(alias)) {
							myTypeCacheMap.Remove(alias);
						}
						myTypeNamesMap.Remove(alias);
					}
					myTypeNamesMap.Remove(typeNames.AssemblyQualifiedName);
				}
			}
		}
	}
}
