/*
 * Serializes a FileInfo as its full path string and rebuilds it from that string.
 */
using System;
using System.IO;
using Com.SellaTo.Utils.AutoSerializer.Xml.Handlers.Primitives;

namespace Com.SellaTo.Utils.AutoSerializer.Xml.Handlers.IO
{
    public class FileInfoSerializerHandler : StringSerializerHandler
    {
        public override Type[] HandledClasses
        {
            get
            {
                return new Type[] { typeof(FileInfo) };
            }
        }

        public override string Serialize(object value)
        {
            return ((FileInfo)value).FullName;
        }

        public override object Deserialize(Type type, string s, DeserializationOptions options)
        {
            if (type == null)
                throw new ArgumentNullException("type");
            // Callers pass options with the type, since it is read here; a type this handler does
            // not handle either throws or returns null, depending on that option.
            if (!this.CanHandle(type))
            {
                if (options.ThrowIncompatibleTypeExceptions) throw new AutoSerializerException(String.Format("This handler cannot deserialize type \"{0}\"", type.AssemblyQualifiedName));
                return null;
            }

            // The file does not need to exist; relative paths resolve against the current
            // directory.
            return new FileInfo(s);
        }
    }
}
