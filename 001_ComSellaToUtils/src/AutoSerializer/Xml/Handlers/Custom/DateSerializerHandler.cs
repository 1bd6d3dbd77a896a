using System;
using System.Xml;
using System.Reflection;
using Com.SellaTo.Utils.AutoSerializer.Xml.Handlers.Primitives;

namespace Com.SellaTo.Utils.AutoSerializer.Xml.Handlers.Custom {
	/// <summary>
	/// DateSerializerHandler serializes only the date part of a DateTime; any time information
	/// is dropped.
	/// </summary>
	public class DateSerializerHandler : StringSerializerHandler {
		public const string DATE_FORMAT = "yyyy-MM-dd";

		public override bool IsHandledClassDefault {
			get {
				return false;
			}
		}

		public override Type[] HandledClasses {
			get {
				return new Type[] { typeof(DateTime) };
			}
		}

		public override string Serialize(object value) {
			// Only the date part is written, in a fixed format and the invariant calendar that
			// ParseExact below reads back.
			return ((DateTime)value).ToString(DATE_FORMAT, System.Globalization.CultureInfo.InvariantCulture);
		}

		public override object Deserialize(Type type, string s, DeserializationOptions options) {
			if (type == null) {
				throw new ArgumentNullException("type");
			}
			if (!this.CanHandle(type)) {
				if (options.ThrowIncompatibleTypeExceptions) {
					throw new AutoSerializerException(
						String.Format("This handler cannot deserialize type \"{0}\"",
						type.AssemblyQualifiedName));
				} else {
					return null;
				}
			}
			// Empty text gives DateTime.MinValue, or null for a nullable type.
			if (String.IsNullOrEmpty(s)) {
				// See if the destination is nullable/supports nulls
				if (Nullable.GetUnderlyingType(type) != null) {
					return null;
				}
				return DateTime.MinValue;
			}
			// Uses the invariant culture, so the parse does not depend on the phone's regional
			// settings.
			return DateTime.ParseExact(s, DateSerializerHandler.DATE_FORMAT,
					System.Globalization.CultureInfo.InvariantCulture);
		}
	}
}
