using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Xml;

namespace Com.SellaTo.Utils.AutoSerializer.Xml.Handlers.Primitives
{
    public class ArraySerializerHandler : AbstractAutoXmlSerializerHandler
    {
        public class XML : AbstractAutoXmlSerializerHandler.XML
        {
            public const string ITEM = "Item";
        }

        public override Type[] HandledClasses => new Type[] { typeof(Array) };

        public override XmlWriter Serialize(XmlWriter xw, string nodeName, PropertyInfo property, Type expectedType, object value, SerializationOptions options)
        {
            xw.WriteStartElement(nodeName);
            SetMetadata(xw, property, expectedType, value, options);
            if (value == null)
            {
                xw.WriteEndElement();
                return xw;
            }
            Type type = value.GetType();
            if (!type.HasElementType)
            {
                xw.WriteEndElement();
                return xw;
            }

            Type elemType = type.GetElementType();
            IAutoXmlSerializerHandler handler = AutoXmlSerializer.GetBestSerializerHandler(elemType);

            if (elemType == typeof(byte))
            {
                byte[] array = (byte[])value;
                string base64Str = Convert.ToBase64String(array);
                xw.WriteString(base64Str);
                xw.WriteEndElement();
                return xw;
            }

            System.Collections.IEnumerator enumerator = ((System.Collections.IEnumerable)value).GetEnumerator();

            while (enumerator.MoveNext())
            {
                IAutoXmlSerializerHandler valueHandler = handler;
                Type valueType = enumerator.Current != null ? enumerator.Current.GetType() : null;
                if (enumerator.Current != null && !elemType.Equals(valueType))
                {
                    valueHandler = AutoXmlSerializer.GetBestSerializerHandler(valueType);
                }
                valueHandler.Serialize(xw, XML.ITEM, null, elemType, enumerator.Current, options);
            }

            xw.WriteEndElement();
            return xw;
        }

        public override object Deserialize(Type expectedType, IXmlSourceProvider xmlSource, DeserializationOptions options)
        {
#if DEBUG
            Debug.WriteLine($"ArraySerializerHandler.Deserialize({expectedType}, {xmlSource}, {options})");
#endif
            Type type = null;
            if (!DeserializeCheck(expectedType, xmlSource, options, out type))
            {
                return null;
            }
            Type elemType = type.GetElementType();

            if (elemType == typeof(byte))
            {
                if (!string.IsNullOrEmpty(xmlSource.TextContent))
                {
                    return Convert.FromBase64String(xmlSource.TextContent);
                }
                return null;
            }
            IAutoXmlSerializerHandler handler = AutoXmlSerializer.GetBestSerializerHandler(elemType);

            List<object> valuesList = new List<object>();
            foreach (IXmlSourceProvider child in xmlSource.GetChildren())
            {
                Type childType = elemType;
                IAutoXmlSerializerHandler childHandler = handler;
                if (!string.IsNullOrEmpty(child.ClassName))
                {
                    childType = GetTypeFromClassname(child);
                    if (childType != null && !elemType.IsAssignableFrom(childType))
                    {
                        if (options.ThrowIncompatibleTypeExceptions)
                        {
                            throw new AutoSerializerException($"Incompatible types, can't load {childType.FullName} into array of {elemType.FullName}");
                        }
                        continue;
                    }
                    if (!elemType.Equals(childType)) // If class hints don't match array type, find a different handler
                    {
                        childHandler = AutoXmlSerializer.GetBestSerializerHandler(childType);
                    }
                }
                valuesList.Add(childHandler.Deserialize(childType, child, options));
            }

            var con = type.GetConstructor(new Type[] { typeof(int) });
            var parameters = new object[] { valuesList.Count };
            var newArray = (Array)con.Invoke(parameters);
            for (int i = 0; i < valuesList.Count; i++)
            {
                newArray.SetValue(valuesList[i], i);
            }
            return newArray;
        }
    }
}
