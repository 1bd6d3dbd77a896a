/*
 * Converts the built-in integer, char and floating-point types to and from element text. Writing
 * goes through the string Serialize so both paths format alike. Reading runs DeserializeCheck,
 * then picks a parser by exact type match and returns the parsed value. Parse failures are not
 * reported: each branch returns whatever value its parser left in the out variable.
 */
using System;
using System.Xml;
using System.Reflection;

namespace Com.SellaTo.Utils.AutoSerializer.Xml.Handlers.Primitives {
	public class NumericSerializerHandler : AbstractAutoXmlSerializerHandler {

		public override Type[] HandledClasses {
			get {
				return new Type[] {
					typeof(byte), typeof(sbyte), typeof(int), typeof(uint), typeof(short),
					typeof(ushort), typeof(long), typeof(ulong), typeof(char), typeof(float),
					typeof(double), typeof(decimal)
				};
			}
		}

		public override XmlWriter Serialize(XmlWriter xw, string nodeName, PropertyInfo property, Type expectedType, object value, SerializationOptions options) {
			xw.WriteStartElement(nodeName);
			SetMetadata(xw, property, expectedType, value, options);
			if (value == null) {
				xw.WriteEndElement();
				return xw;
			}
			xw.WriteString(Serialize(value));
			xw.WriteEndElement();
			return xw;
		}

		public override string Serialize(object value) {
			if (value != null) {
				if (value is double) {
					// The "R" round-trip format keeps enough digits for the text to parse back to
					// the same double; the other types use their default ToString.
					return ((double)value).ToString("R");
				} else {
					return value.ToString();
				}
			}
			return null;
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
			// The boxed results keep the exact requested type, so a byte property gets a byte and
			// not an int.
			if (type == typeof(byte)) {
				byte value;
				s.Byte_TryParse(out value);
				return value;
			} else if (type == typeof(sbyte)) {
				sbyte value;
				s.Sbyte_TryParse(out value);
				return value;
			} else if (type == typeof(int)) {
				int value;
				s.Int_TryParse(out value);
				return value;
			} else if (type == typeof(uint)) {
				uint value;
				// uint and ulong use the framework TryParse, which leaves 0 when the text is not a
				// valid number, e.g. "-1" or an empty string.
				uint.TryParse(s, out value);
				return value;
			} else if (type == typeof(short)) {
				short value;
				s.Short_TryParse(out value);
				return value;
			} else if (type == typeof(ushort)) {
				ushort value;
				s.Ushort_TryParse(out value);
				return value;
			} else if (type == typeof(long)) {
				long value;
				s.Long_TryParse(out value);
				return value;
			} else if (type == typeof(ulong)) {
				ulong value;
				ulong.TryParse(s, out value);
				return value;
			} else if (type == typeof(char)) {
				char value;
				s.Char_TryParse(out value);
				return value;
			} else if (type == typeof(float)) {
				float value;
				s.Float_TryParse(out value);
				return value;
			} else if (type == typeof(double)) {
				double value;
				s.Double_TryParse(out value);
				return value;
			} else if (type == typeof(decimal)) {
				decimal value;
				s.Decimal_TryParse(out value);
				return value;
			}
			// Only reached for a type CanHandle accepts that no branch above names.
			return null;
		}
	}
}
