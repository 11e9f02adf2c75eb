/*
 * TypeConverter subclasses that turn stored database-style values into editable text and back:
 * byte arrays into colon-separated hex, 32-bit integers into dotted IPv4 addresses, counts of
 * seconds or minutes into clock strings, and integer indices into names from a fixed list or an
 * enum. Most ConvertTo overrides return an empty string for DBNull before converting. The time and
 * list converters parse string input themselves and pass other types to the base class. The
 * classes share no state; only EnumConverter keeps a cached standard-values collection and a mode
 * flag set by PrepareArray.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.Net.NetworkInformation;
using DL500.Config;
using System.Windows.Forms;

namespace DL500GUI.Reflection
{
    /// <summary>
    /// Shows a byte array as colon-separated uppercase hex pairs; for example {0x00, 0x1A, 0xFF}
    /// becomes "00:1A:FF".
    /// </summary>
    class MACAddressTypeConverter : StringConverter
    {
        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
        {
            // A database null shows as an empty field instead of reaching the byte formatting.
            if (value is DBNull)
                return "";

            return ConvertByteIntoString(value as byte[]);
        }

        /// <summary>
        /// Edited text is not turned back into bytes here, because StringConverter returns string
        /// input unchanged.
        /// </summary>
        public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
        {
            return base.ConvertFrom(context, culture, value);
        }

        private String ConvertByteIntoString(Byte[] data)
        {
            StringBuilder mac = new StringBuilder();
            for (int i = 0; i < data.Length; i++)
            {
                // Every byte but the last is followed by a colon, so no separator trails the
                // result; an empty array gives an empty string.
                if (i != data.Length - 1)
                    mac.Append(String.Format("{0:X2}:", data[i]));
                else
                    mac.Append(String.Format("{0:X2}", data[i]));
            }
            return mac.ToString();
        }


    }

    #region  IP Subnet

    /// <summary>
    /// Stores an IPv4 subnet mask as a 32-bit integer whose lowest byte is the first octet on a
    /// little-endian machine, the same layout IPAddressConverter uses.
    /// </summary>
    class IPSubnetmaskConverter : StringConverter
    {
        public bool Validate(string value)
        {
            return true;
        }

        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
        {
            if (value is DBNull)
                return "";
            // An empty value also shows as blank instead of reaching Convert.ToInt32.
            if (value.ToString() == string.Empty)
                return "";


            // BitConverter emits the integer's bytes in machine order and IPAddress reads them in
            // that order as octets; on a little-endian machine 0x00FFFFFF gives bytes FF FF FF 00
            // and shows as 255.255.255.0.
            return new IPAddress(BitConverter.GetBytes(Convert.ToInt32(value))).ToString();
        }

        public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
        {
            // IPAddress.Parse throws FormatException for text that is not an address, so bad input
            // reaches the caller as an exception.
            Byte[] addressBytes = IPAddress.Parse(value.ToString()).GetAddressBytes();

            // check subnet's format
            for (int i = 0; i < addressBytes.Length; i++)
            {
                if (addressBytes[i] > 255)
                    throw new FormatException(CultureResources.GetString("SUBNET_WRONG_FORMAT"));
            }

            return BitConverter.ToInt32(addressBytes, 0);
        }
    }

    /// <summary>
    /// Uses the same integer-to-dotted-address mapping as the subnet converter, with no per-octet
    /// loop on input.
    /// </summary>
    class IPAddressConverter : StringConverter
    {
        public bool Validate(string value)
        {
            return true;
        }

        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
        {
            if (value is DBNull)
                return "";
            if (value.ToString() == string.Empty)
                return "";

            // On a little-endian machine 0x0100A8C0 yields bytes C0 A8 00 01 and shows as
            // 192.168.0.1.
            return new IPAddress(BitConverter.GetBytes(Convert.ToInt32(value))).ToString();
        }

        public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
        {
            Byte[] addressBytes = IPAddress.Parse(value.ToString()).GetAddressBytes();


            // BitConverter.ToInt32 reads the first four address bytes, so an IPv4 address returns
            // to the integer that ConvertTo started from.
            return BitConverter.ToInt32(addressBytes, 0);
        }
    }
    #endregion

    /// <summary>
    /// Edits a count of seconds as hh:mm:ss text.
    /// </summary>
    class HourMinSecConverter : StringConverter
    {
        /// <summary>
        /// Accepts one or two hour digits, and minutes and seconds of one or two digits whose first
        /// digit is 0 to 5, such as "7:5:09" or "23:59:59".
        /// </summary>
        public bool Validate(string value)
        {
            return System.Text.RegularExpressions.Regex.IsMatch(value, "^\\d{1,2}:[0-5]{0,1}\\d{1}:[0-5]{0,1}\\d{1}$");
        }

        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
        {
            if (value is DBNull)
                return "";

            if (value.ToString() == string.Empty)
                return "";


            // Only the Hours, Minutes and Seconds components are formatted, so whole days are not
            // shown: 3725 gives "01:02:05" and 90000 gives "01:00:00".
            TimeSpan timevalue = TimeSpan.FromSeconds(Convert.ToInt32(value));
            return string.Format("{0:00}:{1:00}:{2:00}", timevalue.Hours, timevalue.Minutes, timevalue.Seconds);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
        {
            if (value is string)
            {
                string val = null;
                // Text without a colon gets ":0" appended, so a bare number is read as hours: "5"
                // becomes "5:0", five hours, and returns 18000.
                if (!value.ToString().Contains(":"))
                {
                    val = string.Format("{0}:0", value);
                }
                else
                {
                    val = value.ToString();
                }

                TimeSpan toints = new TimeSpan();
                if (TimeSpan.TryParse(val, out toints))
                {
                    // Fractions of a second are dropped by the int cast.
                    return (int)toints.TotalSeconds;
                }
                else
                {
                    // Text that TimeSpan.TryParse rejects raises no exception; the caller receives
                    // -1 as the value.
                    return -1;
                }
            }
            return base.ConvertFrom(context, culture, value);
        }
    }

    /// <summary>
    /// Edits a count of minutes as hh:mm text.
    /// </summary>
    class HourMinConverter : StringConverter
    {
        public bool Validate(string value)
        {
            // Accepts one or two hour digits and minutes of one or two digits whose first digit is
            // 0 to 5, such as "9:05".
            return System.Text.RegularExpressions.Regex.IsMatch(value, "^\\d{1,2}:[0-5]{0,1}\\d{1}$");
        }

        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
        {
            if (value is DBNull)
                return "";

            if (value.ToString() == string.Empty)
                return "";


            // 125 minutes gives "02:05"; whole days are dropped from the display, so 1500 minutes
            // shows as "01:00".
            TimeSpan timevalue = TimeSpan.FromMinutes(Convert.ToInt32(value));
            return string.Format("{0:00}:{1:00}", timevalue.Hours, timevalue.Minutes);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
        {
            if (value is string)
            {
                string val = null;
                // A bare number is read as hours: "2" becomes "2:0" and returns 120, while "1:30"
                // returns 90.
                if (!value.ToString().Contains(":"))
                {
                    val = string.Format("{0}:0", value);
                }
                else
                {
                    val = value.ToString();
                }

                TimeSpan toints = new TimeSpan();
                if (TimeSpan.TryParse(val, out toints))
                {
                    return (int)toints.TotalMinutes;
                }
                else
                {
                    // -1 marks text that could not be parsed.
                    return -1;
                }
            }
            return base.ConvertFrom(context, culture, value);
        }
    }

    /// <summary>
    /// Edits a signed count of seconds as an optional sign followed by mm:ss, with int.MaxValue
    /// reserved as an out-of-range marker.
    /// </summary>
    class MinSecSignedConverter : StringConverter
    {
        public bool Validate(string value)
        {
            // Requires a colon, and minutes and seconds of at most two digits below 60, with an
            // optional leading + or -, such as "-1:15".
            return System.Text.RegularExpressions.Regex.IsMatch(value, "^[\\-+]?([0-5]?[0-9])(:([0-5]?[0-9]))$");
        }

        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
        {
            // Any conversion failure, such as a value Convert.ToInt32 cannot read, returns the
            // original value unchanged.
            try
            {
                if (value is DBNull)
                    return "";

                TimeSpan timevalue = TimeSpan.FromSeconds(Convert.ToInt32(value));
                int ival = Convert.ToInt32(value);
                // int.MaxValue is the marker ConvertFrom produces for unparsable text; it is
                // passed through as the integer itself, not formatted.
                if (ival == int.MaxValue)
                {
                    return int.MaxValue;
                }
                else if (ival < 0)
                {
                    // Negative TimeSpan components are negative too, so they are made positive and
                    // a single minus sign is prefixed: -75 gives Minutes -1 and Seconds -15 and
                    // shows "-01:15".
                    return string.Format("-{0:00}:{1:00}", Math.Abs(timevalue.Minutes), Math.Abs(timevalue.Seconds));
                }

                // Hours are not shown, so 3600 seconds or more wraps: 3675 shows "01:15".
                return string.Format("{0:00}:{1:00}", timevalue.Minutes, timevalue.Seconds);
            }
            catch (Exception)
            {
                return value;
            }
        }

        public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
        {
            if (value is string)
            {
                string val = value.ToString();
                // The sign is stripped before parsing and reapplied afterward by checking the
                // first character of the original text.
                if (value.ToString()[0] == '+' || value.ToString()[0] == '-')
                {
                    val = value.ToString().Substring(1);
                }
                // Prefixing zero hours makes TimeSpan read the rest as minutes and seconds: "1:15"
                // becomes "0:1:15", which is 75 seconds.
                string fullval = string.Format("0:{0}", val);                
                TimeSpan toints = new TimeSpan();
                // Text that TryParse rejects, such as minutes above 59, returns 0x7FFFFFFF
                // (int.MaxValue), which ConvertTo shows unchanged.
                if (TimeSpan.TryParse(fullval, out toints))
                {
                    // "-1:15" returns -75; a leading "+" gives the positive value.
                    if (value.ToString()[0] == '-')
                        return -(int)toints.TotalSeconds;

                    return (int)toints.TotalSeconds;
                }
                else
                {
                    // exception ( off range)
                    return 0x7FFFFFFF;
                }
            }
            return base.ConvertFrom(context, culture, value);
        }
    }


    /// <summary>
    /// Maps the integers 0 to 4 to five fixed names; the standard values are those indices, and
    /// text is turned into the index of the matching name.
    /// </summary>
    class StandardValuesIntConverter : TypeConverter
    {
        private ArrayList valueList;
        public StandardValuesIntConverter()
        {
            valueList = new ArrayList(new String[] { "one", "two", "tree", "four", "five" });
        }
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }
        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            return true;
        }
        public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            List<int> tmpArray = new List<int>();

            // The index list is rebuilt on each call from the length of valueList, so it matches
            // the names ConvertTo can show.
            for (int i = 0; i < valueList.Count; i++)
            {
                tmpArray.Add(i);
            }

            return new TypeConverter.StandardValuesCollection(tmpArray);
        }
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            if (sourceType == typeof(string))
            {
                return true;
            }
            return base.CanConvertFrom(context, sourceType);
        }
        public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
        {
            if (value.GetType() == typeof(string))
            {
                int index = 0;
                // Names match ignoring case under the invariant culture; text that matches no name
                // falls back to index 0 instead of failing.
                foreach (String s in valueList)
                {
                    if (s.Equals(value.ToString(), StringComparison.InvariantCultureIgnoreCase))
                    {
                        return index;
                    }
                    index++;
                }
                return 0;
            }
            return base.ConvertFrom(context, culture, value);
        }

        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
        {
            // Only non-string values are mapped to names; a value that is already a string, or any
            // other destination type, goes to the base converter.
            if ((destinationType == typeof(string) && !(value is String)))
            {
                if (value == DBNull.Value)
                    return "";
                // The value is used as an index, so 2 shows as the third name; numbers outside 0
                // to 4 throw from the ArrayList indexer.
                return valueList[Convert.ToInt32(value)];
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }

    /// <summary>
    /// Converts between an integer and text in one of two modes chosen by PrepareArray: with the
    /// flag off it uses the names of the enum type passed to the constructor, with it on it uses
    /// the position in the fixed list field.
    /// </summary>
    class EnumConverter : TypeConverter
    {
        String[] list = new String[] { "adam", "tom", "ann" };
        private TypeConverter.StandardValuesCollection standardValues;
        private Type type;
        /// <summary>
        /// False by default, so a new converter works in enum mode until PrepareArray(true) is
        /// called.
        /// </summary>
        private bool mPrepareExtList;

        public EnumConverter(Type type)
        {
            this.type = type;
        }

        /// <summary>
        /// Orders the enum values for the drop-down; a derived class can return null to keep the
        /// order from Enum.GetValues.
        /// </summary>
        protected virtual IComparer Comparer
        {
            get
            {
                return System.Collections.Comparer.DefaultInvariant;
            }
        }

        protected Type EnumType
        {
            get
            {
                return this.type;
            }
        }

        /// <summary>
        /// Lets callers supply the drop-down entries; a non-null value set here is returned by
        /// GetStandardValues in enum mode without rebuilding.
        /// </summary>
        public StandardValuesCollection Values
        {
            get
            {
                return standardValues;
            }

            set
            {
                standardValues = value;
            }
        }

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            if (sourceType == typeof(string))
            {
                return true;
            }
            return base.CanConvertFrom(context, sourceType);
        }

        #region ConvertFrom

        public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
        {
            if (value is string)
            {
                // Enum mode parses the name ignoring case and returns its underlying number; an
                // unknown name makes Enum.Parse throw ArgumentException.
                if (!mPrepareExtList)
                    return Convert.ToInt32(System.Enum.Parse(this.type, value.ToString(), true));
                // List mode returns the position of the matching name, or 0 when none matches.
                int index = 0;
                foreach (string s in list)
                {
                    if (s.Equals(value.ToString(), StringComparison.InvariantCultureIgnoreCase))
                    {
                        return index;
                    }
                    index++;
                }
                return 0;
            }
            return base.ConvertFrom(context, culture, value);
        }

        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
        {
            if ((destinationType == typeof(string) && !(value is String)))
            {
                if (value == DBNull.Value)
                    return "";
                // Enum mode shows the member name for the number, or the number itself when no
                // member has that value.
                if (!mPrepareExtList)
                    return System.Enum.ToObject(this.type, value).ToString();
                // List mode uses the value as an index into list.
                return list[Convert.ToInt32(value)];
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }
        #endregion

        public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            // List mode rebuilds the collection on each call and also stores it in standardValues,
            // so after a later PrepareArray(false) enum mode keeps returning that list until
            // Values is replaced.
            if (mPrepareExtList)
            {
                standardValues = new TypeConverter.StandardValuesCollection(list);
                return standardValues;
            }

            if (standardValues != null)
            {
                return standardValues;
            }
            // Enum values are read and sorted once, then cached for later calls.
            Array values = System.Enum.GetValues(this.type);
            IComparer comparer = this.Comparer;
            if (comparer != null)
            {
                Array.Sort(values, 0, values.Length, comparer);
            }
            standardValues = new StandardValuesCollection(values);
            return standardValues;
        }

        /// <summary>
        /// Gets a value that indicates whether the standard values are an exclusive list.
        /// </summary>
        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            return true;
        }

        /// <summary>
        /// Gets a value that indicates whether this object supports a standard set of values that can be picked from a list.
        /// </summary>
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        /// <summary>
        /// Every value is reported valid, so checking entries rests on the conversion methods.
        /// </summary>
        public override bool IsValid(ITypeDescriptorContext context, object value)
        {
            return true;
        }

        public void PrepareArray(bool bOption)
        {
            mPrepareExtList = bOption;
        }

        /// <summary>
        /// Finds the property spec whose Id matches fieldName ignoring case and takes its Value
        /// when it is an int, otherwise 0. It then asks the bag's OnDataNeed callback for a string
        /// array for that number, and returns null when no callback is set.
        /// </summary>
        private static String[] BuildList(PropBag propBag, string fieldName)
        {
            String[] array = null;
            if (propBag.OnDataNeed != null)
            {
                int val = 0;
                foreach (PropertySpec spec in propBag.PropertySpecList)
                {
                    if (spec.Id.Equals(fieldName, StringComparison.InvariantCultureIgnoreCase))
                    {
                        if (spec.Value is int)
                            val = (int)spec.Value;
                        break;
                    }
                }
                array = (String[])propBag.OnDataNeed(val, typeof(string));
            }
            return array;

        }
    }
}
