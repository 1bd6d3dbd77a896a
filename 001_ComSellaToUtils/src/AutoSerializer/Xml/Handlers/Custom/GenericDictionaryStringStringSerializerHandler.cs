/*
 * Writes a Dictionary<string,string> tersely, one child element per entry, with keys written as
 * element names through AppendNewChild. It reads the dictionary back from child element names and
 * their text. It reports IsHandledClassDefault as false and lists only the closed
 * Dictionary<string,string> type.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Reflection;

namespace Com.SellaTo.Utils.AutoSerializer.Xml.Handlers.Custom
{
    /// <summary>
    /// Serializer Handler for Dictionary&lt;string, string&gt; with a terse serialization: each entry is written
    /// as an element named after the key, with the value as its text content.
    /// 
    /// This class demonstrates one benefit in AutoXmlSerializer compared to DataContractSerializer and XmlSerializer: You can write completely custom serialization
    /// behaviors and handlers should you require it.
    /// </summary>
    public class GenericDictionaryStringStringSerializerHandler : AbstractAutoXmlSerializerHandler
    {
        public override bool IsHandledClassDefault
        {
            get
            {
                return false;
            }
        }

        public override XmlWriter Serialize(XmlWriter xw, string nodeName, PropertyInfo property, Type expectedType, object value, SerializationOptions options)
        {
            xw.WriteStartElement(nodeName);
            this.SetMetadata(xw, property, expectedType, value, options);
            if (value == null)
            {
                xw.WriteEndElement();
                return xw;
            }

            var enumerator = ((System.Collections.IEnumerable)value).GetEnumerator();
            while (enumerator.MoveNext())
            {
                // The cast throws InvalidCastException if the value enumerates anything other than
                // KeyValuePair<string,string>.
                KeyValuePair<string, string> kvPair = (KeyValuePair<string, string>)enumerator.Current;
                AppendNewChild(xw, kvPair.Key, kvPair.Value);
            }

            xw.WriteEndElement();

            return xw;
        }

        public override object Deserialize(Type expectedType, IXmlSourceProvider xmlSource, DeserializationOptions options)
        {
            Type type;
            if (!DeserializeCheck(expectedType, xmlSource, options, out type)) return null;

            // Requires a parameterless constructor. The new dictionary is filled with the
            // reflected Add.
            ConstructorInfo constructorInfo = type.GetConstructor(new Type[0]);
            object retVal = constructorInfo.Invoke(null);
            MethodInfo methodAdd = type.GetMethod("Add");

            foreach (IXmlSourceProvider child in xmlSource.GetChildren())
            {
                // The key comes from the element name and the value from TextContent. With the
                // XmlReader provider, a self-closing element gives a null value and an empty
                // open-close pair gives an empty string. A repeated element name makes Add throw,
                // reported through Invoke as TargetInvocationException.
                string modifiedElementName = child.ElementName;
                string modifiedValue = child.TextContent;

                methodAdd.Invoke(retVal, new object[] { modifiedElementName, modifiedValue });
            }

            return retVal;
        }

        public override Type[] HandledClasses
        {
            get
            {
                return new Type[] { typeof(Dictionary<string, string>) };
            }
        }
    }
}
