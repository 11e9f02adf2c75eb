using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using DL500.Utilities;

namespace DL500GUI
{
    /// <summary>
    /// Compares two template reports and renders the result as XHTML.
    /// A report (the output of Manager.ConvertToReport) reads:
    /// <code>
    /// &lt;report&gt;
    ///   &lt;area name="caption"&gt;                     one group, e.g. one per record type
    ///     &lt;item key="index" name="caption"&gt;        one record
    ///       &lt;value name="caption" format="fmt"&gt;text&lt;/value&gt;   format is optional
    /// </code>
    /// Areas are matched by name, items by key within an area and values by name within an item.
    /// </summary>
    internal static class XmlReportComparer
    {
        /// <summary>
        /// Writes &lt;comparison&gt; with every area, item and value of both reports; a value carries
        /// the text of report a and of report b (an attribute is missing where that report has no
        /// such value) and differs="true" when the two are not equal. Each area counts its
        /// differing values.
        /// </summary>
        public static void CompareReports(XmlReader a, XmlReader b, XmlWriter writer)
        {
            XElement reportA = XDocument.Load(a).Root;
            XElement reportB = XDocument.Load(b).Root;
            XElement result = new XElement("comparison");

            foreach (string areaName in Names(reportA, reportB, "area", "name"))
            {
                XElement areaA = Find(reportA, "area", "name", areaName);
                XElement areaB = Find(reportB, "area", "name", areaName);
                XElement area = new XElement("area", new XAttribute("name", areaName));
                int differences = 0;

                foreach (string key in Names(areaA, areaB, "item", "key"))
                {
                    XElement itemA = Find(areaA, "item", "key", key);
                    XElement itemB = Find(areaB, "item", "key", key);
                    XElement item = new XElement("item", new XAttribute("key", key),
                        new XAttribute("name", (string)(itemA ?? itemB).Attribute("name") ?? key));

                    foreach (string valueName in Names(itemA, itemB, "value", "name"))
                    {
                        XElement valueA = Find(itemA, "value", "name", valueName);
                        XElement valueB = Find(itemB, "value", "name", valueName);
                        bool differs = valueA == null || valueB == null || valueA.Value != valueB.Value;
                        if (differs)
                            differences++;

                        XElement value = new XElement("value", new XAttribute("name", valueName),
                            new XAttribute("differs", differs ? "true" : "false"));
                        string format = (string)(valueA ?? valueB).Attribute("format");
                        if (format != null)
                            value.Add(new XAttribute("format", format));
                        if (valueA != null)
                            value.Add(new XAttribute("a", valueA.Value));
                        if (valueB != null)
                            value.Add(new XAttribute("b", valueB.Value));
                        item.Add(value);
                    }
                    area.Add(item);
                }
                area.Add(new XAttribute("differences", differences));
                result.Add(area);
            }
            result.WriteTo(writer);
        }

        /// <summary>
        /// Renders a comparison as an XHTML page: one table per area with a row per value, the
        /// rows whose values differ marked with class "diff". With suppressNoDiff, areas without
        /// differences are left out. The value cells keep the format in a "format" attribute for
        /// TranslateHtml.
        /// </summary>
        public static void ConvertToHtml(XmlReader reader, XmlWriter writer, bool suppressNoDiff, string aName, string bName)
        {
            XElement comparison = XDocument.Load(reader).Root;
            XElement body = new XElement("body",
                new XElement("h1", string.Format("{0} / {1}", aName, bName)));

            foreach (XElement area in comparison.Elements("area"))
            {
                if (suppressNoDiff && (int)area.Attribute("differences") == 0)
                    continue;

                XElement table = new XElement("table",
                    new XElement("tr", new XElement("th"), new XElement("th"),
                        new XElement("th", aName), new XElement("th", bName)));
                foreach (XElement item in area.Elements("item"))
                {
                    foreach (XElement value in item.Elements("value"))
                    {
                        XElement row = new XElement("tr",
                            new XElement("td", (string)item.Attribute("name")),
                            new XElement("td", (string)value.Attribute("name")),
                            ValueCell(value, "a"), ValueCell(value, "b"));
                        if ((string)value.Attribute("differs") == "true")
                            row.Add(new XAttribute("class", "diff"));
                        table.Add(row);
                    }
                }
                body.Add(new XElement("h2", (string)area.Attribute("name")), table);
            }

            XElement html = new XElement("html",
                new XElement("head",
                    new XElement("meta", new XAttribute("http-equiv", "Content-Type"), new XAttribute("content", "text/html; charset=UTF-8")),
                    new XElement("title", string.Format("{0} / {1}", aName, bName)),
                    new XElement("style", "table { border-collapse: collapse } td, th { border: 1px solid gray; padding: 2px 4px } tr.diff td { background-color: #ffd0d0 }")),
                body);
            html.WriteTo(writer);
        }

        /// <summary>
        /// Copies the page and replaces the text of every element that has a "format" attribute
        /// by translate(format, text); the attribute itself is dropped. A null translation keeps
        /// the text.
        /// </summary>
        public static void TranslateHtml(XmlReader reader, XmlWriter writer, ValueTranslator translate)
        {
            XDocument page = XDocument.Load(reader);
            foreach (XElement element in page.Descendants().Where(e => e.Attribute("format") != null).ToList())
            {
                XAttribute format = element.Attribute("format");
                element.Value = translate(format.Value, element.Value) ?? element.Value;
                format.Remove();
            }
            page.WriteTo(writer);
        }

        private static XElement ValueCell(XElement value, string side)
        {
            XElement cell = new XElement("td", (string)value.Attribute(side) ?? string.Empty);
            XAttribute format = value.Attribute("format");
            if (format != null && value.Attribute(side) != null)
                cell.Add(new XAttribute("format", format.Value));
            return cell;
        }

        /// <summary>
        /// The values of attribute of the children named element of a, then those only b has, in
        /// document order; a null parent has none.
        /// </summary>
        private static IEnumerable<string> Names(XElement a, XElement b, string element, string attribute)
        {
            IEnumerable<string> namesA = a == null ? Enumerable.Empty<string>() : a.Elements(element).Select(e => (string)e.Attribute(attribute));
            IEnumerable<string> namesB = b == null ? Enumerable.Empty<string>() : b.Elements(element).Select(e => (string)e.Attribute(attribute));
            return namesA.Concat(namesB).Where(n => n != null).Distinct();
        }

        private static XElement Find(XElement parent, string element, string attribute, string name)
        {
            if (parent == null)
                return null;
            return parent.Elements(element).FirstOrDefault(e => (string)e.Attribute(attribute) == name);
        }
    }
}
