using System;

namespace Com.SellaTo.Utils.AutoSerializer {
	/// <summary>
	/// Specifies that this property should be included when using AutoXmlSerializer, EVEN IF
	/// IT IS PRIVATE OR READ-ONLY.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class AutoSerializeForceIncludeAttribute : Attribute {
		/// <summary>
		/// Takes no arguments; marking a property is all it does.
		/// </summary>
		public AutoSerializeForceIncludeAttribute() : base() { }
	}
}
