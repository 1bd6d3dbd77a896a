/*
 * Stores the name of the handler type to force for a property. The Type constructor records the
 * type's assembly-qualified name, so both constructors leave a string that can later be resolved
 * with AutoXmlSerializer.GetSerializerHandler.
 */
using System;

namespace Com.SellaTo.Utils.AutoSerializer
{
    [AttributeUsage(AttributeTargets.Property)]
    public class AutoSerializeForceHandlerAttribute : Attribute
    {
        public string HandlerClassname { get; private set; }

        public AutoSerializeForceHandlerAttribute(Type t)
        {
            if (t == null)
            {
                throw new ArgumentNullException(nameof(t));
            }
            HandlerClassname = t.AssemblyQualifiedName;
        }

        public AutoSerializeForceHandlerAttribute(string classname)
        {
            if (classname == null)
            {
                throw new ArgumentNullException(nameof(classname));
            }
            HandlerClassname = classname;
        }
    }
}
