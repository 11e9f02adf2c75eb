using System;
using System.Data.Common;
using System.Xml;

namespace DL500.Panel.Connection.Synchronization
    {
    /// <summary>
    /// Represents a message dispatch program.
    /// </summary>
    class DownloadMessageProgram
        {
        /// <summary>
        /// The message name.
        /// </summary>
        internal readonly string Name;

        /// <summary>
        /// The index.
        /// </summary>
        internal readonly string Index;

        /// <summary>
        /// The optional property name.
        /// </summary>
        internal readonly string Property;

        /// <summary>
        /// The subindex of the property.
        /// </summary>
        internal readonly string Subindex;

        /// <summary>
        /// The optional predicate expression.
        /// </summary>
        internal readonly Predicate<DbDataReader> When;

        /// <summary>
        /// The message property map.
        /// </summary>
        internal readonly DownloadMessagePropertyMap[] Properties;

        /// <summary>
        /// Initializes a new instance of the <see cref="DownloadMessageProgram" /> class.
        /// </summary>
        /// <param name="reader">The XmlReader.</param>
        internal DownloadMessageProgram(XmlReader reader)
            {
            // These locals are always null at this point, so each branch builds its own closure
            // over the column named by "if".
            Predicate<DbDataReader> checkNull = null;
            Predicate<DbDataReader> checkNotNull = null;

            reader.MoveToContent();
            Name = reader.GetAttribute("name");
            Index = reader.GetAttribute("index");
            Property = reader.GetAttribute("property");
            // Subindex is read only when a property is named; otherwise it stays null.
            if (Property != null)
                Subindex = reader.GetAttribute("subindex");

            var when1 = reader.GetAttribute("if");
            String vTxt = reader.GetAttribute("value");
            // A predicate is set only when both "if" and "value" are present; otherwise When stays
            // null.
            if (when1 != null && vTxt != null)
                {
                // The literals "null" and "!null" test whether the column is DBNull instead of
                // comparing a number.
                if (vTxt.Equals("null"))
                    {
                    if (checkNull == null)
                        checkNull = dataReader => dataReader.IsDBNull(dataReader.GetOrdinal(when1));
                    this.When = checkNull;
                    }
                else if (vTxt.Equals("!null"))
                    {
                    if (checkNotNull == null)
                        checkNotNull = dataReader => !dataReader.IsDBNull(dataReader.GetOrdinal(when1));
                    this.When = checkNotNull;
                    }
                else
                    {
                    // Any other value must parse as an int, or the constructor throws
                    // FormatException while the map loads.
                    int vRef = int.Parse(vTxt);
                    this.When = dataReader =>
                        {
                        var value = dataReader.GetValue(dataReader.GetOrdinal(when1));
                        // A DBNull column never matches a numeric value.
                        if (value == DBNull.Value) { return false; }
                        // The cast to int throws when the column holds another type, such as a
                        // long or a decimal.
                        return vRef == (int)value;
                        };
                    }
                }

            // Must run last, because it consumes the element and its children and leaves the
            // reader past them.
            this.Properties = DownloadMessagePropertyMap.ReadPropertyMap(reader);
            }
        }
    }
