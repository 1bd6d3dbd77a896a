/*
 * Writes a DateTime as an empty element whose ticks attribute holds its Ticks count in decimal,
 * and reads it back by parsing that attribute. The string overloads do the conversion for both
 * element-level methods.
 */
using System;
using System.Xml;
using System.Reflection;
using Com.SellaTo.Utils.AutoSerializer.Xml.Handlers;
using Com.SellaTo.Utils.AutoSerializer.Xml.Handlers.Primitives;
using Com.SellaTo.Utils;

namespace Com.SellaTo.Utils.AutoSerializer.Xml.Handlers.Primitives
{
	public class DateTimeSerializerHandler : AbstractAutoXmlSerializerHandler
	{
		public new class XML : AbstractAutoXmlSerializerHandler.XML {
			public new class ATTR : AutoXmlSerializer.XML.ATTR {
				public const string TICKS = "ticks";
			}
		}

		public override Type[] HandledClasses {
			get { return
				new Type[] {
					typeof(DateTime)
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
			if (value == null) {
				xw.WriteEndElement();
				return xw;
			}
			// Example: new DateTime(1) is written as ticks="1". Only Ticks is stored, so the Kind
			// of the value does not come back on reading.
			AbstractAutoXmlSerializerHandler.SetAttr(xw, XML.ATTR.TICKS, Serialize(value));
			xw.WriteEndElement();
			return xw;
		}

		public override string Serialize(object value) {
			if (value == null) { return null; }
			return ((DateTime) value).Ticks.ToString();
		}

		public override object Deserialize(
			Type expectedType,
			IXmlSourceProvider xmlSource,
			DeserializationOptions options
		) {
			Type deserializeType = null;
			if (!DeserializeCheck(expectedType, xmlSource, options, out deserializeType)) { return null;	}

			// A missing ticks attribute is passed on as null.
			return Deserialize(
				deserializeType,
				xmlSource.Attributes.ContainsKey(XML.ATTR.TICKS) ? xmlSource.Attributes[XML.ATTR.TICKS] : null,
				options
			);
		}

		public override object Deserialize(Type type, string s, DeserializationOptions options) {
			if (type == null) { throw new ArgumentNullException("type"); }

			// Repeated here because the string overload can be called directly, without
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

			long resultLong = 0;
			// A value that does not parse gives DateTime.MinValue, not null.
			if (MyExtensions.Long_TryParse(s, out resultLong)) {
				return new DateTime(resultLong);
			}

			return DateTime.MinValue;
		}
	}
}
