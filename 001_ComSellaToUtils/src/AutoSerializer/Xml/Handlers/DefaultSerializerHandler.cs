using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Xml;

namespace Com.SellaTo.Utils.AutoSerializer.Xml.Handlers
{
    public class DefaultSerializerHandler : AbstractAutoXmlSerializerHandler
    {
        public override bool IsHandledClassDefault => false;
        public override Type[] HandledClasses => new Type[] { typeof(Object) };
        public override bool CanHandle(Type t) // Can handle any type because it's the fallback
        {
            return true;
        }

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

            PropertyInfo[] properties = type.GetProperties();
            List<string> ignoredNames = new List<string>();

            List<Tuple<PropertyInfo, IAutoXmlSerializerHandler, string>> defaultAttrs = new List<Tuple<PropertyInfo, IAutoXmlSerializerHandler, string>>();
            List<Tuple<PropertyInfo, IAutoXmlSerializerHandler, string, string>> childAttrs = new List<Tuple<PropertyInfo, IAutoXmlSerializerHandler, string, string>>();
            List<Tuple<PropertyInfo, IAutoXmlSerializerHandler, string>> normalProps = new List<Tuple<PropertyInfo, IAutoXmlSerializerHandler, string>>();

            foreach (PropertyInfo childProperty in properties)
            {
                try
                {
                    if (childProperty.GetIndexParameters().Length > 0)
                    {
                        continue;
                    }
                    object fieldValue = childProperty.GetValue(value, null);
                    Type fieldType = fieldValue != null ? fieldValue.GetType() : null;

                    if (Ignore(childProperty, fieldValue))
                    {
                        continue;
                    }
                    string childName = childProperty.Name;
                    IAutoXmlSerializerHandler childHandler = AutoXmlSerializer.GetBestSerializerHandler(childProperty.PropertyType);
                    IAutoXmlSerializerHandler forceHandler = null;
                    string attrName = null;
                    bool isAttributeChildElement = false;

                    foreach (Attribute attr in childProperty.GetCustomAttributes(true))
                    {
                        if (attr is AutoSerializeAsXmlElementAttribute)
                        {
                            if (!string.IsNullOrEmpty(((AutoSerializeAsXmlElementAttribute)attr).ElementName))
                            {
                                childName = ((AutoSerializeAsXmlElementAttribute)attr).ElementName;
                            }
                        }
                        else if (attr is AutoSerializeForceHandlerAttribute)
                        {
                            forceHandler = AutoXmlSerializer.GetSerializerHandler(((AutoSerializeForceHandlerAttribute)attr).HandlerClassname);
                        }
                        else if (attr is AutoSerializeAsXmlAttributeAttribute)
                        {
                            attrName = childName;
                            if (!string.IsNullOrEmpty(((AutoSerializeAsXmlAttributeAttribute)attr).AttributeName))
                            {
                                attrName = ((AutoSerializeAsXmlAttributeAttribute)attr).AttributeName;
                            }
                        }
                        else if (attr is AutoSerializeAsXmlChildElementAttributeAttribute)
                        {
                            attrName = ((AutoSerializeAsXmlChildElementAttributeAttribute)attr).AttributeName;
                            isAttributeChildElement = true;
                        }
                    }
                    if (forceHandler != null)
                    {
                        childHandler = forceHandler;
                    }
                    else if (fieldType != null && !fieldType.Equals(childProperty.PropertyType))
                    {
                        childHandler = AutoXmlSerializer.GetBestSerializerHandler(fieldType);
                    }

                    if (!string.IsNullOrEmpty(attrName))
                    {
                        if (ignoredNames.Contains(attrName))
                        {
                            throw new AutoSerializerException($"There are multiple properties serializing to the same attribute \"{attrName}\"");
                        }
                        if (!isAttributeChildElement)
                        {
                            ignoredNames.Add(attrName);
                            defaultAttrs.Add(new Tuple<PropertyInfo, IAutoXmlSerializerHandler, string>(childProperty, childHandler, attrName));
                        }
                        else
                        {
                            childAttrs.Add(new Tuple<PropertyInfo, IAutoXmlSerializerHandler, string, string>(childProperty, childHandler, attrName, childName));
                        }
                    }
                    else
                    {
                        normalProps.Add(new Tuple<PropertyInfo, IAutoXmlSerializerHandler, string>(childProperty, childHandler, childName));
                    }
                }
                catch
                {
                    if (options.ThrowUnexpectedExceptions)
                    {
                        throw;
                    }
                }
            }

            foreach (Tuple<PropertyInfo, IAutoXmlSerializerHandler, string> field in defaultAttrs)
            {
                PropertyInfo fieldProperty = field.Item1;
                IAutoXmlSerializerHandler handler = field.Item2;
                string attrName = field.Item3;
                object fieldValue = fieldProperty.GetValue(value, null);
                string serializedVal = handler.Serialize(fieldValue);
                AbstractAutoXmlSerializerHandler.SetAttr(xw, attrName, serializedVal);
            }

            foreach (Tuple<PropertyInfo, IAutoXmlSerializerHandler, string, string> field in childAttrs)
            {
                PropertyInfo fieldProperty = field.Item1;
                IAutoXmlSerializerHandler handler = field.Item2;
                string attrName = field.Item3;
                string valueName = field.Item4;
                object fieldValue = fieldProperty.GetValue(value, null);
                string serializedVal = handler.Serialize(fieldValue);
                
                xw.WriteStartElement(valueName);
                xw.WriteAttributeString(attrName, serializedVal);
                xw.WriteEndElement();
            }

            foreach (Tuple<PropertyInfo, IAutoXmlSerializerHandler, string> field in normalProps)
            {
                PropertyInfo fieldProperty = field.Item1;
                IAutoXmlSerializerHandler handler = field.Item2;
                string childName = field.Item3;
                object fieldValue = fieldProperty.GetValue(value, null);

                handler.Serialize(xw, childName, fieldProperty, fieldProperty.PropertyType, fieldValue, options);
            }
            xw.WriteEndElement();
            return xw;
        }

        public override object Deserialize(Type expectedType, IXmlSourceProvider xmlSource, DeserializationOptions options)
        {
#if DEBUG
            Debug.WriteLine($"DefaultSerializerHandler.Deserialize({expectedType}, {xmlSource}, {options})");
#endif
            Type type = null;
            if (!DeserializeCheck(expectedType, xmlSource, options, out type))
            {
                return null;
            }

            try
            {
                object result = TryToInstantiate(type);
                if (result == null)
                {
                    if (options.ThrowTypeLoadExceptions)
                    {
                        throw new AutoSerializerException($"Unable to instantiate type \"{type.FullName}\"");
                    }
                    return null;
                }

                List<string> ignoredNames = new List<string>();
                Dictionary<string, IAutoXmlSerializerHandler> handlers = new Dictionary<string, IAutoXmlSerializerHandler>();
                Dictionary<string, PropertyInfo> attrLookup = new Dictionary<string, PropertyInfo>();
                Dictionary<string, PropertyInfo> elementLookup = new Dictionary<string, PropertyInfo>();
                Dictionary<string, string> attrNameMappings = new Dictionary<string, string>();

                foreach (PropertyInfo childProperty in type.GetProperties())
                {
                    bool ignore = false;
                    string forceHandler = null;
                    string attrName = null;
                    string attrChildName = null;
                    string elementName = null;

                    foreach (Attribute attr in childProperty.GetCustomAttributes(true))
                    {
                        if (attr is AutoSerializeIgnoreAttribute || attr is System.Xml.Serialization.XmlIgnoreAttribute)
                        {
                            ignore = true;
                        }
                        else if (attr is AutoSerializeForceHandlerAttribute)
                        {
                            if (!string.IsNullOrEmpty(((AutoSerializeForceHandlerAttribute)attr).HandlerClassname))
                            {
                                forceHandler = ((AutoSerializeForceHandlerAttribute)attr).HandlerClassname;
                            }
                        }
                        else if (attr is AutoSerializeAsXmlAttributeAttribute)
                        {
                            AutoSerializeAsXmlAttributeAttribute xmlAttrAttr = (AutoSerializeAsXmlAttributeAttribute)attr;
                            attrName = !string.IsNullOrEmpty(xmlAttrAttr.AttributeName) ? xmlAttrAttr.AttributeName : childProperty.Name;
                        }
                        else if (attr is AutoSerializeAsXmlElementAttribute)
                        {
                            AutoSerializeAsXmlElementAttribute xmlElementAttr = (AutoSerializeAsXmlElementAttribute)attr;
                            elementName = !string.IsNullOrEmpty(xmlElementAttr.ElementName) ? xmlElementAttr.ElementName : childProperty.Name;
                        }
                        else if (attr is AutoSerializeAsXmlChildElementAttributeAttribute)
                        {
                            AutoSerializeAsXmlChildElementAttributeAttribute xmlAttr = (AutoSerializeAsXmlChildElementAttributeAttribute)attr;
                            attrChildName = xmlAttr.AttributeName;
                        }
                    }

                    if (!childProperty.CanWrite || ignore)
                    {
                        ignoredNames.Add(childProperty.Name);
                        continue;
                    }

                    if (!string.IsNullOrEmpty(forceHandler))
                    {
                        IAutoXmlSerializerHandler loadedHandler = AutoXmlSerializer.GetSerializerHandler(forceHandler);
                        if (loadedHandler == null)
                        {
                            if (options.ThrowMissingHandlerExceptions)
                            {
                                throw new AutoSerializerException($"Unable to load handler \"{forceHandler}\"");
                            }
                        }
                        else
                        {
                            handlers[childProperty.Name] = loadedHandler;
                        }
                    }
                    if (!string.IsNullOrEmpty(attrName))
                    {
                        attrLookup[attrName] = childProperty;
                    }
                    if (!string.IsNullOrEmpty(attrChildName))
                    {
                        attrNameMappings[childProperty.Name] = attrChildName;
                    }
                    if (!string.IsNullOrEmpty(elementName))
                    {
                        elementLookup[elementName] = childProperty;
                    }
                }

                foreach (KeyValuePair<string, string> xmlAttr in xmlSource.Attributes)
                {
                    if (attrLookup.ContainsKey(xmlAttr.Key) && !string.IsNullOrEmpty(xmlAttr.Value))
                    {
                        PropertyInfo property = attrLookup[xmlAttr.Key];
                        Type fieldType = property.PropertyType;
                        IAutoXmlSerializerHandler fieldHandler = null;

                        if (handlers.ContainsKey(property.Name))
                        {
                            fieldHandler = handlers[property.Name];
                        }
                        else
                        {
                            fieldHandler = AutoXmlSerializer.GetBestSerializerHandler(fieldType);
                        }

                        object fieldVal = fieldHandler.Deserialize(fieldType, xmlAttr.Value, options);
                        property.SetValue(result, fieldVal, null);
                    }
                }

                foreach (IXmlSourceProvider child in xmlSource.GetChildren())
                {
                    try
                    {
                        if (ignoredNames.Contains(child.ElementName))
                        {
                            continue;
                        }

                        string propertyName = child.ElementName;
                        PropertyInfo property = type.GetProperty(propertyName);
                        if (elementLookup.ContainsKey(propertyName))
                        {
                            property = elementLookup[propertyName];
                        }

                        if (property == null) // No corresponding field
                        {
                            continue;
                        }
                        propertyName = property.Name; // Forced handlers and attribute mappings are keyed by property name

                        Type fieldType = property.PropertyType;

                        if (fieldType.Name == typeof(Nullable<>).Name)
                        {
                            fieldType = fieldType.GetGenericArguments()[0];
                        }

                        Type hintType = null;
                        try
                        {
                            hintType = GetTypeFromClassname(child);
                        }
                        catch (Exception ex)
                        {
                            if (options.ThrowTypeLoadExceptions)
                            {
                                throw new AutoSerializerException($"Exception trying to load type \"{child.ClassName}\"", ex);
                            }
                        }
                        if (hintType == null)
                        {
                            hintType = fieldType;
                        }

                        if (!hintType.Equals(fieldType) && !fieldType.IsAssignableFrom(hintType))
                        {
                            if (options.ThrowIncompatibleTypeExceptions)
                            {
                                throw new AutoSerializerException($"Incompatible types, can't load {hintType.FullName} into {fieldType.FullName} {property.Name}");
                            }
                            continue;
                        }

                        object fieldVal = null;
                        if (!(child.IsNull.HasValue && child.IsNull.Value))
                        {
                            IAutoXmlSerializerHandler fieldHandler = AutoXmlSerializer.GetBestSerializerHandler(child, handlers.ContainsKey(propertyName) ? handlers[propertyName] : null, hintType);
                            if (fieldHandler == null)
                            {
                                if (options.ThrowMissingHandlerExceptions)
                                {
                                    if (!string.IsNullOrEmpty(child.Handler))
                                    {
                                        throw new AutoSerializerException($"Unable to load handler \"{child.Handler}\"");
                                    }
                                    throw new AutoSerializerException($"Unable to determine handler for property \"{type.FullName}.{property.Name}\"");
                                }
                                continue;
                            }

                            if (!attrNameMappings.ContainsKey(propertyName) || !child.Attributes.ContainsKey(attrNameMappings[propertyName]))
                            {
                                fieldVal = fieldHandler.Deserialize(hintType, child, options);
                            }
                            else
                            {
                                fieldVal = fieldHandler.Deserialize(hintType, child.Attributes[attrNameMappings[propertyName]], options);
                            }
                        }
                        property.SetValue(result, fieldVal, null);
                    }
                    catch (AutoSerializerException)
                    {
                        throw;
                    }
                    catch
                    {
                        if (options.ThrowUnexpectedExceptions)
                        {
                            throw;
                        }
                    }
                }
                return result;
            }
            catch (AutoSerializerException)
            {
                throw;
            }
            catch
            {
                if (options.ThrowUnexpectedExceptions)
                {
                    throw;
                }
                return null;
            }
        }

        private static object TryToInstantiate(Type type)
        {
            if (type == null)
            {
                throw new ArgumentNullException(nameof(type));
            }
            ConstructorInfo con = type.GetConstructor(Type.EmptyTypes);
            if (con != null)
            {
                return con.Invoke(null);
            }
            ConstructorInfo[] cons = type.GetConstructors();
            if (cons.Length == 0)
            {
                return null;
            }
            con = cons[0]; // Start with first one
            ParameterInfo[] pars = null;
            foreach (ConstructorInfo each in cons)
            {
                if ((each.GetParameters().Length == con.GetParameters().Length && !HasAllPrimitiveParameterTypes(con) && HasAllPrimitiveParameterTypes(each)) ||
                    (each.GetParameters().Length < con.GetParameters().Length && HasAllPrimitiveParameterTypes(each)))
                {
                    con = each;
                }
            }
            pars = con.GetParameters();
            // Find one with least parameters and has all Primitive parameter types
            object[] args = new object[pars.Length];
            for (int i = 0; i < pars.Length; i++)
            {
                if (pars[i].ParameterType == typeof(byte) ||
                pars[i].ParameterType == typeof(sbyte) ||
                pars[i].ParameterType == typeof(int) ||
                pars[i].ParameterType == typeof(uint) ||
                pars[i].ParameterType == typeof(short) ||
                pars[i].ParameterType == typeof(ushort) ||
                pars[i].ParameterType == typeof(long) ||
                pars[i].ParameterType == typeof(ulong) ||
                pars[i].ParameterType == typeof(float) ||
                pars[i].ParameterType == typeof(double) ||
                pars[i].ParameterType == typeof(decimal))
                {
                    args[i] = Convert.ChangeType((byte)0, pars[i].ParameterType);
                }
                else if (pars[i].ParameterType == typeof(char))
                {
                    args[i] = '\0';
                }
                else
                {
                    args[i] = null;
                }
            }
            return con.Invoke(args);
        }

        private static bool HasAllPrimitiveParameterTypes(ConstructorInfo con)
        {
            foreach (ParameterInfo par in con.GetParameters())
            {
                if (!par.ParameterType.IsPrimitive)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
