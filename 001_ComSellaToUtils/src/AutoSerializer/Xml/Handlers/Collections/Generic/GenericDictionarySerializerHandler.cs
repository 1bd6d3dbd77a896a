/*
 * Writes a Dictionary<,> as an element holding one KeyValuePair child per entry, and rebuilds the
 * dictionary from such children. Both directions pass each pair to the handler that
 * AutoXmlSerializer registers for GenericKeyValuePairSerializerHandler, so the key and value
 * formats are whatever that handler produces. Deserialize works through reflection. It builds the
 * empty dictionary with its parameterless constructor, reads Key and Value off each rebuilt pair,
 * and feeds them to Add in document order.
 */
using System;
using System.Collections.Generic;
using Com.SellaTo.Utils.AutoSerializer;
using System.Xml;
using System.Reflection;

namespace Com.SellaTo.Utils.AutoSerializer.Xml.Handlers.Collections.Generic
{
    public class GenericDictionarySerializerHandler : AbstractAutoXmlSerializerHandler
    {
        #region XML
        /// <summary>
        /// Element names used by this handler, in addition to those inherited from the base XML
        /// class.
        /// </summary>
        public class XML : AbstractAutoXmlSerializerHandler.XML
        {
            public const string KEYVALUEPAIR = "KeyValuePair";
        }
        #endregion

        public override Type[] HandledClasses
        {
            get
            {
                // The open definition stands for every closed Dictionary<K,V>, whatever K and V
                // are.
                return new Type[] { typeof(Dictionary<,>) };
            }
        }

        public override XmlWriter Serialize(XmlWriter xw, string nodeName, PropertyInfo property, Type expectedType, object value, SerializationOptions options)
        {
            // The wrapper element and its metadata are written even for null, so a null dictionary
            // comes out as an element with no children.
            xw.WriteStartElement(nodeName);
            this.SetMetadata(xw, property, expectedType, value, options);
            if (value == null)
            {
                xw.WriteEndElement();
                return xw;
            }

            // Iterate each key-value pair
            var enumerator = ((System.Collections.IEnumerable)value).GetEnumerator();
            Type runtimeType = null;
            IAutoXmlSerializerHandler handlerGenKeyValuePair = AutoXmlSerializer.GetSerializerHandler(typeof(GenericKeyValuePairSerializerHandler));
            while (enumerator.MoveNext())
            {
                object kvPair = enumerator.Current;
                // Each entry is a boxed KeyValuePair<K,V> struct. The first entry fixes the pair
                // type, and every later entry is written with that same expected type.
                if (runtimeType == null && kvPair != null) runtimeType = enumerator.Current.GetType();

                handlerGenKeyValuePair.Serialize(xw, XML.KEYVALUEPAIR, null, runtimeType, kvPair, options);
            }

            xw.WriteEndElement();

            return xw;
        }

        public override object Deserialize(Type expectedType, IXmlSourceProvider xmlSource, DeserializationOptions options)
        {
            Type type;
            if (!DeserializeCheck(expectedType, xmlSource, options, out type)) return null;

            // Requires a public parameterless constructor. The result starts empty and is filled
            // only through the reflected Add(key, value).
            ConstructorInfo constructorInfo = type.GetConstructor(new Type[0]);
            object retVal = constructorInfo.Invoke(null);
            MethodInfo methodAdd = type.GetMethod("Add");

            Type keyType = type.GetGenericArguments()[0];
            Type valueType = type.GetGenericArguments()[1];

            // Use the GenericKeyValuePairSerializer to deserialize all KeyValuePair
            Type kvType = null;
            PropertyInfo keyProperty = null;
            PropertyInfo valueProperty = null;

            #region Type-specific KeyValuePair<,>
            // We want to be specific here.  If KeyValuePair is created with type string, object and the value is an int
            // the non-specific KeyValuePair deserializer might complain that it cannot convert int to object (although it can).

            kvType = Type.GetType(String.Format("{0}[[{1}],[{2}]]", typeof(KeyValuePair<,>).FullName, keyType.AssemblyQualifiedName, valueType.AssemblyQualifiedName));
            // kvType is the closed KeyValuePair<K,V> resolved from its bracketed name. For
            // Dictionary<string,int> that name is KeyValuePair`2 followed by [[System.String,
            // …],[System.Int32, …]] with assembly-qualified argument names. These Key and Value
            // accessors are used for every child that does not override the type.
            keyProperty = kvType.GetProperty("Key");
            valueProperty = kvType.GetProperty("Value");
            #endregion

            IAutoXmlSerializerHandler handlerGenKeyValuePair = AutoXmlSerializer.GetSerializerHandler(typeof(GenericKeyValuePairSerializerHandler));
            // Iterate through children to update key-values
            foreach (IXmlSourceProvider child in xmlSource.GetChildren())
            {
                // Find type to deserialize (in case of derived types)
                IAutoXmlSerializerHandler kvHandler = handlerGenKeyValuePair;
                Type kvTypeChild = kvType;
                PropertyInfo keyPropertyChild = keyProperty;
                PropertyInfo valuePropertyChild = valueProperty;

                // A child may name its own class. That class replaces the pair type, its handler
                // and its Key/Value accessors only when kvType is not sealed and the named class
                // differs from it.
                Type childType = AbstractAutoXmlSerializerHandler.GetTypeFromClassname(child);
                if (!kvType.IsSealed && childType != null && !childType.Equals(kvType))
                {
                    kvHandler = AutoXmlSerializer.GetBestSerializerHandler(child, handlerGenKeyValuePair, childType);
                    kvTypeChild = childType;
                    keyPropertyChild = childType.GetProperty("Key");
                    valuePropertyChild = childType.GetProperty("Value");
                }

                // Deserialize KeyValuePair object
                object o = kvHandler.Deserialize(kvTypeChild, child, options);
                // Children that deserialize to null are dropped rather than added. Add throws for
                // a key already present, and Invoke reports this as a TargetInvocationException,
                // so a duplicate key in the XML aborts the whole call.
                if (o != null)
                {
                    object theKey = keyPropertyChild.GetValue(o, null);
                    object theValue = valuePropertyChild.GetValue(o, null);
                    // Call .Add (of Dictionary) and add the key, value to the current Dictionary object
                    methodAdd.Invoke(retVal, new object[] { theKey, theValue });
                }
            }

            return retVal;
        }
    }
}
