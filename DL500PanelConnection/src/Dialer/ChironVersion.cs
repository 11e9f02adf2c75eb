/*
 * Parses a dialer firmware string into a model name and a Version. The constructor rejects null
 * and any string the pattern does not match, so the properties read match groups without checks.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace DL500.Panel.Connection.Dialer {
	/// <summary>
	/// Represents a firmware version of a Chiron dialer.
	/// </summary>
	internal class ChironVersion {
		/// <summary>
		/// Represents a version object corresponding to the firmware version.
		/// </summary>
		internal Version Version {
			get {
				// NumberStyles.None accepts only digits, which the pattern already guarantees.
				var major = int.Parse(match.Groups[2].Value, NumberStyles.None, CultureInfo.InvariantCulture);
				var minor = int.Parse(match.Groups[3].Value, NumberStyles.None, CultureInfo.InvariantCulture);
				var revision = GetRevisionNumber();
				if (revision < 0)
					return new Version(major, minor);
				return new Version(major, minor, 0, revision);
			}
		}

		internal string Model { get { return match.Groups[1].Value; } }

		public override string ToString() {
			return match.Value;
		}

		private int GetRevisionNumber() {
			string revChar = match.Groups[4].Value;
			if (revChar.Length == 0)
				return -1;
			// 'B' gives 2, so "7420 V1.2B" yields model 7420 and Version 1.2.0.2. With no letter
			// the revision is -1 and the Version is 1.2.
			return revChar[0] - 'A' + 1;
		}

		private readonly Match match;
		private static readonly Regex matchVersion =
			new Regex(@"^([^.]+)[ .][V|v](\d+)\.(\d+)([A-Za-z]?)\s*$", RegexOptions.Singleline | RegexOptions.CultureInvariant);

		internal ChironVersion(string version) {
			if (version == null)
				throw new ArgumentNullException("version"); 
			match = matchVersion.Match(version);
			if (!match.Success)
				throw new ArgumentOutOfRangeException("version", version, "Incorrect version string");
		}
	}
}
