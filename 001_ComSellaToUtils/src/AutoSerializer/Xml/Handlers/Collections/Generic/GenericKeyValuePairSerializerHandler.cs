/*
 * Writes a KeyValuePair as one element holding a Key child and a Value child, and rebuilds the
 * pair from those children. Each side goes to the handler AutoXmlSerializer picks for the declared
 * generic argument type. That choice switches to the object's own type when the declared type is
 * not sealed and the two differ. Reading accepts the children in either order and takes a recorded
 * class name from each child in the same way. It then builds the pair through its two-argument
 * constructor.
 */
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
			Type pairType = value.GetType();
			if (!pairType.IsGenericType) {
				xw.WriteEndElement();
				return xw;
			}
			Type keyType = expectedType.GetGenericArguments()[0];
			Type valueType = expectedType.GetGenericArguments()[1];
			IAutoXmlSerializerHandler keyHandler =
					AutoXmlSerializer.GetBestSerializerHandler(keyType);
			IAutoXmlSerializerHandler valueHandler =
					AutoXmlSerializer.GetBestSerializerHandler(valueType);
			// The pair's properties are read through their getters by reflection because the
			// generic arguments are only known at run time.
			object key = pairType.InvokeMember("get_Key", BindingFlags.InvokeMethod, null, value, null);
			object v = pairType.InvokeMember("get_Value", BindingFlags.InvokeMethod, null, value, null);
			// A sealed declared type can hold no other type, so the lookup is skipped; otherwise a
			// subclass instance gets the handler for its own type while keyType is still passed as
			// the expected type.
			if (!keyType.IsSealed && key != null && !keyType.Equals(key.GetType())) {
				keyHandler = AutoXmlSerializer.GetBestSerializerHandler(key.GetType());
			}
			keyHandler.Serialize(xw, XML.KEY, null, keyType, key, options);
			if (!valueType.IsSealed && v != null && !valueType.Equals(v.GetType())) {
				valueHandler = AutoXmlSerializer.GetBestSerializerHandler(v.GetType());
			}
			valueHandler.Serialize(xw, XML.VALUE, null, valueType, v, options);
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
				// Only Key and Value children are allowed; a repeated one overwrites the earlier
				// result.
				if (XML.KEY != itemXs.ElementName && XML.VALUE != itemXs.ElementName) {
					throw new AutoSerializerException(String.Format("Unexpected element \"{0}\"",
							itemXs.ElementName));
				}
				bool isKey = (XML.KEY == itemXs.ElementName);
				Type innerType = isKey ? keyArgType : valueArgType;
				IAutoXmlSerializerHandler innerHandler = isKey ? keyHandler : valueHandler;
				Type t = GetTypeFromClassname(itemXs);
				if (!innerType.IsSealed && t != null && !t.Equals(innerType)) {
					innerType = t;
					innerHandler = AutoXmlSerializer.GetBestSerializerHandler(itemXs,
							innerHandler, t);
				}
				if (isKey) {
					key = innerHandler.Deserialize(innerType, itemXs, options);
				} else {
					value = innerHandler.Deserialize(innerType, itemXs, options);
				}
			}
			// A missing Key or Value child leaves null, which Invoke passes as the default value
			// when that argument type is a value type.
			ConstructorInfo constructor =
					type.GetConstructor(new Type[] { keyArgType, valueArgType });
			return constructor.Invoke(new object[] { key, value });
		}

		public class XML : GenericDictionarySerializerHandler.XML {
			public const string KEY = "Key";
			public const string VALUE = "Value";
			public XML() : base() { }
		}
	}
}
