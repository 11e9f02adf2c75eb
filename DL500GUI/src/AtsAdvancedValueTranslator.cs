/*
 * Turns stored raw string values into display text according to a format string. Fixed format
 * strings cover hex labels, times, IP addresses and colon-separated composite values for filter
 * conditions, functions and fob buttons. Any other format string is taken as the name of an
 * enumerator type whose member name replaces the number. Enumerator types come from one static
 * TypeMaker built from the ATS1000A model's latest firmware definitions and shared by all
 * instances, while localized strings are loaded per instance. FormatValue is the single entry
 * point, and any exception raised while formatting makes it return the raw value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using DL500.Utilities;
using DL500.Utilities.Configuration;
using DL500.Config;

namespace DL500GUI
{
    internal class AtsAdvancedValueTranslator
    {
        /// <summary>
        /// Format strings taking the source name as {0} and the state name as {1};
        /// FormatFilterCondition picks one by the condition's inverted flag.
        /// </summary>
        private readonly string formatNormalCondition = CultureResources.GetString("CTR_NORMAL_CONDITION");
        private readonly string formatInvertedCondition = CultureResources.GetString("CTR_INVERTED_CONDITION");

        /// <summary>
        /// Per source type, a format taking the object index as {0}; source types missing from this
        /// table fall back to "source name, space, index".
        /// </summary>
        private readonly IDictionary<EventSourceType, string> formatObjectName = new Dictionary<EventSourceType, string>
            {
                {EventSourceType.AreaEventType, CultureResources.GetString ("CTR_OBJECT_AREA")},
                {EventSourceType.CSEventType, CultureResources.GetString ("CTR_OBJECT_CENTRAL_STATION")},
                {EventSourceType.DGPEventType, CultureResources.GetString ("CTR_OBJECT_DGP")},
                {EventSourceType.ExternalTriggerType, CultureResources.GetString ("CTR_OBJECT_EXTERNAL_TRIGGER")},
                {EventSourceType.FilterEventType, CultureResources.GetString ("CTR_OBJECT_CONDITION_FILTER")},
                {EventSourceType.OutputEventType, CultureResources.GetString ("CTR_OBJECT_OUTPUT")},
                {EventSourceType.RASEventType, CultureResources.GetString ("CTR_OBJECT_RAS")},
                {EventSourceType.UserEventType, CultureResources.GetString ("CTR_OBJECT_PANEL_USER")},
                {EventSourceType.ZoneEventType, CultureResources.GetString ("CTR_OBJECT_ZONE")}
            };

        private static readonly TypeMaker enumerators = LoadEnumerators();

        private static TypeMaker LoadEnumerators()
        {
            // The model is always ATS1000A at its latest firmware, whatever panel the values came
            // from.
            var model = PanelModelData.ValueOf(PanelModel.ATS1000A);

            return new TypeMaker(model.GetEnumsDefinition(model.LatestFirmware));
        }

        internal string FormatValue(string format, string value)
        {
            string result;
            try
            {
                // An empty value yields empty text before the format is examined. A null value
                // throws here and the catch returns null.
                if (value.Length == 0)
                    return string.Empty;

                switch (format)
                {
                    // A null format passes the value through unchanged.
                    case null:
                        result = value;
                        break;

                    case "0x7":
                        // Uppercase hex padded to seven digits, for example 255 becomes "00000FF".
                        result = TakeIntegerValue(value).ToString("X7");
                        break;

                    case "0x7-1235":
                        result = FormatAts1235Label(TakeIntegerValue(value));
                        break;

                    case "MM:SS":
                        result = FormatShortTime(TakeIntegerValue(value));
                        break;

                    case "+MM:SS":
                        result = FormatShortTimeWithSign(TakeIntegerValue(value));
                        break;

                    case "HH:MM:SS":
                        result = FormatLongTime(TakeIntegerValue(value));
                        break;

                    case "c:s:f:i":
                        result = FormatFilterCondition(value);
                        break;

                    case "f:s:a:d":
                        result = FormatFunction(value);
                        break;

                    case "b:i":
                        result = FormatFobButtonSet(value);
                        break;

                    case "NNN.NNN.NNN.NNN":
                        result = FormatIpAddress(TakeIntegerValue(value));
                        break;

                    default:
                        // Any unmatched format is treated as an enumerator type name, for example
                        // a boolean "true" with such a format looks up member 1.
                        result = FormatEnumeratorValue(format, TakeIntegerValue(value));
                        break;
                }
            }
            catch
            {
                // Parse failures, missing colon-separated fields and failed enumerator lookups all
                // end here and show the raw value.
                result = value;
            }
            return result;
        }

        private static string FormatAts1235Label(int value)
        {
            // Reorders the digits: the top two hex digits stay, then the low byte, then bits 8 to
            // 15, then the nibble at bits 16 to 19. For example 0x1234567 becomes "1267453".
            value = ((value & 0x0FF00000) >> 20 << 20) | ((value & 0xff) << 12) | ((value & 0xff00) >> 8 << 4) | ((value & 0x000F0000) >> 16);
            return value.ToString("X7");
        }
        private static string FormatIpAddress(int value)
        {
            return string.Format("{0}.{1}.{2}.{3}", (byte)value, (byte)(value >> 8), (byte)(value >> 16), (byte)(value >> 24));
        }
        private static string FormatEnumeratorValue(string format, int value)
        {
            // Enum.GetName returns null for an undefined value, which then shows as the plain
            // number, for example "99".
            return Enum.GetName(enumerators.GetDefType(format), value) ?? value.ToString();
        }
        private static string FormatShortTime(int seconds)
        {
            var result = new DateTime(2000, 1, 1, 0, 0, 0).Add(TimeSpan.FromSeconds(seconds));

            // Adding to a base date at midnight and showing only "mm:ss" drops whole hours, so
            // 3725 seconds shows as "02:05".
            return result.ToString("mm:ss");
        }
        private static string FormatShortTimeWithSign(int seconds)
        {
            // Zero gets a space instead of a sign, and the time is built from the absolute value,
            // so -75 gives "-01:15".
            char sign = seconds == 0 ? ' ' : (seconds > 0 ? '+' : '-');

            var time = new DateTime(2000, 1, 1, 0, 0, 0).Add(TimeSpan.FromSeconds(Math.Abs(seconds)));

            return string.Format("{0}{1}", sign, time.ToString("mm:ss"));
        }
        private static string FormatLongTime(int seconds)
        {
            var result = new DateTime(2000, 1, 1, 0, 0, 0).Add(TimeSpan.FromSeconds(seconds));

            // The 24-hour clock wraps at a day, so 90000 seconds shows as "01:00:00".
            return result.ToString("HH:mm:ss");
        }
        private static int TakeIntegerValue(string value)
        {
            switch (value)
            {
                // Only the lowercase "true" and "false" map to 1 and 0; "True" reaches int.Parse,
                // throws, and FormatValue then shows the raw text.
                case "false":
                    return 0;
                case "true":
                    return 1;
                default:
                    return int.Parse(value);
            }
        }
        private static string FormatFobButtonSet(string value)
        {
            // The value is "set:id". Set 2 or id 0 gives the name of FobButtonSet member 2 alone;
            // otherwise "1:3" gives the name for set 1 followed by " 3".
            var portions = value.Split(':');
            int buttonSet = TakeIntegerValue(portions[0]);
            if (buttonSet == 2)
                return FormatEnumeratorValue("FobButtonSet", 2);
            int buttonId = TakeIntegerValue(portions[1]);
            if (buttonId == 0)
                return FormatEnumeratorValue("FobButtonSet", 2);
            return string.Format("{0} {1}", FormatEnumeratorValue("FobButtonSet", buttonSet), buttonId);
        }

        private static string FormatFunction(string value)
        {
            // At least seven fields are read: function, action, bit mask and four device indexes.
            // Empty fields count as 0, and fewer fields throw, which FormatValue catches.
            var portions = value.Split(':');

            int functionType = !string.IsNullOrEmpty(portions[0]) ? int.Parse(portions[0]) : 0;
            int actionType = !string.IsNullOrEmpty(portions[1]) ? int.Parse(portions[1]) : 0;
            // The mask becomes a 32-bit BitArray with bit 0 at index 0, which the set formatters
            // walk in order.
            var number = new BitArray(new[] { !string.IsNullOrEmpty(portions[2]) ? int.Parse(portions[2]) : 0 });

            var deviceIndex = !string.IsNullOrEmpty(portions[3]) ? int.Parse(portions[3]) : 0;
            var deviceIndex2 = !string.IsNullOrEmpty(portions[4]) ? int.Parse(portions[4]) : 0;
            var deviceIndex3 = !string.IsNullOrEmpty(portions[5]) ? int.Parse(portions[5]) : 0;
            var deviceIndex4 = !string.IsNullOrEmpty(portions[6]) ? int.Parse(portions[6]) : 0;

            var resultBuilder = new StringBuilder();

            switch ((FunctionType)functionType)
            {
                // These function types show their name only; action, mask and device fields are
                // ignored.
                case FunctionType.None:
                case FunctionType.InhibitZone:
                case FunctionType.PerformTestCall:
                case FunctionType.PCConnection:
                case FunctionType.EnableServiceIn:
                case FunctionType.PanicAlarm:
                case FunctionType.OpenZones:
                case FunctionType.ZonesInAlarm:
                case FunctionType.Faults:
                case FunctionType.AlarmMemory:
                case FunctionType.ZonesToAck:
                case FunctionType.FireAlarm:
                case FunctionType.MedicalAlarm:
                    resultBuilder.Append(FormatEnumeratorValue("FunctionTypeNames", functionType));
                    break;

                case FunctionType.Set:
                case FunctionType.Unset:
                case FunctionType.Partset:
                case FunctionType.SecondPartset:
                case FunctionType.SetWithoutExitTimer:
                case FunctionType.WalkTest:
                case FunctionType.FireReset:
                    resultBuilder.Append(FormatEnumeratorValue("FunctionTypeNames", functionType));
                    // Set bits are listed one-based, so a mask of 5 (bits 0 and 2) gives " [1,
                    // 3]".
                    resultBuilder.Append(" [").Append(FormatIntSet(number, 1)).Append(']');
                    break;

                case FunctionType.OutputTest:
                    resultBuilder.Append(FormatEnumeratorValue("FunctionTypeNames", functionType));
                    // Each non-zero device index is appended as " #n"; zero indexes are skipped.
                    if (deviceIndex != 0)
                        resultBuilder.Append(" #").Append(deviceIndex);
                    if (deviceIndex2 != 0)
                        resultBuilder.Append(" #").Append(deviceIndex2);
                    if (deviceIndex3 != 0)
                        resultBuilder.Append(" #").Append(deviceIndex3);
                    if (deviceIndex4 != 0)
                        resultBuilder.Append(" #").Append(deviceIndex4);
                    break;

                case FunctionType.Trigger:
                    resultBuilder.Append(FormatEnumeratorValue("FunctionTypeNames", functionType));
                    // Trigger, DoorBell and RasControl append the action name from their own
                    // enumerator, then either the device index or the one-based bit list.
                    resultBuilder.Append(' ').Append(FormatEnumeratorValue("CalendarSetTrigger", actionType));
                    resultBuilder.Append(" #").Append(deviceIndex);
                    break;

                case FunctionType.DoorBell:
                case FunctionType.DoorBellRAS:
                    resultBuilder.Append(FormatEnumeratorValue("FunctionTypeNames", functionType));
                    resultBuilder.Append(' ').Append(FormatEnumeratorValue("CalendarDoorbell", actionType));
                    resultBuilder.Append(" [").Append(FormatIntSet(number, 1)).Append(']');
                    break;

                case FunctionType.RasControl:
                    resultBuilder.Append(FormatEnumeratorValue("FunctionTypeNames", functionType));
                    resultBuilder.Append(' ').Append(FormatEnumeratorValue("CalendarRAS", actionType));
                    resultBuilder.Append(" #").Append(deviceIndex);
                    break;

                case FunctionType.UserGroupControl:
                    resultBuilder.Append(FormatEnumeratorValue("FunctionTypeNames", functionType));
                    resultBuilder.Append(" #").Append(deviceIndex).Append(' ');
                    // Here the mask bits are shown as UGOptions member names, each looked up at
                    // its bit index plus one.
                    resultBuilder.Append('[').Append(FormatEnumSet(number, "UGOptions", 1)).Append(']');
                    break;

                default:
                    // For unlisted function types the action number, device index and bit list are
                    // shown raw, as "name-action #device [bits]".
                    resultBuilder.Append(FormatEnumeratorValue("FunctionTypeNames", functionType));
                    resultBuilder.Append('-').Append(actionType).Append(' ');
                    resultBuilder.Append('#').Append(deviceIndex).Append(' ');
                    resultBuilder.Append('[').Append(FormatIntSet(number, 1)).Append(']');
                    break;
            }

            return resultBuilder.ToString();
        }

        private static string FormatEnumSet(BitArray bitArray, string enumeratorName, int offset)
        {
            var result = new StringBuilder();

            // Looks up the bit index plus the offset in the named enumerator and joins the names
            // with ", ".
            var type = enumerators.GetDefType(enumeratorName);

            Action<int> append = item =>
            {
                if (result.Length > 0)
                    result.Append(", ");
                result.Append(Enum.GetName(type, item + offset) ?? item.ToString());
            };

            FormatBitSet(bitArray, append);

            return result.ToString();
        }

        private static string FormatIntSet(BitArray bitArray, int offset)
        {
            var result = new StringBuilder();
            // Example: bits 0 and 2 with offset 1 give "1, 3"; the separator is added only once
            // the builder holds text.
            Action<int> append = item =>
            {
                if (result.Length > 0)
                    result.Append(", ");
                result.Append(item + offset);
            };

            FormatBitSet(bitArray, append);

            return result.ToString();
        }

        private static void FormatBitSet(BitArray bits, Action<int> append)
        {
            // Visits bits in ascending index and hands each set one to the callback, which owns
            // the separators.
            for (int j = 0; j < bits.Length; j++)
            {
                if (bits[j])
                    append(j);
            }
        }

        private string FormatFilterCondition(string value)
        {
            // Fields are "source:index:state:inverted"; an empty source field yields empty text.
            var portions = value.Split(':');
            if (portions[0].Length <= 0)
                return string.Empty;

            var sourceType = (EventSourceType)TakeIntegerValue(portions[0]);

            // bool.Parse ignores case; false selects the normal format and true the inverted one.
            var formatCondition = !bool.Parse(portions[3]) ? formatNormalCondition : formatInvertedCondition;

            // The state number is looked up in the enumerator whose name matches the
            // EventSourceType member name, such as ZoneEventType.
            return string.Format(formatCondition, FormatSourceName(sourceType, TakeIntegerValue(portions[1])), FormatEnumeratorValue(sourceType.ToString(), TakeIntegerValue(portions[2])));
        }

        private string FormatSourceName(EventSourceType type, int index)
        {
            string formatSource = FormatEnumeratorValue("FilterEventSources", (int)type);

            // Index 0 names the whole source, so only the source name is returned.
            if (index == 0)
                return formatSource;

            string formatObject;
            if (formatObjectName.TryGetValue(type, out formatObject))
                return string.Format(formatObject, index);

            // Source types without an entry in formatObjectName get the source name followed by
            // the index.
            return string.Format("{0} {1}", formatSource, index);
        }
    }
}
