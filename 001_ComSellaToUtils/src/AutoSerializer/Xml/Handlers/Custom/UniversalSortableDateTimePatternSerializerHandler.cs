/*
 * Stores DateTime as text in the invariant culture's universal sortable pattern, yyyy'-'MM'-'dd
 * HH':'mm':'ss'Z'. It overrides only the string conversion and type checks of
 * StringSerializerHandler.
 */
using System;
using Com.SellaTo.Utils.AutoSerializer.Xml.Handlers.Primitives;
using System.Globalization;

namespace Com.SellaTo.Utils.AutoSerializer.Xml.Handlers.Custom
{
    public class UniversalSortableDateTimePatternSerializerHandler : StringSerializerHandler
    {
        public override bool IsHandledClassDefault
        {
            get
            {
                return false;
            }
        }

        public override Type[] HandledClasses
        {
            get
            {
                return new Type[] { typeof(DateTime) };
            }
        }

        public override string Serialize(object value)
        {
            // The Z is a literal in the pattern, so the clock value is written as is, without
            // time-zone conversion. Anything below whole seconds is dropped.
            return ((DateTime)value).ToString(CultureInfo.InvariantCulture.DateTimeFormat.UniversalSortableDateTimePattern);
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
            // Empty text gives null for a nullable target and DateTime.MinValue otherwise.
            if (String.IsNullOrEmpty(s))
            {
                if (Nullable.GetUnderlyingType(type) != null)
                    return null;
                else
                    return new DateTime();
            }

            // ParseExact throws FormatException for text that does not follow this exact pattern.
            return DateTime.ParseExact(s, CultureInfo.InvariantCulture.DateTimeFormat.UniversalSortableDateTimePattern, CultureInfo.InvariantCulture);
        }
    }
}
