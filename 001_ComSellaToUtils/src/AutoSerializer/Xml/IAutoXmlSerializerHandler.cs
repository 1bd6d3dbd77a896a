/*
 * Defines the contract for a type-specific XML handler: it reports which types it covers and
 * converts values to and from XML nodes or plain strings.
 */
using System;
using System.Xml;
using System.Reflection;

namespace Com.SellaTo.Utils.AutoSerializer.Xml {
	public interface IAutoXmlSerializerHandler {
		bool IsHandledClassDefault { get; }
		Type[] HandledClasses { get; }
		bool CanHandle (Type type);
		XmlWriter Serialize (XmlWriter xw, string nodeName, PropertyInfo property, Type expectedType, object value, SerializationOptions options);
		string Serialize (object value);
		object Deserialize (Type expectedType, IXmlSourceProvider source, DeserializationOptions options);
		object Deserialize (Type type, string s, DeserializationOptions options);
	}
}
