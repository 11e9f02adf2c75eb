/*
 * Creates messages tagged with one protocol and keeps the connected panel's settings, checking
 * each value as it is set. Settings are read and written by name at index 0. "maximum-area-index"
 * is read-only: it is looked up from the model in the static table, so the model must be set
 * first. Protocols hands out a new factory for each call, one per protocol constant.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Ace
{
    /// <summary>
    /// Creates messages by name; no message catalogue is needed, a created message accepts the
    /// properties set on it. Holds the settings of the connected panel.
    /// </summary>
    public sealed class MessageFactory : IMessageFactory
    {
        // The highest area index of each panel model.
        private static readonly Dictionary<string, int> maximumAreaIndex = new Dictionary<string, int>
        {
            { "ATS1000A", 4 }, { "ATS2000A", 8 }, { "ATS1000AIP", 4 }, { "ATS2000AIP", 8 }
        };

        /// <summary>
        /// Sub-device sends compare this driver's ProtocolType with the panel's and refuse messages
        /// built by a factory of the other protocol.
        /// </summary>
        private readonly MessageDriver driver;
        /// <summary>
        /// ASCII until a caller sets another encoding; the setter rejects null, so text properties
        /// always have an encoding.
        /// </summary>
        private Encoding encoding = Encoding.ASCII;
        private string model;
        private int protocol;
        /// <summary>
        /// Null means no norm is set; SetProperty accepts null to clear it again.
        /// </summary>
        private int? panelNorm;

        internal MessageFactory(int protocolType)
        {
            driver = new MessageDriver(protocolType);
        }

        public MessageDriver Driver
        {
            get { return driver; }
        }

        public Encoding Encoding
        {
            get { return encoding; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");
                encoding = value;
            }
        }

        public IMessage CreateMessage(string id)
        {
            return new Message(this, id, false);
        }

        public object GetProperty(string name, int index, Type type)
        {
            CheckIndex(index);
            object value;
            switch (name)
            {
                case "model":
                    value = model;
                    break;
                case "protocol":
                    value = protocol;
                    break;
                case "panelNorm":
                    value = panelNorm;
                    break;
                // Derived from the model, e.g. "ATS2000A" gives 8 and "ATS1000AIP" gives 4.
                case "maximum-area-index":
                    if (model == null)
                        throw new InvalidOperationException(Resources.TheModelIsNotSet);
                    // The lookup cannot miss, because SetProperty stores only models that are keys
                    // of the table.
                    value = maximumAreaIndex[model];
                    break;
                default:
                    throw new ArgumentException(Resources.TheValueIsNotSupported, "name");
            }
            return Message.ConvertValue(value, type);
        }

        public void SetProperty(string name, int index, object value)
        {
            CheckIndex(index);
            switch (name)
            {
                case "model":
                    string text = value as string;
                    // The dictionary uses the default ordinal comparer, so "ats2000a" is refused;
                    // a refused value leaves the previous model in place.
                    if (text == null || !maximumAreaIndex.ContainsKey(text))
                        throw new ArgumentException(Resources.TheValueIsNotSupported, "value");
                    model = text;
                    break;
                case "protocol":
                    // Only a boxed int passes, so a long or numeric string is refused even when
                    // its value fits; negatives are refused too.
                    if (!(value is int) || (int)value < 0)
                        throw new ArgumentException(Resources.TheValueIsNotSupported, "value");
                    protocol = (int)value;
                    break;
                case "panelNorm":
                    if (value != null && !(value is int))
                        throw new ArgumentException(Resources.TheValueIsNotSupported, "value");
                    // The cast keeps null as null and unboxes an int otherwise; other types were
                    // refused just above.
                    panelNorm = (int?)value;
                    break;
                default:
                    // Unknown and read-only settings.
                    throw new ArgumentException(Resources.TheValueIsNotSupported, "name");
            }
        }

        private static void CheckIndex(int index)
        {
            // No setting is indexed, so any index but 0 is refused before the name is looked at.
            if (index != 0)
                throw new ArgumentOutOfRangeException("index", index, Resources.TheValueIsOutOfRange);
        }
    }

    /// <summary>
    /// The message factories of the protocols.
    /// </summary>
    public static class Protocols
    {
        /// <summary>
        /// "ATS5": the panel protocol.
        /// </summary>
        internal const int Ats5 = 0x41545335;

        /// <summary>
        /// "ATS4": the protocol of the ATS-LAN sub-devices (DGP, RAS).
        /// </summary>
        internal const int Ats4 = 0x41545334;

        /// <summary>
        /// Gets a new factory for panel messages.
        /// </summary>
        public static IMessageFactory GetAts5MessageFactory()
        {
            // Each call builds a separate factory, so a model or encoding set on one is not seen
            // by another.
            return new MessageFactory(Ats5);
        }

        /// <summary>
        /// Gets a new factory for sub-device messages.
        /// </summary>
        public static IMessageFactory GetAts4000Factory()
        {
            return new MessageFactory(Ats4);
        }
    }
}
