/*
 * Provides thin wrappers over the framework's TryParse methods for each primitive, plus Type
 * helpers and a typed clone. Each parse wrapper returns whatever the underlying TryParse returns
 * and passes its out value through unchanged.
 */
using System;

namespace Com.SellaTo.Utils.AutoSerializer
{
    static class MyExtensions { // So we can support WP7
        public static bool Int_TryParse(this string str, out int result)
        {
            return Int32.TryParse(str, out result);
        }
        public static bool Short_TryParse(this string str, out short result)
        {
            return Int16.TryParse(str, out result);
        }
        public static bool Ushort_TryParse(this string str, out ushort result)
        {
            return UInt16.TryParse(str, out result);
        }
        public static bool Long_TryParse(this string str, out long result)
        {
            return Int64.TryParse(str, out result);
        }
        public static bool Byte_TryParse(this string str, out byte result)
        {
            return Byte.TryParse(str, out result);
        }
        public static bool Sbyte_TryParse(this string str, out sbyte result)
        {
            return SByte.TryParse(str, out result);
        }
        /// <summary>
        /// Char.TryParse succeeds only when the string is exactly one character long.
        /// </summary>
        public static bool Char_TryParse(this string str, out char result)
        {
            return Char.TryParse(str, out result);
        }
        /// <summary>
        /// Single, Double and Decimal parsing use the current culture, so the decimal separator
        /// that is accepted depends on that culture.
        /// </summary>
        public static bool Float_TryParse(this string str, out float result)
        {
            return Single.TryParse(str, out result);
        }
        public static bool Double_TryParse(this string str, out double result)
        {
            return Double.TryParse(str, out result);
        }
        public static bool Decimal_TryParse(this string str, out decimal result)
        {
            return Decimal.TryParse(str, out result);
        }
        /// <summary>
        /// This method has no this modifier, so it is called as MyExtensions.Bool_TryParse(s, out
        /// r); a null string makes Boolean.TryParse return false.
        /// </summary>
        public static bool Bool_TryParse(string str, out bool result)
        {
            return Boolean.TryParse(str, out result);
        }

        public static Type[] Type_EmptyTypes
        {
            get { return Type.EmptyTypes; }
        }

        /// <summary>
        /// The false argument makes the interface name match case-sensitively.
        /// </summary>
        internal static Type Type_GetInterface(Type type, string typeName)
        {
            return type.GetInterface(typeName, false);
        }

        /// <summary>
        /// Returns null for a null receiver instead of throwing, and casts the result of Clone back
        /// to T. For example, options.Clone2() yields a SerializationOptions.
        /// </summary>
        public static T Clone2<T>(this T self) where T : class, ICloneable
        {
            if (self == null)
            {
                return default(T);
            }
            return (T)self.Clone();
        }
    }
}
