/*
 * Declares attributes that can only be placed on properties, split across two namespaces; none has
 * logic, each just keeps the optional name or value given to its constructor.
 */
using System;

namespace Com.SellaTo.Utils.AutoSerializer
{
    [AttributeUsage(AttributeTargets.Property)]
    public class AutoSerializeIgnoreAttribute : Attribute
    {
        public AutoSerializeIgnoreAttribute() { }
    }
}

namespace Com.SellaTo.Utils.AutoSerializer.Xml
{
    [AttributeUsage(AttributeTargets.Property)]
    public class AutoSerializeAsXmlAttributeAttribute : Attribute
    {
        /// <summary>
        /// Has a public setter, so a name can also be given as a named argument, for example
        /// AttributeName = "id".
        /// </summary>
        public String AttributeName { get; set; }

        public AutoSerializeAsXmlAttributeAttribute() { }

        public AutoSerializeAsXmlAttributeAttribute(String attrName)
        {
            this.AttributeName = attrName;
        }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class AutoSerializeAsXmlElementAttribute : Attribute
    {
        /// <summary>
        /// Has a private setter, so a name can only come from the constructor; the parameterless
        /// form leaves it null.
        /// </summary>
        public String ElementName { get; private set; }

        public AutoSerializeAsXmlElementAttribute() { }

        public AutoSerializeAsXmlElementAttribute(String elementName)
        {
            this.ElementName = elementName;
        }
    }
}

namespace Com.SellaTo.Utils.AutoSerializer
{
    [AttributeUsage(AttributeTargets.Property)]
    public class AutoSerializeIgnoreNullAttribute : Attribute
    {
        /// <summary>
        /// Null unless a value is passed to the constructor.
        /// </summary>
        public Object NullValue { get; set; }

        public AutoSerializeIgnoreNullAttribute() {
            this.NullValue = null;
        }

        public AutoSerializeIgnoreNullAttribute(Object nullValue) {
            this.NullValue = nullValue;
        }
    }
}
