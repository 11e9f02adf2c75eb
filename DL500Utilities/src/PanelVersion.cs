/*
 * Checks a panel version string of the form purpose, underscore, then three dot-separated numeric
 * fields, and stores it unchanged. Each property re-runs its own regular expression against the
 * stored string on every read and takes group 1 of the match, so nothing is cached. Numeric fields
 * written as "***" come back as null rather than a number.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace DL500.Utilities
{
    /// <summary>Handles string representation for panel version value.</summary>
    public class PanelVersion
    {
        #region Fields
        /// <summary>
        /// Set once by the constructor after validation and never changed; ToString returns it as
        /// given.
        /// </summary>
        private string version;
        #endregion

        /// <summary>Create PanelVersion instance from version string.</summary>
        /// <param name="version">Version string.</param>
        public PanelVersion(string version)
        {
            if (version == null)
            {
                throw new ArgumentNullException("version", "Missing version argument.");
            }
            // Purpose is one or more characters with no underscore; database and protocol need
            // exactly three digits and variant exactly four, but any of the three may instead be
            // "***" (three stars, even for variant).
            if (!Regex.IsMatch(version, @"^([^_]+)_((\d\d\d)|(\*\*\*))\.((\d\d\d)|(\*\*\*))\.((\d\d\d\d)|(\*\*\*))$", RegexOptions.CultureInvariant| RegexOptions.Multiline))
            {
                throw new ArgumentOutOfRangeException("version", version, "Incorrect version string");
            }
            this.version = version;
        }

        #region Properties
        /// <summary>Gets panel purpose.</summary>
        public string Purpose
        {
            get { return ExtractPart(@"^([^_]+)_"); }
        }

        /// <summary>Gets panel database version.</summary>
        public int? Database
        {
            get { return ExtractIntegerPart(@"_((\d\d\d)|(\*\*\*))\."); }
        }

        /// <summary>Gets panel protocol version.</summary>
        public int? Protocol
        {
            get { return ExtractIntegerPart(@"\.((\d\d\d)|(\*\*\*))\."); }
        }

        /// <summary>Gets panel variant code.</summary>
        public int? Variant
        {
            get { return ExtractIntegerPart(@"\.((\d\d\d\d)|(\*\*\*))$"); }
        }
        #endregion

        /// <summary>Returns string representation of this instance.</summary>
        /// <returns>String representation of this instance.</returns>
        public override string ToString()
        {
            return version;
        }

        #region private
        /// <summary>
        /// For "ABC_012.034.0005", Database gives 12, Protocol 34 and Variant 5, with leading zeros
        /// dropped by the parse.
        /// </summary>
        private int? ExtractIntegerPart(string regex)
        {
            string part = ExtractPart(regex);
            // The constructor allows only digits or "***" in these groups, so a leading star means
            // the whole field is the wildcard.
            if (part[0] == '*')
            {
                return null;
            }
            return Int32.Parse(part, NumberStyles.Integer, CultureInfo.InvariantCulture);
        }

        private string ExtractPart(string regex)
        {
            Match match = Regex.Match(version, regex, RegexOptions.CultureInvariant | RegexOptions.Multiline);
            return match.Groups[1].Value;
        }
        #endregion
    }
}
