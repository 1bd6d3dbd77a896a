using System.Collections.Generic;

namespace Com.SellaTo.Utils.AutoSerializer.Xml {
	/// <summary>
	/// Uniform read view over an XML source; IsNull is nullable, so an absent null marker differs
	/// from false.
	/// </summary>
	public interface IXmlSourceProvider {
		object XmlSource { get; }
		string ElementName { get; }
		Dictionary<string, string> Attributes { get; }
		string ClassName { get; }
		string Handler { get; }
		bool? IsNull { get; }
		IEnumerable<IXmlSourceProvider> GetChildren ();
		string TextContent { get; }
	}
}
