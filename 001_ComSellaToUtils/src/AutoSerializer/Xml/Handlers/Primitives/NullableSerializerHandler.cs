/*
 * Serializes Nullable<T> by handing a present value to the handler for T, and writes an empty
 * element when there is no value. Deserializing asks T's handler for the value and wraps it in a
 * new Nullable<T> built through reflection.
 */
using System;
using Com.SellaTo.Utils.AutoSerializer;
using System.Xml;
using System.Reflection;

namespace Com.SellaTo.Utils.AutoSerializer.Xml.Handlers.Primitives
{
    class NullableSerializerHandler : AbstractAutoXmlSerializerHandler
    {
        public override Type[] HandledClasses
        {
            get
            {
                return new Type[] { typeof(Nullable<>) };
            }
        }

        public override XmlWriter Serialize(XmlWriter xw, string nodeName, PropertyInfo property, Type expectedType, object value, SerializationOptions options)
        {
            // No value: only the element and its metadata are written.
            if (value == null)
            {
                xw.WriteStartElement(nodeName);
                this.SetMetadata(xw, property, expectedType, value, options);
                xw.WriteEndElement();
                return xw;
            }

            Type innerType = value.GetType(); // A boxed nullable holding a value reports its underlying type
            IAutoXmlSerializerHandler innerHandler = AutoXmlSerializer.GetBestSerializerHandler(innerType);

            // No handler exists for the inner type, so an empty element with metadata is written
            // and the value itself is not stored.
            if (innerHandler == null)
            {
                // Unrecognized nullable type!
                xw.WriteStartElement(nodeName);
                this.SetMetadata(xw, property, expectedType, value, options);
                xw.WriteEndElement();
                return xw;
            }

            // A copy is changed so the caller's options keep their mode. The inner handler writes
            // with Verbose mode.
            SerializationOptions serOptions = MyExtensions.Clone2<SerializationOptions>(options);
            serOptions.Mode = SerializationMode.Verbose;

            return innerHandler.Serialize(xw, nodeName, property, innerType, value, serOptions);
        }

        public override object Deserialize(Type expectedType, IXmlSourceProvider xmlSource, DeserializationOptions options)
        {
            Type type;
            if (!DeserializeCheck(expectedType, xmlSource, options, out type)) return null;

            // type is Nullable<T> here, so this yields T, and the handler for T parses the
            // element.
            Type innerType = Nullable.GetUnderlyingType(type);
            IAutoXmlSerializerHandler innerHandler = AutoXmlSerializer.GetBestSerializerHandler(innerType);

            object innerVal = innerHandler.Deserialize(innerType, xmlSource, options);

            // Calls the Nullable<T>(T) constructor. Boxing the result of a Nullable that holds a
            // value yields a boxed T.
            return type.GetConstructor(new Type[] { innerType }).Invoke(new object[] { innerVal });
        }
    }
}
