/*
 * Writes one value as an XML element and reads it back, as the base of every handler. A handler
 * claims a type through CanHandle, which matches HandledClasses against the type, its Nullable
 * underlying type, its generic definition and each base class in turn. Subclass Serialize methods
 * open the element, call SetMetadata for the null, class-name and handler attributes, then write
 * content. Subclass Deserialize methods first run DeserializeCheck, where a class name stored in
 * the XML overrides the expected type and a null element yields false.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;
using Com.SellaTo.Utils.AutoSerializer.Xml.Handlers;
using Com.SellaTo.Utils.AutoSerializer.Xml.Handlers.Primitives;
using Com.SellaTo.Utils.AutoSerializer.Xml.Handlers.Custom;

namespace Com.SellaTo.Utils.AutoSerializer.Xml
{
	public abstract class AbstractAutoXmlSerializerHandler : IAutoXmlSerializerHandler
	{
		public class XML : AutoXmlSerializer.XML {}

		public abstract Type[] HandledClasses { get; }

		public virtual bool IsHandledClassDefault { get { return true; } }

		/// <summary>
		/// Each pass looks at one type of the base chain: the type itself, plus the T of a
		/// constructed Nullable&lt;T&gt; and the open definition of a generic type. Example: int?
		/// against HandledClasses {int} collects Nullable&lt;int&gt;, int and Nullable&lt;&gt; and
		/// returns true. A class derived from a handled class matches on a later pass through
		/// BaseType.
		/// </summary>
		public virtual bool CanHandle(Type t) {
			List<Type> supertypes = new List<Type>();
			while (t != null) {
				supertypes.Clear();
				supertypes.Add(t);
				// Compared by Name, which is the same for Nullable<> and every constructed
				// Nullable<T>.
				if (typeof(Nullable<>).Name == t.Name) {
					supertypes.Add(Nullable.GetUnderlyingType(t));
				}
				if (t.IsGenericType) {
					supertypes.Add(t.GetGenericTypeDefinition());
				}
				foreach (Type handledClass in HandledClasses) {
					if (supertypes.Contains(handledClass)) {
						return true;
					}
				}
				t = t.BaseType;
			}
			return false;
		}

		public abstract XmlWriter Serialize(
			XmlWriter xw,
			string nodeName,
			PropertyInfo property, Type expectedType, object value,
			SerializationOptions options
		);

		public virtual string Serialize(object value) {
			throw new NotSupportedException();
		}

		public abstract object Deserialize(
			Type type,
			IXmlSourceProvider xmlSource,
			DeserializationOptions options
		);

		/// <summary>
		/// Runs the shared checks in a fixed order; callers return null on false. Each failing
		/// check throws AutoSerializerException or returns false, as the matching option says.
		/// </summary>
		protected virtual bool DeserializeCheck(Type expectedType,
			IXmlSourceProvider xmlSource,
			DeserializationOptions options,
			out Type deserializeType
		) {
			if (expectedType == null) { throw new ArgumentNullException("expectedType"); }
			if (xmlSource == null) { throw new ArgumentNullException("xmlSource"); }

			// A class name in the element wins over the expected type, so a subtype written under
			// a base-typed property comes back as that subtype.
			deserializeType = expectedType;
			Type xmlElementType = GetTypeFromClassname(xmlSource);
			if (xmlElementType != null) {
				deserializeType = xmlElementType;
			}

			// Check if type is assignable to the expected type.
			if (
				xmlElementType != null
				&& !expectedType.IsAssignableFrom(xmlElementType)
			) {
				if (options.ThrowIncompatibleTypeExceptions) {
					throw new AutoSerializerException(
						String.Format("Cannot cast type \"{0}\" as \"{1}\"",
							xmlElementType.AssemblyQualifiedName,
							expectedType.AssemblyQualifiedName
						)
					);
				} else {
					return false;
				}
			}

			if (!CanHandle(deserializeType)) {
				if (options.ThrowIncompatibleTypeExceptions) {
					throw new AutoSerializerException(
						String.Format("This handler cannot deserialize type \"{0}\"",
							deserializeType.AssemblyQualifiedName
						)
					);
				} else {
					return false;
				}
			}

			// Since && binds before ||, this refuses a type that is neither class nor value type,
			// or is abstract, an interface or an open generic definition.
			if (!deserializeType.IsClass && !deserializeType.IsValueType
				|| deserializeType.IsAbstract
				|| deserializeType.IsInterface
				|| deserializeType.IsGenericTypeDefinition
			) {
				if (options.ThrowTypeLoadExceptions) {
					throw new AutoSerializerException(
						String.Format("Cannot create instance of type \"{0}\"",
							deserializeType.AssemblyQualifiedName
						)
					);
				} else {
					return false;
				}
			}

			// The null test comes last, so an element marked null with an unusable class name
			// still throws or fails on the type checks above.
			if (
				xmlSource.IsNull == true
			) {
				return false;
			}

			return true;
		}

		public virtual object Deserialize(Type type, string s, DeserializationOptions options) {
			throw new NotSupportedException();
		}

		/// <summary>
		/// Rules apply in order. Indexers are always skipped, and ForceInclude beats every later
		/// rule. When IgnoreNull is present it alone decides, ahead of XmlIgnore and the read/write
		/// test. Example: with NullValue 0 on an int property, 0 is skipped and 5 is kept.
		/// </summary>
		protected virtual bool Ignore(PropertyInfo property, object value) {
			if (property == null) { throw new ArgumentNullException("property"); }
			if (property.GetIndexParameters().Length > 0) {
				return true;
			}
			if (property.GetCustomAttributes(typeof(AutoSerializeForceIncludeAttribute), true).Length > 0) {
				return false;
			}
			if (property.GetCustomAttributes(typeof(AutoSerializeIgnoreNullAttribute), true).Length > 0) {
				AutoSerializeIgnoreNullAttribute attr = (AutoSerializeIgnoreNullAttribute) property.GetCustomAttributes(typeof(AutoSerializeIgnoreNullAttribute), true)[0];
				// Both null skips the property; a set NullValue is compared with Equals; a null
				// NullValue with a non-null value keeps the property.
				if (attr.NullValue == null && value == null) {
					return true;
				} else if (attr.NullValue != null) {
					return attr.NullValue.Equals(value);
				} else {
					return attr.NullValue == value;
				}
			}
			if (property.GetCustomAttributes(typeof(XmlIgnoreAttribute), true).Length > 0
				|| property.GetCustomAttributes(typeof(AutoSerializeIgnoreAttribute), true).Length > 0
			) {
				return true;
			}
			if ( !(property.CanRead && property.CanWrite) ) {
				return true;
			}
			return false;
		}

		/// <summary>
		/// Must run right after WriteStartElement and before any content, since XmlWriter accepts
		/// attributes only there. A null value gets only the is-null attribute, with the text True.
		/// </summary>
		protected internal void SetMetadata(XmlWriter xw, PropertyInfo property,
			Type expectedType, object value,
			SerializationOptions options)
		{
			if (xw == null) { throw new ArgumentNullException("xw"); }
			if (options == null) { throw new ArgumentNullException("options"); }

			if (value == null) {
				AbstractAutoXmlSerializerHandler.SetAttr(xw, XML.ATTR.IS_NULL, true.ToString());
				return;
			}

			Type valueType = value.GetType();
			// Nullable<T> is unwrapped, so the boxed value 5 under an int? property compares Int32
			// with Int32 and, outside Verbose mode, writes no class name.
			if (expectedType != null && expectedType.Name == "Nullable`1") {
				expectedType = expectedType.GetGenericArguments()[0];
			}
			// Mode None never writes a class name. In other modes it is written always in Verbose
			// mode, and otherwise when the expected type alone cannot tell the reader the type.
			if (options.Mode != SerializationMode.None) {
				if (options.Mode == SerializationMode.Verbose
					|| expectedType == null
					|| expectedType.IsInterface
					|| expectedType.IsAbstract
					|| !expectedType.Equals(valueType)
				) {
					SetMetadataClassName(xw, valueType);
				}
			}
			if (options.Mode == SerializationMode.Verbose
			) {
				SetMetadataHandler(xw);
			}
		}

		protected internal XmlWriter SetMetadataClassName(XmlWriter xw, Type valueType) {
			if (xw == null) { throw new ArgumentNullException("xw"); }
			if (valueType == null) { throw new ArgumentNullException("valueType"); }

			// The simple assembly name is the text before the first comma of the full name. Types
			// from mscorlib and System.Drawing are written by FullName, all others by
			// AssemblyQualifiedName.
			string assembly = valueType.Assembly.FullName.Substring(0, valueType.Assembly.FullName.IndexOf(','));
			if ( assembly == "mscorlib" || assembly == "System.Drawing" ) {
				AbstractAutoXmlSerializerHandler.SetAttr(xw, XML.ATTR.CLASSNAME, valueType.FullName);
			}
			else {
				AbstractAutoXmlSerializerHandler.SetAttr(xw, XML.ATTR.CLASSNAME, valueType.AssemblyQualifiedName);
			}
			return xw;
		}

		protected internal void SetMetadataHandler(XmlWriter xw) {
			if (xw == null) { throw new ArgumentNullException("xw"); }
			AbstractAutoXmlSerializerHandler.SetAttr(xw, XML.ATTR.HANDLER, this.GetType().AssemblyQualifiedName);
		}

		protected static XmlWriter AppendEmptyChild(
			XmlWriter xw,
			string childName
		) {
			xw.WriteStartElement(childName);
			xw.WriteEndElement();
			return xw;
		}

		protected static XmlWriter AppendNewChild(
			XmlWriter xw,
			string childName, string innerText
		) {
			xw.WriteElementString(childName, innerText);
			return xw;
		}

		protected static XmlWriter SetAttr(
			XmlWriter xw,
			string attrName,
			string attrVal
		) {
			xw.WriteAttributeString(attrName, attrVal);
			return xw;
		}

		/// <summary>
		/// A missing or empty class name gives null, which DeserializeCheck reads as "use the
		/// expected type".
		/// </summary>
		protected static Type GetTypeFromClassname(IXmlSourceProvider xmlSource) {
			if (xmlSource == null) { throw new ArgumentNullException("xmlSource"); }
			if (String.IsNullOrEmpty(xmlSource.ClassName)) { return null; }

			return AutoXmlSerializer.GetTypeFromClassnameAuto(xmlSource.ClassName);
		}
	}
}
