using System;
using Com.SellaTo.Utils;
using System.Xml.Serialization;

#if WINDOWS_PHONE
namespace System {
	/// <summary>
	/// Defined here so code marked [Serializable] compiles on this platform.
	/// </summary>
	public class SerializableAttribute : Attribute {
	}
}
#endif

namespace Com.SellaTo.Utils {
	public static class AppServiceLocator {
		public static IServiceLocator Instance {
			get;
			set;
		}
	}
}
