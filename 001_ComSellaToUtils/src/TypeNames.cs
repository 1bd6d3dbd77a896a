/*
 * Holds one assembly-qualified type name together with its alias strings, given at construction.
 */
using System.Collections.Generic;

namespace Com.SellaTo.Utils {
	internal class TypeNames {

		public string AssemblyQualifiedName {
			get;
			private set;
		}

		/// <summary>
		/// Returns the live alias list, so changes made through it alter this object; the private
		/// copy constructor gives a copy its own list.
		/// </summary>
		public IList<string> Aliases {
			get {
				return myAliases;
			}
		}

		private List<string> myAliases = new List<string>();

		public TypeNames(string asmQualifiedName, params string[] aliases) {
			AssemblyQualifiedName = asmQualifiedName;
			foreach (string alias in aliases) {
				myAliases.Add(alias);
			}
		}

		private TypeNames(TypeNames other) {
			AssemblyQualifiedName = other.AssemblyQualifiedName;
			myAliases = null;
			if (other.myAliases != null) {
				myAliases = new List<string>(other.myAliases);
			}
		}
	}
}
