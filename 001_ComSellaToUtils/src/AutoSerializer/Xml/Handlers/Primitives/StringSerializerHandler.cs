/*
 * Writes a string as the text of its element and reads that text back through the string overload
 * after the usual checks.
 */
using System;
using System.Reflection;
using System.Xml;
using Com.SellaTo.Utils.AutoSerializer.Xml.Handlers;

namespace Com.SellaTo.Utils.AutoSerializer.Xml.Handlers.Primitives
{
	public class StringSerializerHandler : AbstractAutoXmlSerializerHandler
	{
		public override Type[] HandledClasses {
			get { return
				new Type[] {
					typeof(String)
				};
			}
		}

		public override XmlWriter Serialize(
			XmlWriter xw,
			string nodeName,
			PropertyInfo property, Type expectedType, object value,
			SerializationOptions options
		) {
			xw.WriteStartElement(nodeName);
			SetMetadata(xw, property, expectedType, value, options);
			// A null string gives an empty element carrying the is-null attribute, while an empty
			// string gives one without it. On reading, DeserializeCheck returns false only for the
			// first, so the two stay apart.
			if (value == null) {
				xw.WriteEndElement();
				return xw;
			}

			xw.WriteString(Serialize(value));
			xw.WriteEndElement();
			return xw;
		}

		public override string Serialize(object value) {
			return (String) value;
		}

		public override object Deserialize(
			Type expectedType,
			IXmlSourceProvider xmlSource,
			DeserializationOptions options
		) {
			Type deserializedType = null;
			if (!DeserializeCheck(expectedType, xmlSource, options, out deserializedType)) { return null; }

			return Deserialize(deserializedType, xmlSource.TextContent, options);
		}

		public override object Deserialize(Type type, string s, DeserializationOptions options) {
			if (type == null) { throw new ArgumentNullException("type"); }

			// Checked again because this overload can be called directly, without
			// DeserializeCheck.
			if (!CanHandle(type)) {
				if (options.ThrowIncompatibleTypeExceptions) {
					throw new AutoSerializerException(
						String.Format("This handler cannot deserialize type \"{0}\"",
							type.AssemblyQualifiedName
						)
					);
				} else {
					return null;
				}
			}

			return s;
		}
	}
}
