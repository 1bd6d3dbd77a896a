/*
 * Writes a List, Queue or Stack of enum values as one element whose text is the items' names
 * joined with commas, and reads such text back into a new collection of the checked type. Reading
 * splits the text and parses each name against the element type. It adds each item with Add,
 * Enqueue or Push, chosen from the generic type definition. A Stack enumerates from the top, so
 * its text starts with the top item. After pushing in text order, the items are popped into a
 * second stack so the original top is on top again.
 */
using System;
using System.Xml;
using System.Reflection;
using System.Collections;
using System.Collections.Generic;
using Com.SellaTo.Utils.AutoSerializer.Xml.Handlers.Primitives;

namespace Com.SellaTo.Utils.AutoSerializer.Xml.Handlers.Custom {
	/// <summary>
	/// Designed to handle List&lt;Enum&gt;, Queue&lt;Enum&gt;, and Stack&lt;Enum&gt; objects.
	/// </summary>
	public class EnumListSerializerHandler : AbstractAutoXmlSerializerHandler {

		public override bool IsHandledClassDefault {
			get {
				return false;
			}
		}

		public override Type[] HandledClasses {
			get {
				return new Type[] {
					typeof(List<>), typeof(Queue<>), typeof(Stack<>)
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
			Type valueType = value.GetType();
			Type eleType = valueType.GetGenericArguments()[0];
			// A non-enum element type throws only when ThrowUnexpectedExceptions is set; otherwise
			// each item's ToString is written as if it were an enum name.
			if (!eleType.IsEnum && options.ThrowUnexpectedExceptions) {
				throw new AutoSerializerException(String.Format("Cannot serialize type {0}",
						valueType.FullName));
			}
			IEnumerator enumerator = (value as IEnumerable).GetEnumerator();
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			while (enumerator.MoveNext()) {
				object obj = enumerator.Current;
				if (sb.Length > 0) {
					sb.Append(",");
				}
				sb.Append(obj.ToString());
			}
			xw.WriteString(sb.ToString());
			xw.WriteEndElement();
			return xw;
		}

		public override object Deserialize(Type expectedType, IXmlSourceProvider xmlSource, DeserializationOptions options) {
			Type t = null;
			if (!DeserializeCheck(expectedType, xmlSource, options, out t)) {
				return null;
			}
			ConstructorInfo constructor = t.GetConstructor(new Type[] { });
			object list = constructor.Invoke(null);
			MethodInfo addMethod = null;
			Type constructedType = t.GetGenericTypeDefinition();
			if (constructedType == typeof(List<>)) {
				addMethod = t.GetMethod("Add");
			} else if (constructedType == typeof(Queue<>)) {
				addMethod = t.GetMethod("Enqueue");
			} else if (constructedType == typeof(Stack<>)) {
				addMethod = t.GetMethod("Push");
			}
			Type eleType = t.GetGenericArguments()[0];
			// Empty entries are dropped, so an empty element reads back as an empty list.
			string[] data = xmlSource.TextContent.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
			foreach (string datum in data) {
				if (string.IsNullOrEmpty(datum)) {
					addMethod.Invoke(list, new object[] { null });
					continue;
				}
				try {
					// Names are matched case-sensitively here.
					object o = Enum.Parse(eleType, datum, false);
					addMethod.Invoke(list, new object[] { o });
				} catch (Exception e) {
					// Failures are sorted by message text: a type-lookup message follows
					// ThrowTypeLoadExceptions, any other follows ThrowUnexpectedExceptions, and a
					// failure that is not rethrown adds null in the item's place.
					if (e.Message.StartsWith("Could not find type: \"")) {
						if (options.ThrowTypeLoadExceptions) {
							throw;
						}
					} else {
						if (options.ThrowUnexpectedExceptions) {
							throw;
						}
					}
					addMethod.Invoke(list, new object[] { null });
				}
			}
			// Example: pushes of A, B, C are written as C,B,A and pushed back with A on top;
			// popping into reversed leaves C on top as before.
			if (constructedType == typeof(Stack<>)) {
				MethodInfo popMethod = t.GetMethod("Pop");
				PropertyInfo countProperty = t.GetProperty("Count");
				object reversed = constructor.Invoke(null);
				while (((int)countProperty.GetValue(list, null)) > 0) {
					object o = popMethod.Invoke(list, null);
					addMethod.Invoke(reversed, new object[] { o });
				}
				list = reversed;
			}
			return list;
		}

		public class XML : AbstractAutoXmlSerializerHandler.XML {
			public const string ITEM = "Item";
			public XML() : base() { }
		}
	}
}
