/*
 * Holds the identity and version of a product as read-only values set once by the constructor, and
 * formats them into display strings. The static CompareVersions orders dotted version strings part
 * by part. It pads the shorter one with zeros, compares parts numerically when both parse as
 * numbers, and in the fourth part also compares any text suffix after the digits.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace Com.SellaTo.Utils {
	// to create, heres a start
	// http://msdn.microsoft.com/en-us/library/system.diagnostics.fileversioninfo.aspx

	[Serializable]
	public class VersionInfo {
		[SimpleEqualsAndHashcode]
		public string CompanyName { get; private set; }

		[SimpleEqualsAndHashcode]
		public string ProductName { get; private set; }

		[SimpleEqualsAndHashcode]
		public int VersionMajor {
			get;
			private set;
		}

		[SimpleEqualsAndHashcode]
		public int VersionMinor {
			get;
			private set;
		}

		[SimpleEqualsAndHashcode]
		public int VersionPatch {
			get;
			private set;
		}

		[SimpleEqualsAndHashcode]
		public int VersionBuild {
			get;
			private set;
		}

		[SimpleEqualsAndHashcode]
		public string VersionModifier {
			get;
			private set;
		}

		[SimpleEqualsAndHashcode]
		public DateTime VersionDate {
			get;
			private set;
		}

		public VersionInfo(string companyName, string productName, int versionMajor, int versionMinor, int versionPatch, int versionBuild, string versionModifier, DateTime versionDate) {
			CompanyName = companyName;
			ProductName = productName;
			VersionMajor = versionMajor;
			VersionMinor = versionMinor;
			VersionPatch = versionPatch;
			VersionBuild = versionBuild;
			VersionModifier = versionModifier;
			VersionDate = versionDate;
		}

		/// <summary>
		/// Major version only: company, product and "v1" for version 1.2.3.4.
		/// </summary>
		public string ProductId {
			get {
				return String.Format("{0} {1} v{2}", CompanyName, ProductName, VersionMajor.ToString());
			}
		}

		public string FullProductId {
			get {
				// The date is formatted with the invariant culture, so it reads as "(MM/dd/yyyy)"
				// on any device.
				return String.Format("{0} {1} v{2} {3}", CompanyName, ProductName, VersionString, VersionDate.ToString("(MM/dd/yyyy)", System.Globalization.CultureInfo.InvariantCulture));
			}
		}

		public string VersionMajorMinor {
			get {
				return String.Format("{0}.{1}", VersionMajor, VersionMinor);
			}
		}

		public string VersionString {
			get {
				return String.Format("{0}.{1}.{2}.{3}{4}",
					VersionMajor, VersionMinor, VersionPatch, VersionBuild,
					(!String.IsNullOrEmpty(VersionModifier) ? " " + VersionModifier : String.Empty));
			}
		}

		public override string ToString() {
			return String.Format("{0} v{1}",
				ProductName, VersionString);
		}

		/// <summary>
		/// Returns 0 when equal, negative when ver1 is lower and positive when it is higher. "1.2"
		/// and "1.2.0" compare equal because of the padding.
		/// </summary>
		public static int CompareVersions(string ver1, string ver2) {
			// ordered from left to right in
			// Major.Minor.Patch.Build

			// returns 0 if same, negative if ver1 less than ver2, positive if ver1 more than ver2

			ver1.ThrowIfNull("ver1");
			ver2.ThrowIfNull("ver2");

			// An identical string needs no parsing.
			if (ver1 == ver2) {
				return 0;
			}

			var ss1 = new List<string>(ver1.Split('.'));
			var ss2 = new List<string>(ver2.Split('.'));

			// The larger part count; the shorter version is padded with "0", so "1.2" compares as
			// "1.2.0".
			var partCount = Math.Max(ss1.Count, ss2.Count);

			while (ss1.Count < partCount) {
				ss1.Add("0");
			}

			while (ss2.Count < partCount) {
				ss2.Add("0");
			}

			for (var i = 0; i < partCount; ++i) {
				var str1 = ss1[i];
				var str2 = ss2[i];
				// A culture-sensitive string comparison comes first. Only parts whose text differs
				// are parsed, so "01" and "1" end up equal after parsing.
				var result = str1.CompareTo(str2);

				if (result != 0) {
					string suffix1 = null;
					string suffix2 = null;
					var num1 = str1;
					var num2 = str2;


					// Only the fourth part, the build, may carry a text suffix. For "4beta" the
					// number is "4" and the suffix is "beta".
					if (i == 3) {
						var io = IndexOfFirstNonDigit(str1);

						if (io != -1) {
							suffix1 = str1.Substring(io).Trim();
							num1 = str1.Substring(0, io);
						}

						io = IndexOfFirstNonDigit(str2);

						if (io != -1) {
							suffix2 = str2.Substring(io).Trim();
							num2 = str2.Substring(0, io);
						}
					}

					var n1 = 0;
					var n2 = 0;

					// If either part does not parse, the string comparison result stands; for "a"
					// against "b" the text order decides.
					if (Int32.TryParse(num1, out n1) && Int32.TryParse(num2, out n2)) {
						result = n1.CompareTo(n2);
					}

					if (i == 3 && result == 0) {
						if (suffix1 != null || suffix2 != null) {
							result = String.Compare(suffix1, suffix2);
						}
					}

					if (result != 0) {
						return result;
					}
				}
			}

			return 0;
		}

		/// <summary>
		/// Returns the index of the first character outside '0' to '9', or -1 when every character
		/// is a digit; for "12rc" it returns 2.
		/// </summary>
		static int IndexOfFirstNonDigit(IEnumerable<char> s) {
			int i = 0;

			foreach (var item in s) {
				if (item < '0' || item > '9') {
					return i;
				}

				++i;
			}

			return -1;
		}
	}
}
