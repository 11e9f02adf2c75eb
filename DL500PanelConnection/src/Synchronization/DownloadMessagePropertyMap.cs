using System;
using System.Collections.Generic;
using System.Xml;

namespace DL500.Panel.Connection.Synchronization
    {
    /// <summary>
    /// Represents a message property to data definition map.
    /// </summary>
    class DownloadMessagePropertyMap
        {
        /// <summary>
        /// The target property name.
        /// </summary>
        internal readonly string PropertyName;

        /// <summary>
        /// The source column name.
        /// </summary>
        internal readonly string ColumnName;

        /// <summary>
        /// Initializes a new instance of the <see cref="DownloadMessagePropertyMap" /> class.
        /// </summary>
        /// <param name="reader">The XmlReader.</param>
        private DownloadMessagePropertyMap(XmlReader reader)
            {
            reader.MoveToContent();
            ColumnName = reader.GetAttribute("name");
            PropertyName = reader.GetAttribute("property");
            }

        /// <summary>
        /// Reads the property map.
        /// </summary>
        /// <param name="reader">The parent element reader.</param>
        /// <returns>
        /// The message property map.
        /// </returns>
        internal static DownloadMessagePropertyMap[] ReadPropertyMap(XmlReader reader)
            {
            var result = new List<DownloadMessagePropertyMap>();
            // Read before ReadStartElement, because an empty element has no end tag to consume.
            var empty = reader.IsEmptyElement;
            reader.ReadStartElement();
            if (!empty)
                {
                // Loops while positioned on a child element; text or comments between children end
                // the loop early.
                while (reader.NodeType == XmlNodeType.Element)
                    {
                    using (var sub = reader.ReadSubtree())
                        {
                        sub.MoveToContent();
                        // The element name picks the creator case-insensitively, and an unknown
                        // name throws KeyNotFoundException. The creator gets the outer reader,
                        // which is still on the child element, so its attributes are read.
                        result.Add(creators[reader.Name](reader));
                        }

                    // Moves past the whole child element, leaving the reader on the next sibling
                    // or the end tag.
                    reader.Skip();
                    }

                reader.ReadEndElement();
                }

            return result.ToArray();
            }

        /// <summary>
        /// Initializes the creator.
        /// </summary>
        /// <returns>
        /// The creator map by element name.
        /// </returns>
        private static IDictionary<string, Creator> InitializeCreator()
            {
            // Element names are matched case-insensitively, so "INT" and "int" are the same.
            var result = new Dictionary<string, Creator>(StringComparer.OrdinalIgnoreCase);
            // All three element kinds build the same name-to-property map; the kind does not
            // change the mapping.
            result.Add("text", reader => new DownloadMessagePropertyMap(reader));
            result.Add("int", reader => new DownloadMessagePropertyMap(reader));
            result.Add("bit", reader => new DownloadMessagePropertyMap(reader));
            return result;
            }

        private static readonly IDictionary<string, Creator> creators = InitializeCreator();

        private delegate DownloadMessagePropertyMap Creator(XmlReader reader);
        }
    }
