/*
 * Gives the deserialization handlers one read-only view of an XML element: its name, its
 * attributes, the class, handler and null markers found among them, its text and its child
 * elements. The abstract base derives ClassName, IsNull and Handler from Attributes and caches
 * each on first use. The XmlReader-backed provider fills Attributes, ElementName and TextContent
 * from a forward-only reader that it shares with its children. Because that reader moves, a
 * provider's attributes and name must be read before its text or children, and children must be
 * consumed in order.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace Com.SellaTo.Utils.AutoSerializer.Xml
{
    /// <summary>
    /// Uniform read view over an XML source; IsNull is nullable, so an absent null marker differs
    /// from false.
    /// </summary>
    public interface IXmlSourceProvider
    {
        Dictionary<string, string> Attributes { get; }
        string ClassName { get; }
        string ElementName { get; }
        string Handler { get; }
        IEnumerable<IXmlSourceProvider> GetChildren();
        bool? IsNull { get; }
        string TextContent { get; }
        object XmlSource { get; }
    }

    public abstract class AbstractXmlSourceProvider<XmlSourceType> : IXmlSourceProvider
    {
        /// <summary>
        /// Typed view of XmlSource. The cast throws if XmlSource holds something of another type.
        /// </summary>
        protected XmlSourceType myXmlSource
        {
            get
            {
                return (XmlSourceType)XmlSource;
            }
        }

        public object XmlSource { get; protected set; }

        #region Attributes
        /// <summary>
        /// Left null by the base; subclasses fill it. The derived properties below assume
        /// Attributes is not null.
        /// </summary>
        protected Dictionary<string, string> myAttributes = null;
        public virtual Dictionary<string, string> Attributes
        {
            get
            {
                return myAttributes;
            }
        }
        #endregion

        #region ClassName
        private bool m_RetrievedClassName = false;
        private string myClassName = null;
        public string ClassName
        {
            get
            {
                // The flag means a missing attribute is also cached, as null, so the dictionary is
                // searched only once.
                if (!m_RetrievedClassName)
                {
                    m_RetrievedClassName = true;
                    myClassName = (Attributes.ContainsKey(AutoXmlSerializer.XML.ATTR.CLASSNAME)) ? Attributes[AutoXmlSerializer.XML.ATTR.CLASSNAME] : null;
                }
                return myClassName;
            }
        }
        #endregion

        #region ElementName
        public abstract string ElementName { get; }
        #endregion

        #region IsNull
        private bool? myIsNull = null;
        private bool m_RetrievedIsNull = false;
        public bool? IsNull
        {
            get
            {
                if (!m_RetrievedIsNull)
                {
                    m_RetrievedIsNull = true;
                    bool isNullBool;
                    // Null when the attribute is absent or does not parse, otherwise true or
                    // false. Callers therefore test HasValue as well as Value.
                    myIsNull = (Attributes.ContainsKey(AutoXmlSerializer.XML.ATTR.IS_NULL) && MyExtensions.Bool_TryParse(Attributes[AutoXmlSerializer.XML.ATTR.IS_NULL], out isNullBool)) ? (bool?)isNullBool : null;
                }
                return myIsNull;
            }
        }
        #endregion
        #region Handler
        private bool m_RetrievedHandler = false;
        private string myHandler = null;
        public string Handler
        {
            get
            {
                if (!m_RetrievedHandler)
                {
                    m_RetrievedHandler = true;
                    myHandler = (Attributes.ContainsKey(AutoXmlSerializer.XML.ATTR.HANDLER)) ? Attributes[AutoXmlSerializer.XML.ATTR.HANDLER] : null;
                }
                return myHandler;
            }
        }
        #endregion

        #region GetChildren()
        public abstract IEnumerable<IXmlSourceProvider> GetChildren();
        #endregion

        #region TextContent
        public abstract string TextContent { get; }
        #endregion
    }

    /// <summary>
    /// Wraps an XmlReader that must be positioned on an element when the provider is created.
    /// </summary>
    internal class XmlReaderXmlSourceProvider : AbstractXmlSourceProvider<XmlReader>
    {
        public XmlReaderXmlSourceProvider(XmlReader source)
        {
            if (source == null)
                throw new ArgumentNullException("source");

            this.XmlSource = source;
        }

        #region ElementName
        private bool m_RetrievedElementName = false;
        private string myElementName = null;
        public override string ElementName
        {
            get
            {
                if (!m_RetrievedElementName)
                {
                    m_RetrievedElementName = true;
                    // Cached on first access. It reflects whatever node the reader is on at that
                    // moment.
                    myElementName = this.myXmlSource.Name;
                }
                return myElementName;
            }
        }
        #endregion

        public override Dictionary<string, string> Attributes
        {
            get
            {
                if (myAttributes == null)
                {
                    myAttributes = new Dictionary<string, string>();

                    // Walks the attributes, then MoveToElement puts the reader back on the
                    // element. Name, IsEmptyElement, Read and ReadSubtree below depend on that
                    // position. With no attributes, the reader never leaves the element.
                    if (myXmlSource.MoveToFirstAttribute())
                    {
                        do
                        {
                            // A repeated name keeps the last value instead of throwing.
                            myAttributes[myXmlSource.Name] = myXmlSource.Value;
                        }
                        while (myXmlSource.MoveToNextAttribute());
                        myXmlSource.MoveToElement();
                    }
                }

                return myAttributes;
            }
        }

        public override IEnumerable<IXmlSourceProvider> GetChildren()
        {
            // The subtree reader is confined to this element, and the first Read puts it on the
            // element itself. Disposing it when enumeration ends moves the outer reader to the
            // element's end.
            using (XmlReader xr = myXmlSource.ReadSubtree())
            {
                xr.Read();
                while (xr.Read())
                {
                    // Skip XmlText, XmlComment, and XmlWhitespace types
                    if (xr.NodeType != XmlNodeType.Element) continue;

                    // Every yielded provider wraps the same reader xr, so the caller must read a
                    // child's name, attributes and content before moving on. When a child's
                    // content is consumed through its own GetChildren, that inner subtree is
                    // disposed and xr sits on the child's end, so the next Read reaches its
                    // sibling. Content left unread is walked by this loop, and elements nested
                    // there are yielded too.
                    yield return new XmlReaderXmlSourceProvider(xr);
                }
            }
        }

        #region TextContent
        private bool m_RetrievedTextContent = false;
        private string myTextContent = null;
        public override string TextContent
        {
            get
            {
                if (!m_RetrievedTextContent)
                {
                    m_RetrievedTextContent = true;

                    // Return null if empty element
                    if (myXmlSource.IsEmptyElement)
                    {
                        this.myTextContent = null;
                    }
                    else if (myXmlSource.Read())
                    {
                        if (myXmlSource.NodeType == XmlNodeType.Text)
                        {
                            myTextContent = myXmlSource.Value;
                        }
                        else if (myXmlSource.NodeType == XmlNodeType.EndElement)
                        {
                            myTextContent = String.Empty;
                        }
                    }
                }
                return myTextContent;
            }
        }
        #endregion
    }
}
