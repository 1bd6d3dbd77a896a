/*
 * Converts TimeSpan values to and from text as a decimal tick count, so no precision is lost.
 */
using System;
using System.Xml;
using Com.SellaTo.Utils.AutoSerializer.Xml.Handlers;
using Com.SellaTo.Utils.AutoSerializer.Xml.Handlers.Primitives;
using Com.SellaTo.Utils;

namespace Com.SellaTo.Utils.AutoSerializer.Xml.Handlers.Primitives
{
	public class TimeSpanSerializerHandler : DateTimeSerializerHandler
	{
		public override Type[] HandledClasses {
			get { return
				new Type[] {
					typeof(TimeSpan)
				};
			}
		}

		public override string Serialize(object value) {
			if (value == null) { return null; }
			// One second serializes as 10000000, since a tick is 100 nanoseconds.
			return ((TimeSpan) value).Ticks.ToString();
		}

		public override object Deserialize(Type type, string s, DeserializationOptions options) {
			if (type == null) { throw new ArgumentNullException("type"); }

			// Unsupported types either throw or yield null, depending on the options.
			if (!CanHandle(type)) {
				if (options.ThrowIncompatibleTypeExceptions) {
					throw new AutoSerializerException(
						String.Format("This handler cannot deserialize type \"{0}\"",
							type.AssemblyQualifiedName
						)
					);
				} else {
					return null;
				}
			}

			long resultLong = 0;
			if (MyExtensions.Long_TryParse(s, out resultLong)) {
				return new TimeSpan(resultLong);
			}

			// Text that cannot be parsed yields a zero TimeSpan rather than an error.
			return default(TimeSpan);
		}
	}
}
