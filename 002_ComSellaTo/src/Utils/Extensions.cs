/*
 * Static extension helpers used across the code. They cover argument null checks, case-insensitive
 * string tests, parsing that falls back to a default, picking random items, counting that stops
 * early, and replacing or removing list items in place. The methods are independent except that
 * many start with ThrowIfNull and the Random overloads share one generator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Com.SellaTo.Utils;




namespace Com.SellaTo.Utils {
	public static class Extensions {
		public static void ThrowIfNull(this object self, string objName) {
			if (self == null) {
				throw new ArgumentNullException(objName);
			}
		}

		/// <summary>
		/// Null input returns default. Otherwise the result of Clone is cast back to TCloneable,
		/// which throws InvalidCastException if Clone returns another type.
		/// </summary>
		public static TCloneable Clone2<TCloneable>(this TCloneable self) where TCloneable : ICloneable {
			if (ReferenceEquals(self, default(TCloneable))) {
				return default(TCloneable);
			}

			return (TCloneable) self.Clone();
		}

		public static string ToStringOr(this object self, string nullStr) {
			if (self != null) {
				return self.ToString();
			}

			return nullStr;
		}

		public static void ThrowIfNullOrEmpty(this string self, string objName) {
			if (String.IsNullOrEmpty(self)) {
				throw new ArgumentNullException(objName);
			}
		}

		/// <summary>
		/// True for null, "" and whitespace-only strings such as "  ".
		/// </summary>
		public static bool IsNullOrEmptyOrBlank(this string self) {
			return String.IsNullOrEmpty(self) || String.IsNullOrEmpty(self.Trim());
		}

		public static string FormatWith(this string self, params object[] args) {
			self.ThrowIfNull("self");

			return String.Format(self, args);
		}

		/// <summary>
		/// Both sides are trimmed and upper-cased, so " abc" equals "ABC ". Two nulls are equal;
		/// one null is not.
		/// </summary>
		public static bool EqualsInsensitive(this string self, string compare) {
			if (self == null && compare == null) {
				return true;
			}

			if (self == null || compare == null) {
				return false;
			}

			return self.Trim().ToUpper().Equals(compare.Trim().ToUpper());
		}

		/// <summary>
		/// A null or empty prefix always matches. Unlike EqualsInsensitive, nothing is trimmed.
		/// </summary>
		public static bool StartsWithInsensitive(this string self, string compare) {
			self.ThrowIfNull("self");

			if (String.IsNullOrEmpty(compare)) {
				return true;
			}

			return
				self.ToUpper().StartsWith(compare.ToUpper())
				;
		}

		public static bool ContainsInsensitive(this string self, string compare) {
			self.ThrowIfNull("self");

			if (String.IsNullOrEmpty(compare)) {
				return true;
			}

			return
				self.ToUpper().Contains(compare.ToUpper());
		}

		/// <summary>
		/// True if any item contains the text. A null item throws through the string overload's
		/// ThrowIfNull.
		/// </summary>
		public static bool ContainsInsensitive(this IEnumerable<string> self, string compare) {
			self.ThrowIfNull("self");

			foreach (var item in self) {
				if (item.ContainsInsensitive(compare)) {
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Only strings that int.Parse accepts count, so "1.5" and values beyond the int range
		/// return false.
		/// </summary>
		public static bool IsNumeric(this string self) {
			// http://stackoverflow.com/questions/894263/identify-if-a-string-is-a-number

			if (self == null) {
				return false;
			}

			try {
				int.Parse(self);
				return true;
			}
			catch (Exception) {
			}

			return false;
		}

		/// <summary>
		/// A null self throws even if the list holds null.
		/// </summary>
		public static bool In<T>(this T self, IEnumerable<T> list) {
			self.ThrowIfNull("self");

			return
				list.Contains(self);
		}

		public static bool In<T>(this T self, params T[] list) {
			self.ThrowIfNull("self");

			return
				self.In((IEnumerable<T>) list);
		}

		public static T Random<T>(this IEnumerable<T> self) {
			return self.Random(m_Random, item => true);
		}

		public static T Random<T>(this IEnumerable<T> self, Func<T, bool> until) {
			return self.Random(m_Random, until);
		}

		public static T Random<T>(this IEnumerable<T> self, Random rnd) {
			return self.Random(rnd, item => true);
		}

		/// <summary>
		/// Draws a random index and repeats until the predicate accepts the item. It loops forever
		/// if no item passes. Count and ElementAt run again on every draw, so a lazy sequence is
		/// re-enumerated each time.
		/// </summary>
		public static T Random<T>(this IEnumerable<T> self, Random rnd, Func<T, bool> until) {
			self.ThrowIfNull("self");

			if (self.Count() == 0) {
				throw new IndexOutOfRangeException();
			}

			var randomItem = default(T);

			do {
				randomItem = self.ElementAt(rnd.Next(self.Count()));
			}
			while (!until(randomItem));

			return randomItem;
		}

		public static bool IsNullOrEmpty<T>(this IEnumerable<T> items) {
			return
				items == null ||
				!items.Any();
		}

		/// <summary>
		/// Stops enumerating once numItems items are seen. With numItems 2, an endless sequence
		/// returns true after its second item.
		/// </summary>
		public static bool CountGreaterThanOrEqualTo<T>(this IEnumerable<T> items, int numItems) {
			if (numItems < 0) {
				throw new ArgumentOutOfRangeException("numItems must be >= 0");
			}

			if (numItems == 0) {
				return true;
			}

			int i = 0;

			foreach (var item in items) {
				++i;

				if (i >= numItems) {
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Stops at the first item past the limit: with numItems 3 and four items it returns false
		/// on the fourth.
		/// </summary>
		public static bool CountLessThanOrEqualTo<T>(this IEnumerable<T> items, int numItems) {
			if (numItems < 0) {
				throw new ArgumentOutOfRangeException("numItems must be >= 0");
			}

			if (
				numItems == 0 &&
				items.IsNullOrEmpty()
				) {
				return true;
			}

			int i = 0;

			foreach (var item in items) {
				++i;

				if (i > numItems) {
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// The separator goes only between items, so {1,2,3} with ", " gives "1, 2, 3". Null or
		/// empty input returns "".
		/// </summary>
		public static string Print<T>(this IEnumerable<T> items, string separator) {
			if (items.IsNullOrEmpty()) {
				return String.Empty;
			}

			var sb = new System.Text.StringBuilder();
			bool first = true;

			foreach (var item in items) {
				if (!first) {
					sb.Append(separator);
				}

				sb.Append(item);

				if (first) {
					first = false;
				}
			}

			return sb.ToString();
		}

		public static void Replace<T>(this IList<T> list, T toReplace, T replaceWith) {
			// replace one item in a list
			// if 'toReplace' is not found in list,
			// KeyNotFoundException is thrown.

			list.ThrowIfNull("list");

			// IndexOf finds the first equal item, so only that occurrence is replaced, at the same
			// index.
			var i = list.IndexOf(toReplace);

			if (i == -1) {
				throw new KeyNotFoundException();
			}

			list.RemoveAt(i);
			list.Insert(i, replaceWith);
		}

		public static void Replace<T>(this IList<T> list, Func<T, bool> selector, T replaceWith) {
			// replace one item in a list
			// this 'selector' is like an Equals based query
			// if T (or selector) is not found in list,
			// KeyNotFoundException is thrown.

			list.ThrowIfNull("list");

			var toReplace = list.Where(i => selector(i))
				.FirstOrDefault();

			// A match equal to default(T) is treated as not found. In a list of ints, a selected 0
			// throws.
			if (EqualityComparer<T>.Default.Equals(toReplace, default(T))) {
				throw new KeyNotFoundException();
			}

			var index = list.IndexOf(toReplace);

			if (index == -1) {
				throw new KeyNotFoundException();
			}

			list.RemoveAt(index);
			list.Insert(index, replaceWith);
		}

		public static bool RemoveWhere<T>(this IList<T> list, Func<T, bool> selector) {
			// remove multiple items in a list
			// this 'selector' is like an Equals based query
			// if T (or selector) is not found in list,
			// NO exception is thrown.
			// the return value is whether or not it found one or more items and called Remove() on them.

			list.ThrowIfNull("list");

			// Matches are copied with ToList before removing, so the list is not changed while it
			// is enumerated. Each Remove takes out the first equal item.
			var found = list.Where(i => selector(i))
				.ToList();

			if (!found.Any()) {
				return false;
			}

			foreach (var i in found) {
				list.Remove(i);
			}

			return true;
		}

		/// <summary>
		/// Any parse failure, such as "abc" or an out-of-range number, returns def.
		/// </summary>
		public static int IntTryParseOrDefault(this string s, int def) {
			if (s == null) {
				return def;
			}

			try {
				return int.Parse(s);
			}
			catch (Exception) {
			}

			return def;
		}

		/// <summary>
		/// double.Parse uses the current culture, so the decimal separator accepted depends on it.
		/// </summary>
		public static double DoubleTryParseOrDefault(this string s, double def) {
			if (s == null) {
				return def;
			}

			try {
				return double.Parse(s);
			}
			catch (Exception) {
			}

			return def;
		}

		/// <summary>
		/// Returns other when the two are equal.
		/// </summary>
		public static DateTime Min(this DateTime self, DateTime other) {
			if (self < other) {
				return self;
			}

			return other;
		}

		/// <summary>
		/// Not an extension method. On failure result is left unchanged and false is returned.
		/// Matching is case-sensitive, because ignoreCase is false.
		/// </summary>
		public static bool EnumTryParse<TEnum>(string enumStr, ref TEnum result)
			where TEnum : struct, IConvertible {
			// http://www.codeproject.com/KB/cs/enum.aspx
			// altered to not follow all the steps...

			if (!typeof(TEnum).IsEnum) {
				throw new ArgumentException("T must be an enumerated type");
			}

			enumStr.ThrowIfNull("enumStr");

			try {
				result = (TEnum) Enum.Parse(typeof(TEnum), enumStr, false);
				return true;
			}
			catch (Exception) {
			}

			return false;
		}

		static readonly Random m_Random = new Random();
	}
}
