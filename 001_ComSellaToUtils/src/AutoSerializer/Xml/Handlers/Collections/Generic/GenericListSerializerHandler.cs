/*
 * Serializes List<T>, Queue<T> and Stack<T> as a wrapper element with one Item child per element,
 * in the order the collection enumerates, and rebuilds them from those children. Each item goes
 * through the handler chosen for T, or through the handler for the item's own runtime type when
 * that differs, while T stays the expected type passed along. Deserialize picks the insert method
 * (Add, Enqueue or Push) by generic definition and resolves any per-item class name. At the end it
 * reverses a Stack so its top matches the original.
 */
using System;
using System.Collections.Generic;
using Com.SellaTo.Utils.AutoSerializer;
using System.Collections;
using System.Reflection;
using System.Xml;

namespace Com.SellaTo.Utils.AutoSerializer.Xml.Handlers.Collections.Generic
{
    public class GenericListSerializerHandler : AbstractAutoXmlSerializerHandler
    {
        #region XML
        public class XML : AbstractAutoXmlSerializerHandler.XML
        {
            public const string ITEM = "Item";
        }
        #endregion

        public override Type[] HandledClasses
        {
            get
            {
                // Open definitions, so every closed List, Queue or Stack of any T is matched here.
                return new Type[] { typeof(List<>), typeof(Queue<>), typeof(Stack<>) };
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

            Type type = value.GetType();
            // T is resolved once from the runtime type, so its handler lookup is not repeated for
            // each item.
            Type genArg0 = type.GetGenericArguments()[0];
            IAutoXmlSerializerHandler handlerGenArg0 = AutoXmlSerializer.GetBestSerializerHandler(genArg0);

            var enumerator = ((IEnumerable)value).GetEnumerator();
            while (enumerator.MoveNext())
            {
                object itemValue = enumerator.Current;
                
                Type itemType = genArg0;
                IAutoXmlSerializerHandler itemTypeHandler = handlerGenArg0;
                // Null items keep T's handler and are passed to it as null values.
                Type itemRuntimeType = (itemValue != null) ? itemValue.GetType() : null;

                // Instances of child objects can be of derived types
                if (itemValue != null && !genArg0.Equals(itemRuntimeType))
                {
                    itemType = itemRuntimeType;
                    itemTypeHandler = AutoXmlSerializer.GetBestSerializerHandler(itemType);
                }

                // genArg0 is passed as the expected type even for derived items, so the item
                // handler receives both T and the actual value.
                itemTypeHandler.Serialize(xw, XML.ITEM, null, genArg0, itemValue, options);
            }

            xw.WriteEndElement();

            return xw;
        }

        public override object Deserialize(Type expectedType, IXmlSourceProvider xmlSource, DeserializationOptions options)
        {
            Type type;
            if (!DeserializeCheck(expectedType, xmlSource, options, out type)) return null;

            // Requires a public parameterless constructor. The same constructor builds the
            // reversal target for Stack below.
            ConstructorInfo constructorInfo = type.GetConstructor(new Type[0]);
            object retVal = constructorInfo.Invoke(null);

            MethodInfo methodAdd = null;
            Type defType = type.GetGenericTypeDefinition();
            // Queue enumerates front to back and is rebuilt with Enqueue, so its order survives.
            // Stack needs the extra pass at the end.
            if (defType == typeof(List<>)) methodAdd = type.GetMethod("Add");
            else if (defType == typeof(Queue<>)) methodAdd = type.GetMethod("Enqueue");
            else if (defType == typeof(Stack<>)) methodAdd = type.GetMethod("Push");

            Type genArg0 = type.GetGenericArguments()[0];
            IAutoXmlSerializerHandler handlerGenArg0 = AutoXmlSerializer.GetBestSerializerHandler(genArg0);
            
            foreach (var child in xmlSource.GetChildren())
            {
                // A child flagged as null adds a null item, so positions stay aligned. An absent
                // or unparsable flag is not treated as null.
                if (child.IsNull.HasValue && child.IsNull.Value)
                {
                    methodAdd.Invoke(retVal, new object[] { null });
                    continue;
                }
                #region Init member handler object
                Type itemType = genArg0;
                IAutoXmlSerializerHandler itemTypeHandler = handlerGenArg0;
                // Without a class name, the child is read as T with T's handler.
                if (!String.IsNullOrEmpty(child.ClassName))
                {
                    // Use the child provider's class name if specified.
                    try 
                    {
                        itemType = GetTypeFromClassname(child);
                    }
                    catch (Exception ex) 
                    {
                        // This prefix is the message TypeUtils.GetTypeFromClassnameAuto throws for
                        // an unknown class, and that case obeys ThrowTypeLoadExceptions. Any other
                        // failure obeys ThrowUnexpectedExceptions. When nothing is rethrown, a
                        // null takes the item's place.
                        if (ex.Message.StartsWith("Could not find type: \""))
                        {
                            if (options.ThrowTypeLoadExceptions) throw;
                        }
                        else
                        {
                            if (options.ThrowUnexpectedExceptions) throw;
                        }
                        methodAdd.Invoke(retVal, new object[] { null });
                        continue;    
                    }

                    // Reuses the cached handler when the named class is T itself.
                    itemTypeHandler = (genArg0.Equals(itemType)) ?
                        handlerGenArg0 : AutoXmlSerializer.GetBestSerializerHandler(itemType);
                }
                #endregion

                methodAdd.Invoke(retVal, new object[] { itemTypeHandler.Deserialize(itemType, child, options) });
            }

            #region Stack reversing
            // Serialization wrote a Stack from top to bottom, and pushing in that order leaves the
            // old bottom on top. Example: pushes 1, 2, 3 are written as 3, 2, 1 and read back with
            // 1 on top; popping everything into a new stack puts 3 on top again.
            if (defType == typeof(Stack<>))
            {
                MethodInfo methodPop = type.GetMethod("Pop");
                PropertyInfo propCount = type.GetProperty("Count");

                object reverse = constructorInfo.Invoke(null);
                // Count and Pop go through reflection because the element type is known only at
                // run time.
                while ((int)propCount.GetValue(retVal, null) > 0)
                {
                    object childObject = methodPop.Invoke(retVal, null);
                    methodAdd.Invoke(reverse, new object[] { childObject });
                }

                retVal = reverse;
            }
            #endregion

            return retVal;
        }
    }
}
