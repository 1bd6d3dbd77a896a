using System;
using System.Xml;

namespace Com.SellaTo.Utils.AutoSerializer.Xml
{
    [AttributeUsage(AttributeTargets.Property)]
    public class AutoSerializeAsXmlChildElementAttributeAttribute : Attribute
    {
        /// <summary>
        /// The default name is already a valid XML name, so it is not encoded.
        /// </summary>
        public const string DEFAULT_ATTRIBUTE_NAME = "val";
        /// <summary>
        /// If set, this field will override the expected XML attribute this value will be serialized to.
        /// </summary>
        public string AttributeName { get; set; }

        public AutoSerializeAsXmlChildElementAttributeAttribute()
        {
            AttributeName = DEFAULT_ATTRIBUTE_NAME;
        }

        public AutoSerializeAsXmlChildElementAttributeAttribute(string attrName)
        {
            // An empty string is rejected too, with ArgumentNullException.
            if (string.IsNullOrEmpty(attrName))
            {
                throw new ArgumentNullException(nameof(attrName));
            }
            // EncodeLocalName escapes characters not allowed in XML names, so AttributeName may
            // differ from attrName.
            AttributeName = XmlConvert.EncodeLocalName(attrName);
        }
    }
}
