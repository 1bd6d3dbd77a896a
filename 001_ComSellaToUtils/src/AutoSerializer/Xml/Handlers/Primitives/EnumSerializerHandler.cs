/*
 * Writes an enum value as the text of its ToString and reads it back with a case-insensitive
 * Enum.Parse. The element-based Deserialize runs DeserializeCheck and then hands the element text
 * to the string overload.
 */
using System;
using System.Xml;
using System.Reflection;

namespace Com.SellaTo.Utils.AutoSerializer.Xml.Handlers.Primitives {
	public class EnumSerializerHandler : AbstractAutoXmlSerializerHandler {
		public override Type[] HandledClasses {
			get {
				return new Type[] { typeof(Enum) };
			}
		}

		public override XmlWriter Serialize(XmlWriter xw, string nodeName, PropertyInfo property, Type expectedType, object value, SerializationOptions options) {
			xw.WriteStartElement(nodeName);
			SetMetadata(xw, property, expectedType, value, options);
			if (value == null) {
				xw.WriteEndElement();
				return xw;
			}
			// For a flags value this text can hold several names joined by commas.
			xw.WriteString(value.ToString());
			xw.WriteEndElement();
			return xw;
		}

		public override string Serialize(object value) {
			if (value == null) {
				return null;
			}
			return value.ToString();
		}

		public override object Deserialize(Type expectedType, IXmlSourceProvider xmlSource, DeserializationOptions options) {
			Type type = null;
			if (!DeserializeCheck(expectedType, xmlSource, options, out type)) {
				return null;
			}
			return Deserialize(type, xmlSource.TextContent, options);
		}

		public override object Deserialize(Type type, string s, DeserializationOptions options) {
			if (type == null) {
				throw new ArgumentNullException("type");
			}
			if (!this.CanHandle(type)) {
				if (options.ThrowIncompatibleTypeExceptions) {
					throw new AutoSerializerException(
						String.Format("This handler cannot deserialize type \"{0}\"",
						type.AssemblyQualifiedName));
				} else {
					return null;
				}
			}
			try {
				// Any parse failure, such as an unknown name or null text, gives null instead of
				// an exception; numeric text is also accepted by Enum.Parse.
				return Enum.Parse(type, s, true);
			} catch {
				return null;
			}
		}
	}
}
