using System;
using System.Diagnostics;
using System.Xml;
using System.Reflection;

namespace Com.SellaTo.Utils.AutoSerializer.Xml.Handlers.Primitives
{
    public class GuidSerializerHandler : AbstractAutoXmlSerializerHandler
    {
        public override Type[] HandledClasses => new Type[] { typeof(Guid) };

        public override XmlWriter Serialize(XmlWriter xw, string nodeName, PropertyInfo property, Type expectedType, object value, SerializationOptions options)
        {
            xw.WriteStartElement(nodeName);
            SetMetadata(xw, property, expectedType, value, options);
            if (value == null)
            {
                xw.WriteEndElement();
                return xw;
            }
            xw.WriteString(Serialize(value));
            xw.WriteEndElement();
            return xw;
        }

        public override string Serialize(object value)
        {
            if (value == null)
            {
                return null;
            }
            return value.ToString();
        }

        public override object Deserialize(Type expectedType, IXmlSourceProvider xmlSource, DeserializationOptions options)
        {
#if DEBUG
            Debug.WriteLine($"GuidSerializerHandler.Deserialize({expectedType}, {xmlSource}, {options})");
#endif
            Type type = null;
            if (!DeserializeCheck(expectedType, xmlSource, options, out type))
            {
                return null;
            }
            return Deserialize(type, xmlSource.TextContent, options);
        }

        public override object Deserialize(Type type, string s, DeserializationOptions options)
        {
#if DEBUG
            Debug.WriteLine($"GuidSerializerHandler.Deserialize({type}, {s}, {options})");
#endif
            if (type == null)
            {
                throw new ArgumentNullException(nameof(type));
            }
            if (!CanHandle(type))
            {
                if (options.ThrowIncompatibleTypeExceptions)
                {
                    throw new AutoSerializerException($"This handler cannot deserialize type \"{type.AssemblyQualifiedName}\"");
                }
                return null;
            }

            if (string.IsNullOrEmpty(s))
            {
                return null;
            }

            return new Guid(s);
        }
    }
}
