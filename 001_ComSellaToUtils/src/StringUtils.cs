/*
 * Static text helpers for formatting collections, building random or repeated strings, regex
 * filtering and checking, occurrence searches, truncation, field validation, character removal and
 * encoding. Most take the text as an argument and return a new string; the RemoveInvalid methods
 * instead overwrite their ref argument. Several helpers put caller text straight inside a regex
 * character class, so those arguments follow class syntax such as "A-Za-z0-9". ValidateString
 * builds on MatchesFilter and MatchesExactly, and GetOccurrenceIndex builds on OccurrencesOf.
 */
using System;
using System.Collections;
using System.Text;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Com.SellaTo.Utils {

	internal class StringUtils {

		/// <summary>
		/// The private constructor keeps the class from being instantiated; every method is static.
		/// </summary>
		private StringUtils() {
		}

		/// <summary>
		/// Example: a list of 1, null and "x" gives "[1, null, x]"; a null list gives the text
		/// "null".
		/// </summary>
		public static string ListToString(IList list) {
			if (list == null) {
				return "null";
			}
			StringBuilder result = new StringBuilder();
			result.Append('[');
			for (int i = 0; i < list.Count; i++) {
				if (i != 0) {
					result.Append(", ");
				}
				result.Append(list[i] != null ? list[i].ToString() : "null");
			}
			result.Append(']');
			return result.ToString();
		}

		/// <summary>
		/// Entries appear as key=value in the dictionary's own enumeration order, separated by ",
		/// ".
		/// </summary>
		public static string IDictionaryToString(IDictionary d) {
			if (d == null) {
				return "null";
			}
			StringBuilder result = new StringBuilder();
			result.Append('[');
			int i = 0;
			foreach (DictionaryEntry de in d) {
				if (i != 0) {
					result.Append(", ");
				}
				i++;
				result.Append(String.Format("{0}={1}", de.Key.ToString(), de.Value.ToString()));
			}
			result.Append(']');
			return result.ToString();
		}

		public static string RandomAlphaNumericString(int length) {
			return StringUtils.RandomString(
				"ABCDEFGHIJKLMNOPQRSTUVWXYZ" +
				"0123456789" +
				"abcdefghijklmnopqrstuvwxyz", length);
		}

		/// <summary>
		/// Each character is picked independently from charlist, so characters can repeat; a length
		/// of zero gives an empty string.
		/// </summary>
		public static string RandomString(string charlist, int length) {
			StringBuilder result = new StringBuilder(length);
			Random r = new Random();
			for (int i = 0; i < length; i++) {
				result.Append(charlist[r.Next(charlist.Length)].ToString());
			}
			return result.ToString();
		}

		public static string RepeatString(string repeat, int count) {
			StringBuilder result = new StringBuilder();
			for (int i = 0; i < count; i++) {
				result.Append(repeat);
			}
			return result.ToString();
		}

		/// <summary>
		/// A pattern is valid when the Regex constructor accepts it; any exception, including one
		/// for null, gives false.
		/// </summary>
		public static bool IsValidRegex(string regex) {
			try {
				new Regex(regex);
				return true;
			} catch {
				return false;
			}
		}

		/// <summary>
		/// validChars is the body of a regex character class, and the anchors plus * require the
		/// whole text to match, so empty text passes.
		/// </summary>
		public static bool MatchesFilter(string validChars, string test) {
			string pattern = String.Format(@"^[{0}]*$", validChars);
			Match match = Regex.Match(test, pattern);
			return match.Success;
		}

		public static string RemoveNonMatchingCharacters(string matchChars, string test) {
			string pattern = String.Format(@"[{0}]", matchChars);
			StringBuilder result = new StringBuilder();
			for (int i = 0; i < test.Length; i++) {
				// Each character is tested on its own against the class, keeping the characters
				// that belong to it in their original order.
				Match match = Regex.Match(test[i].ToString(), pattern);
				if (match.Success) {
					result.Append(test[i]);
				}
			}
			return result.ToString();
		}

		public static bool MatchesExactly(string regex, string test) {
			if (test == null) {
				return false;
			}
			Match match = Regex.Match(test, regex);
			// Both checks are needed: a failed match has an empty Value, whose length equals that
			// of empty text.
			return match.Value.Length == test.Length && match.Success;
		}

		public static bool Contains(string regex, string test) {
			Match match = Regex.Match(test, regex);
			return match.Success;
		}

		public static string GetFirstMatch(string input, string regex) {
			return GetFirstMatch(input, regex, RegexOptions.None);
		}

		public static string GetFirstMatch(string input, string regex, RegexOptions options) {
			Match match = Regex.Match(input, regex, options);
			// When the pattern has a capture group that matched, its text is returned; otherwise
			// the whole match is returned, and null when nothing matches.
			if (match.Success) {
				if (match.Groups.Count >= 2 && match.Groups[1].Success) {
					return match.Groups[1].Value;
				} else if (match.Groups[0].Success) {
					return match.Groups[0].Value;
				}
			}
			return null;
		}

		public static bool NotNullOrEmptyOrBlank(string s) {
			return s != null && s.Trim().Length > 0;
		}

		public static string FilterCharacters(string filterChars, string text) {
			// Keeps only characters found in filterChars; j is stepped back after a removal so the
			// character that slid into index j is checked too, e.g. filter "0123456789" on "a1b2"
			// gives "12".
			for (int j = 0; j < text.Length; j++) {
				if (filterChars.IndexOf(text[j]) == -1) {
					text = text.Remove(j, 1);
					j--;
				}
			}
			return text;
		}

		public static int CountCharacters(string countChars, string test) {
			if (String.IsNullOrEmpty(test)) {
				return 0;
			}
			string pattern = String.Format(@"[{0}]", countChars);
			return Regex.Matches(test, pattern).Count;
		}

		public static string GetDllVersion(System.Reflection.Assembly a) {
			string start = "Version=";
			// Reads the text after "Version=" in the assembly's full name up to the next comma and
			// drops its last dotted part, so a four-part version becomes its first three parts.
			int index = a.FullName.IndexOf(start) + start.Length;
			int end = a.FullName.IndexOf(",", index);
			string rawstr = a.FullName.Substring(index, end - index);
			int lastDotIndex = rawstr.LastIndexOf(".");
			return rawstr.Substring(0, lastDotIndex);
		}

		public static bool NotNullOrEmpty(string val) {
			return val != null && val.Length > 0;
		}

		/// <summary>
		/// Finds which occurrence of the search text in the whole text starts at the specified
		/// search index.
		/// 
		/// Example:  wholeText is "Hello Hello Hello Hello.", searchText is "Hello", and
		/// searchIndex is 12.  This method finds that this is the 3rd occurrence of "Hello" and
		/// returns 2.
		/// </summary>
		/// <param name="wholeText">The whole text, in which to find searchText</param>
		/// <param name="searchText">The text to search for in the whole text.</param>
		/// <param name="searchIndex">The character index of which occurrence to find.</param>
		/// <returns>The 0-based occurrence index of the searchText in the wholeText that starts at
		/// the specified searchIndex, or -1 if none starts there.</returns>
		public static int GetOccurrenceIndex(string wholeText, string searchText, int searchIndex) {
			// Because OccurrencesOf skips past each match, only non-overlapping starts count: in
			// "aaaa" with "aa", index 2 gives 1 and index 1 gives -1.
			int[] occurrences = OccurrencesOf(wholeText, searchText);
			for (int i = 0; i < occurrences.Length; i++) {
				if (occurrences[i] == searchIndex) {
					return i;
				}
			}
			return -1;
		}

		/// <summary>
		/// Generates a list of the character indexes where the specified searchText is found in the
		/// whole text.
		/// </summary>
		/// <param name="wholeText">The whole text, in which to find searchText</param>
		/// <param name="searchText">The text to search for in the whole text.</param>
		/// <returns>An array of character indexes where the searchText is found in the wholeText.
		/// </returns>
		public static int[] OccurrencesOf(string wholeText, string searchText) {
			int index = 0;
			List<int> lst = new List<int>();
			// Example: "abab" with "ab" finds 0, moves to 2, finds 2, moves to 4 and stops at the
			// text's end, giving [0, 2].
			while ((index = wholeText.IndexOf(searchText, index)) != -1) {
				lst.Add(index);
				// An empty search text is found at every index, so the search still moves on.
				index += Math.Max(searchText.Length, 1);
				if (index >= wholeText.Length) {
					break;
				}
			}
			return lst.ToArray();
		}

		/// <summary>
		/// Truncates a string to the specified length, replacing new lines and tabs with spaces
		/// if it is too long, and adding ellipses at the end of it, if necessary.
		/// </summary>
		/// <param name="str">The string to truncate.</param>
		/// <param name="length">The length of the string.</param>
		/// <returns>The abbreviated/truncated string.</returns>
		public static string Abbv(string str, int length) {
			if (str == null) {
				return "";
			}
			if (str.Length <= length) {
				return str;
			}
			// Line breaks are only flattened for text that was too long, and this can shorten it,
			// so the length is checked again; e.g. a four-character "a", CR, LF, "b" with length 3
			// becomes "a b" and gets no ellipsis.
			str = str.Replace("\r", "").Replace("\n", " ").Replace("\t", " ");
			if (str.Length > length) {
				str = str.Substring(0, length - 3) + "...";
			}
			return str;
		}

		public static string RemoveDuplicatesAndTrimWhitespace(string str) {
			if (str == null) {
				return null;
			}
			str = str.Trim();
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < str.Length; i++) {
				char c = str[i];
				// Keeps a character only at its first position in the trimmed text and drops all
				// spaces, tabs and line breaks, so "ab a b c" gives "abc".
				if (c != ' ' && c != '\t' && c != '\r' && c != '\n' && str.IndexOf(c) == i) {
					sb.Append(c);
				}
			}
			return sb.ToString();
		}

		public static int IndexOfNextNonMatching(string s1, int startIdx, string nonMatchChars) {
			if (s1 == null) {
				throw new ArgumentNullException("s1");
			}
			// startIdx must point inside s1; the result is the first index from there whose
			// character is not in nonMatchChars, or -1.
			if (startIdx < 0 || startIdx >= s1.Length) {
				throw new ArgumentOutOfRangeException("startIdx");
			}
			if (string.IsNullOrEmpty(nonMatchChars)) {
				throw new ArgumentNullException("nonMatchChars");
			}
			for (int i = startIdx; i < s1.Length; i++) {
				if (nonMatchChars.IndexOf(s1[i]) == -1) {
					return i;
				}
			}
			return -1;
		}

		/// <summary>
		/// Each value names both a check to request and the failure code returned when that check
		/// fails.
		/// </summary>
		public enum STRING_VALIDATION {
			NOT_EMPTY, NO_SPACES, ALPHANUMERIC, BEGIN_ALPHA, POSITIVE_INTEGER, INTEGER, DECIMAL, NOT_ZERO
		}

		/// <summary>
		/// Returns the failed checks in the order requested, with repeats kept; a null field is
		/// checked as empty text.
		/// </summary>
		public static STRING_VALIDATION[] ValidateString(string fieldText, params STRING_VALIDATION[] validations) {
			List<STRING_VALIDATION> lst = new List<STRING_VALIDATION>();
			if (fieldText == null) {
				fieldText = "";
			}
			foreach (STRING_VALIDATION sv in validations) {
				switch (sv) {
					case STRING_VALIDATION.NOT_EMPTY:
						if (fieldText.Length == 0) {
							lst.Add(STRING_VALIDATION.NOT_EMPTY);
						}
						break;
					case STRING_VALIDATION.NO_SPACES:
						if (fieldText.IndexOf(" ") != -1) {
							lst.Add(STRING_VALIDATION.NO_SPACES);
						}
						break;
					case STRING_VALIDATION.ALPHANUMERIC:
						if (!StringUtils.MatchesFilter("A-Za-z0-9_ ", fieldText)) {
							lst.Add(STRING_VALIDATION.ALPHANUMERIC);
						}
						break;
					case STRING_VALIDATION.BEGIN_ALPHA:
						if (!StringUtils.MatchesFilter("A-Za-z", fieldText.Substring(0, 1))) {
							lst.Add(STRING_VALIDATION.BEGIN_ALPHA);
						}
						break;
					case STRING_VALIDATION.POSITIVE_INTEGER:
						// The numeric patterns allow empty text, so pair them with NOT_EMPTY to
						// require a value; "+" alone also passes POSITIVE_INTEGER and INTEGER.
						if (!StringUtils.MatchesExactly(@"^\+?[0-9]*$", fieldText)) {
							lst.Add(STRING_VALIDATION.POSITIVE_INTEGER);
						}
						break;
					case STRING_VALIDATION.INTEGER:
						if (!StringUtils.MatchesExactly(@"^[\+-]?[0-9]*$", fieldText)) {
							lst.Add(STRING_VALIDATION.INTEGER);
						}
						break;
					case STRING_VALIDATION.DECIMAL:
						if (!StringUtils.MatchesExactly(@"^[\+-]?([0-9]+\.?[0-9]*|\.[0-9]+)?$", fieldText)) {
							lst.Add(STRING_VALIDATION.DECIMAL);
						}
						break;
					case STRING_VALIDATION.NOT_ZERO:
						if (fieldText == "0") {
							lst.Add(STRING_VALIDATION.NOT_ZERO);
						}
						break;
				}
			}
			STRING_VALIDATION[] theReturn = new STRING_VALIDATION[lst.Count];
			{
				for (int i = 0; i < theReturn.Length; i++) {
					theReturn[i] = lst[i];
				}
				return theReturn;
			}
		}

		public static string RemoveAdjacentDuplicateCharacters(string text, char characterToRemove) {
			char[] chars = text.ToCharArray();
			StringBuilder sb = new StringBuilder();
			int i = 0;
			while (i < chars.Length) {
				sb.Append(chars[i].ToString());
				// On a run of characterToRemove, one copy is kept and the scan jumps to the next
				// different character, so "a--b" gives "a-b"; a run at the end keeps one copy and
				// stops.
				if (chars[i].CompareTo(characterToRemove) == 0) {
					int aftCharLoc = -1;
					for (int j = i + 1; j < chars.Length; j++) {
						if (chars[j].CompareTo(characterToRemove) != 0) {
							aftCharLoc = j;
							break;
						}
					}
					// The first non-matching character location.
					if (aftCharLoc != -1) {
						sb.Append(chars[aftCharLoc].ToString());
						i = aftCharLoc + 1;
					} else {
						break;
					}
				} else {
					i++;
				}
			}
			return sb.ToString();
		}

		public static string RemoveCharacter(string text, char characterToRemove) {
			char[] chars = text.ToCharArray();
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < chars.Length; i++) {
				if (chars[i].CompareTo(characterToRemove) != 0) {
					sb.Append(chars[i].ToString());
				}
			}
			return sb.ToString();
		}
		
		public static string RemoveCharacters(string text, char[] charactersToRemove) {
			char[] chars = text.ToCharArray();
			StringBuilder sb = new StringBuilder();
			bool shouldAppend = true;
			for (int i = 0; i < chars.Length; i++) {
				shouldAppend = true;
				for (int j = 0; j < charactersToRemove.Length; j++) {
					if (chars[i].CompareTo(charactersToRemove[j]) == 0) {
						shouldAppend = false;
						break;
					}
				}
				if (shouldAppend) {
					sb.Append(chars[i].ToString());
				}
			}
			return sb.ToString();
		}

		/// <summary>
		/// returnCodes must have two slots: [0] gets the test length minus the reference length,
		/// and [1] gets the last index of the shared prefix, or -1 if the first characters differ.
		/// Example: "abcd" against "abxde" returns false with [1, 1].
		/// </summary>
		public static bool CompareStrings(string referenceString, string testString, ref int[] returnCodes) {
			if (returnCodes.Length != 2) {
				throw new ArgumentException("Incorrect array length", "returnCodes");
			}
			bool isMatching = true;
			int lengthDifference = 0;
			int longestCommonStringEndPoint = -1;
			char[] reference = referenceString.ToCharArray();
			char[] test = testString.ToCharArray();
			int checkLength = 0;
			if (referenceString.Length < testString.Length) {
				checkLength = referenceString.Length;
			} else {
				checkLength = testString.Length;
			}
			for (int i = 0; i < checkLength; i++) {
				if (reference[i].Equals(test[i])) {
					longestCommonStringEndPoint = i;
				} else {
					isMatching = false;
					// Break out of the loop
					break;
				}
			}
			lengthDifference = testString.Length - referenceString.Length;
			if (lengthDifference != 0) {
				isMatching = false;
			}
			returnCodes[0] = lengthDifference;
			returnCodes[1] = longestCommonStringEndPoint;
			return isMatching;
		}

		public static void RemoveInvalidXmlChars(ref string source) {
			// Every control character below 32 except tab, line feed and carriage return.
			int[] invalidXmlCharCodes = { 0, 1, 2, 3, 4, 5, 6, 7, 8, 11, 12, 14, 15, 16, 17, 18, 19, 20, 21, 22, 23, 24, 25, 26, 27, 28, 29, 30, 31 };
			// One Replace pass per code removes every copy of that character; the cleaned text is
			// written back through source.
			foreach (var illegalChar in invalidXmlCharCodes) {
				string invalidStr = new string((char)illegalChar, 1);
				source = source.Replace(invalidStr, "");
			}
		}

		/// <summary>
		/// Removes invalid characters for a directory name from a source string
		/// </summary>
		/// <param name="source">The source string which may contain invalid characters</param>
		public static void RemoveInvalidDirectoryNameChars(ref string source) {
			// Spaces are removed along with path separators and the colon, wildcard, quote,
			// angle-bracket and pipe characters.
			source = source.Replace(" ", "");
			source = source.Replace("/", "");
			source = source.Replace("\\", "");
			source = source.Replace(":", "");
			source = source.Replace("*", "");
			source = source.Replace("?", "");
			source = source.Replace("\"", "");
			source = source.Replace("<", "");
			source = source.Replace(">", "");
			source = source.Replace("|", "");
		}

		public static string GetShortString(string s, int len) {
			if (s == null) {
				return null;
			}
			if (s.Length <= len) {
				return s;
			}
			// Works like Abbv, but line breaks are kept and null stays null; a cut result is len
			// characters long including the "...".
			return s.Substring(0, len - 3) + "...";
		}

		/// <summary>
		/// Wraps by looking back from each wrap point up to len/2 characters for a space, which
		/// becomes a newline; if none is found, a newline is inserted at the wrap point. Example:
		/// "hello world foo" with len 8 turns the spaces at 5 and 11 into newlines.
		/// </summary>
		public static string WordWrap(string s, int len) {
			int wrapIdx = len;
			while (wrapIdx < s.Length) {
				int count = 0;
				while (s[wrapIdx - count] != ' ' && count < len / 2) {
					count++;
				}
				if (count >= len / 2) {
					s = s.Insert(wrapIdx, "\n");
				} else {
					s = s.Remove(wrapIdx - count, 1);
					s = s.Insert(wrapIdx - count, "\n");
				}
				wrapIdx = wrapIdx - count + len;
			}
			return s;
		}

		public static string HtmlEncode(string text) {
			// The HTML-encoded text is written as % plus the uppercase hex code of each character,
			// without zero padding, so "<" becomes "&lt;" and then "%26%6C%74%3B".
			char[] chars = System.Net.HttpUtility.HtmlEncode(text).ToCharArray();
			StringBuilder result = new StringBuilder(text.Length + (int)(text.Length * 0.1));
			foreach (char c in chars) {
				int value = Convert.ToInt32(c);
				result.AppendFormat("%{0:X}", value);
			}
			return result.ToString();
		}
	}
}
