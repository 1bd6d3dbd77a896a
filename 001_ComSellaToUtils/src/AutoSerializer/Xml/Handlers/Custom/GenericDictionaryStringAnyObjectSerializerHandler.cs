/*
 * Writes a Dictionary<string, T> as one element whose children are named by the keys, and reads it
 * back into a new dictionary. Each non-null value goes to whatever handler AutoXmlSerializer picks
 * for it, so one dictionary may hold values of mixed types. On reading, each child that carries a
 * class name is read by the handler picked for that child and added under its element name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;

namespace Com.SellaTo.Utils.AutoSerializer.Xml.Handlers.Custom
{
	public class GenericDictionaryStringAnyObjectSerializerHandler : AbstractAutoXmlSerializerHandler
	{
		/// <summary>
		/// Matches only a constructed Dictionary&lt;string, X&gt;; other key types and non-generic
		/// derived classes are refused. Because HandledClasses is empty, the base chain walk is
		/// never used.
		/// </summary>
		public override bool CanHandle(Type t) {
			if (!t.IsGenericType) { return false; }
			Type genDef = t.GetGenericTypeDefinition();
			if (genDef != typeof(Dictionary<,>)) { return false; }
			Type[] genArgs = t.GetGenericArguments();
			if (genArgs.Length != 2 || genArgs[0] != typeof(String)) { return false; }
			return true;
		}

		public override bool IsHandledClassDefault {
			get { return false; }
		}

		public override Type[] HandledClasses {
			get { return
				new Type[] {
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
			IEnumerator ienum = ((IEnumerable) value).GetEnumerator();
			Type kvpType = null;
			PropertyInfo keyProperty = null;
			PropertyInfo valueProperty = null;

			// The pair type and its Key and Value properties are looked up once from the first
			// entry, since every entry of one dictionary has the same pair type.
			while (ienum.MoveNext()) {
				object kvp = ienum.Current;
				if (kvpType == null) {
					kvpType = kvp.GetType();
					keyProperty = kvpType.GetProperty("Key");
					valueProperty = kvpType.GetProperty("Value");
				}
				string key = (string) keyProperty.GetValue(kvp, null);
				object childValue = valueProperty.GetValue(kvp, null);
				// A null value becomes an empty element with no attributes at all.
				if (childValue == null) {
					AbstractAutoXmlSerializerHandler.AppendEmptyChild(
						xw,
						key
					);
				} else {
					IAutoXmlSerializerHandler childHandler = AutoXmlSerializer.GetBestSerializerHandler(childValue);

					// Property and expected type are passed as null, so SetMetadata writes the
					// value's class name unless Mode is None.
					childHandler.Serialize(xw, key, null, null, childValue, options);
				}
			}
			xw.WriteEndElement();
			return xw;
		}

		public override object Deserialize(
			Type expectedType,
			IXmlSourceProvider xmlSource,
			DeserializationOptions options
		) {
			Type deserializeType = null;
			if (!DeserializeCheck(expectedType, xmlSource, options, out deserializeType)) { return null;	}

			// Needs a public parameterless constructor and the Add method; the value type is the
			// second generic argument. A repeated element name makes Add throw, wrapped by
			// reflection in TargetInvocationException.
			ConstructorInfo dictConstr = deserializeType.GetConstructor(Type.EmptyTypes);
			object dictObj = dictConstr.Invoke(null);
			MethodInfo dictAdd = deserializeType.GetMethod("Add");
			Type valueType = deserializeType.GetGenericArguments()[1];

			foreach (IXmlSourceProvider childElement in xmlSource.GetChildren()) {
				string key = childElement.ElementName;
				object value = null;

				Type objType = AbstractAutoXmlSerializerHandler.GetTypeFromClassname(childElement);
				// Only children with a class name are added. A class not assignable to the value
				// type throws or skips that child, depending on ThrowIncompatibleTypeExceptions.
				if (objType != null) {
					if (!valueType.IsAssignableFrom(objType)) {
						if (options.ThrowIncompatibleTypeExceptions) {
							throw new AutoSerializerException(
								String.Format("Cannot cast type \"{0}\" as \"{1}\"",
									objType.AssemblyQualifiedName,
									valueType.AssemblyQualifiedName
								)
							);
						}
						continue;
					}
					IAutoXmlSerializerHandler handler = AutoXmlSerializer.GetBestSerializerHandler(childElement, null,	null);
					value = handler.Deserialize(valueType, childElement, options);
					dictAdd.Invoke(dictObj, new object[] { key, value });
				}
			}

			return dictObj;
		}
	}
}
