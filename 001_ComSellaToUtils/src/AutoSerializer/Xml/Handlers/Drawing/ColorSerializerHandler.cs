/*
 * Stores a System.Windows.Media.Color as the decimal text of a packed ARGB integer, using the
 * ToArgb and SetFromArgb helpers for the packing.
 */
using System;
using Com.SellaTo.Utils.AutoSerializer.Xml.Handlers.Primitives;
using System.Windows.Media;

namespace Com.SellaTo.Utils.AutoSerializer.Xml.Handlers.Drawing
{
    public class ColorSerializerHandler : StringSerializerHandler
    {
        public override Type[] HandledClasses
        {
            get
            {
                return new Type[] { typeof(Color) };
            }
        }

        public override string Serialize(object value)
        {
            return (((Color)value).ToArgb()).ToString();
        }

        public override object Deserialize(Type type, string s, DeserializationOptions options)
        {
            if (type == null)
                throw new ArgumentNullException("type");
            if (!this.CanHandle(type))
            {
                if (options.ThrowIncompatibleTypeExceptions) throw new AutoSerializerException(String.Format("This handler cannot deserialize type \"{0}\"", type.AssemblyQualifiedName));
                return null;
            }
            // Empty text gives null for a nullable target. Otherwise it gives the default Color,
            // with all channels zero.
            if (String.IsNullOrEmpty(s))
            {
                if (Nullable.GetUnderlyingType(type) != null)
                    return null;
                else
                    return new Color();
            }

            Int32 argb = 0;
            // Text that does not parse as an integer yields the all-zero default Color instead of
            // an error.
            if (MyExtensions.Int_TryParse(s, out argb)) return new Color().SetFromArgb(argb);
            else return new Color();
        }
    }
}
