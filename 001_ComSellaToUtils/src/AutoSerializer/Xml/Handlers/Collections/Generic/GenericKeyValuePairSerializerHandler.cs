using System;
using System.Xml;
using System.Reflection;
using System.Collections.Generic;

namespace Com.SellaTo.Utils.AutoSerializer.Xml.Handlers.Collections.Generic {
	public class GenericKeyValuePairSerializerHandler : AbstractAutoXmlSerializerHandler {
		public override Type[] HandledClasses {
			get {
				return new Type[] { typeof(KeyValuePair<,>) };
			}
		}

		public override XmlWriter Serialize(XmlWriter xw, string nodeName, PropertyInfo property, Type expectedType, object value, SerializationOptions options) {
			xw.WriteStartElement(nodeName);
			SetMetadata(xw, property, expectedType, value, options);
			if (value == null) {
				xw.WriteEndElement();
				return xw;
			}
			Type valueType = value.GetType();
			if (!valueType.IsGenericType) {
				xw.WriteEndElement();
				return xw;
			}
			// The key and value types come from expectedType, not from the runtime value.
			Type keyType = expectedType.GetGenericArguments()[0];
			Type valueType2 = expectedType.GetGenericArguments()[1];
			IAutoXmlSerializerHandler keyHandler =
					AutoXmlSerializer.GetBestSerializerHandler(keyType);
			IAutoXmlSerializerHandler valueHandler =
					AutoXmlSerializer.GetBestSerializerHandler(valueType2);
			Type tmpKeyType = keyType;
			Type tmpValueType = valueType2;
			IAutoXmlSerializerHandler tmpKeyHandler = keyHandler;
			IAutoXmlSerializerHandler tmpValueHandler = valueHandler;
			object key = valueType.InvokeMember("get_Key", BindingFlags.InvokeMethod, null, value, null);
			object v = valueType.InvokeMember("get_Value", BindingFlags.InvokeMethod, null, value, null);
			// When the declared type is not sealed and the key's runtime type differs, the key's
			// own handler is used.
			if (!keyType.IsSealed && key != null && !keyType.Equals(key.GetType())) {
				tmpKeyType = key.GetType();
				tmpKeyHandler = AutoXmlSerializer.GetBestSerializerHandler(tmpKeyType);
			}
			tmpKeyHandler.Serialize(xw, XML.KEY, null, keyType, key, options);
			if (!valueType2.IsSealed && v != null && !valueType2.Equals(v.GetType())) {
				tmpValueType = v.GetType();
				tmpValueHandler = AutoXmlSerializer.GetBestSerializerHandler(tmpValueType);
			}
			tmpValueHandler.Serialize(xw, XML.VALUE, null, valueType2, v, options);
			xw.WriteEndElement();
			return xw;
		}

		public override object Deserialize(Type expectedType, IXmlSourceProvider xmlSource, DeserializationOptions options) {
			Type type = null;
			if (!DeserializeCheck(expectedType, xmlSource, options, out type)) {
				return null;
			}
			Type keyArgType = type.GetGenericArguments()[0];
			Type valueArgType = type.GetGenericArguments()[1];
			IAutoXmlSerializerHandler keyHandler =
					AutoXmlSerializer.GetBestSerializerHandler(keyArgType);
			IAutoXmlSerializerHandler valueHandler =
					AutoXmlSerializer.GetBestSerializerHandler(valueArgType);
			object key = null;
			object value = null;
			foreach (IXmlSourceProvider itemXs in xmlSource.GetChildren()) {
				// Only Key and Value children are allowed; anything else throws.
				if (XML.KEY != itemXs.ElementName && XML.VALUE != itemXs.ElementName) {
					throw new AutoSerializerException(String.Format("Unexpected element \"{0}\"",
							itemXs.ElementName));
				}
				bool isKey = (XML.KEY == itemXs.ElementName);
				Type innerType = isKey ? keyArgType : valueArgType;
				Type innerType2 = innerType;
				IAutoXmlSerializerHandler innerHandler = isKey ? keyHandler : valueHandler;
				IAutoXmlSerializerHandler innerHandler2 = innerHandler;
				Type t = GetTypeFromClassname(itemXs);
				// The type named in the element's metadata takes over only when the declared type
				// can be subclassed.
				if (!innerType.IsSealed && t != null && !t.Equals(innerType)) {
					innerType2 = t;
					innerHandler2 = AutoXmlSerializer.GetBestSerializerHandler(itemXs,
							innerHandler, t);
				}
				if (isKey) {
					key = innerHandler2.Deserialize(innerType2, itemXs, options);
				} else {
					value = innerHandler2.Deserialize(innerType2, itemXs, options);
				}
			}
			// Any Key or Value element that is absent is passed to the constructor as null.
			ConstructorInfo constructor =
					type.GetConstructor(new Type[] { keyArgType, valueArgType });
			object keyValue = constructor.Invoke(new object[] { key, value });
			return keyValue;
		}

		public class XML : GenericDictionarySerializerHandler.XML {
			public const string KEY = "Key";
			public const string VALUE = "Value";
			public XML() : base() { }
		}
	}
}
