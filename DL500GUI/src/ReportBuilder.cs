/*
 * Turns device configuration data into HTML reports, hosts property grids on tab pages, and builds
 * the menu access-rights lists. ReportBuilder walks either a menu tree or a list of device keys.
 * For each device it loads the values into a PropertyBuilder through DataStoreMgr, sorts them with
 * DeviceItemComp, and writes them through an XmlWriter as an HTML page whose inline CSS is read
 * through LoaderStream. PropGridMgr keys each tab page by device type, keeps that type's
 * PropertyBuilder in the page Tag, and shows the builder's property bag in a PropertyGrid.
 * SecurityRights flattens the device tree into granted menu rights and groups, which an
 * ISecurityMenuValue can overwrite, and SecurityRightsEnum walks those two lists.
 */
using System.Data.Common;
using System.IO;
using System.Xml;
using System.Windows.Forms;
using System.Collections.Generic;
using DL500GUI.Reflection;
using DL500.DB;
using DL500.Config;
using DL500.Api;
using System;
using System.Globalization;

namespace DL500GUI
{
    /// <summary>
    /// Keeps one tab page per device type in the given TabControl. Pages are added with the device
    /// type as key and an empty caption, so lookups go through the TabPages keys, which WinForms
    /// matches without regard to case. The caption is set later through UpdataPageCaption.
    /// </summary>
    internal class PropGridMgr
    {
        private TabControl mTabControl;
        /// <summary>
        /// Handed to every PropertyBuilder the second AddPropGrid overload creates, so all such
        /// builders read through this one command.
        /// </summary>
        private DbCommand mDbComm;

        public PropGridMgr(TabControl tabControl, DbCommand dbComm)
        {
            mTabControl = tabControl;
            mDbComm = dbComm;
        }

        /// <summary>
        /// Returns the PropertyBuilder held in the Tag of the page keyed by devType. The result is
        /// null when no page has that key or its Tag holds something other than a PropertyBuilder.
        /// </summary>
        public PropertyBuilder GetPropertyBuilder(string devType)
        {
            int index = this.mTabControl.TabPages.IndexOfKey(devType);

            if (index >= 0)
            {
                return this.mTabControl.TabPages[index].Tag as PropertyBuilder;
            }

            return null;
        }

        /// <summary>
        /// Adds a page with no key holding a label that fills it and centers the text.
        /// GetPropertyBuilder and IsPropGridDefined cannot find this page; only the bulk removal
        /// methods take it away.
        /// </summary>
        public void DisplayMessage(string text)
        {
            TabPage tabPage = new TabPage();
            mTabControl.TabPages.Add(tabPage);
            Label lbl = new Label();
            lbl.Text = text;
            tabPage.Controls.Add(lbl);
            lbl.Dock = DockStyle.Fill;
            lbl.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
        }

        /// <summary>
        /// Adds a page for a builder the caller has already prepared and returns the new grid. The
        /// grid's SelectedObject is the builder's property bag, so edits in the grid land in that
        /// bag and raise OnChangeFun when one is given.
        /// </summary>
        public PropertyGrid AddPropGrid(PropertyBuilder propBuilder, string devType, PropertyValueChangedEventHandler OnChangeFun,
            SystemExplorer.OnDeviceDataNeeds OnDataNeed, SystemExplorer sysExplorer)
        {
            
            // Add(key, text) keys the page by devType with an empty caption; since Add appends,
            // the last page is the one just created.
            mTabControl.TabPages.Add(devType, "");
            TabPage tabPage = mTabControl.TabPages[mTabControl.TabPages.Count - 1];
            tabPage.Tag = propBuilder;
            PropertyGrid propGrid = new PropertyGrid();
            propGrid.Text = devType;
            // Each grid gets its own newly created 8.25-point regular font in the generic
            // sans-serif family.
            System.Drawing.Font myFont = new System.Drawing.Font(new System.Drawing.FontFamily(System.Drawing.Text.GenericFontFamilies.SansSerif), 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            propGrid.Font = myFont;
            if (OnChangeFun != null)
            {
                propGrid.PropertyValueChanged += new PropertyValueChangedEventHandler(OnChangeFun);
            }
            
            propGrid.SelectedObject = propBuilder.GetPropertyBag();
            tabPage.Controls.Add(propGrid);
            propGrid.Dock = DockStyle.Fill;
            propGrid.ToolbarVisible = false;

            return propGrid;
        }

        /// <summary>
        /// Creates the builder from the parser, type maker, shared command and data-needed
        /// callback, then asks it to build the properties for devType. Returns false when
        /// PropertyCreator reports failure, and in that case no grid is added. The page and its Tag
        /// are already in place by the time PropertyCreator runs.
        /// </summary>
        public bool AddPropGrid(string devType, PropertyValueChangedEventHandler OnChangeFun,
            SystemExplorer.OnDeviceDataNeeds OnDataNeed, XmlPropertyParser propParser, TypeMaker typeMaker)
        {

            PropertyBuilder propBuilder = null;
            mTabControl.TabPages.Add(devType, "");
            TabPage tabPage = mTabControl.TabPages[mTabControl.TabPages.Count - 1];
            propBuilder = new PropertyBuilder(propParser, typeMaker, mDbComm, OnDataNeed);
            tabPage.Tag = propBuilder;
            if (!propBuilder.PropertyCreator(devType))
            {
                return false;
            }

            PropertyGrid propGrid = new PropertyGrid();
            propGrid.Text = devType;
            System.Drawing.Font myFont = new System.Drawing.Font(new System.Drawing.FontFamily(System.Drawing.Text.GenericFontFamilies.SansSerif), 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            propGrid.Font = myFont;
            if (OnChangeFun != null)
            {
                propGrid.PropertyValueChanged += new PropertyValueChangedEventHandler(OnChangeFun);
            }
            propGrid.SelectedObject = propBuilder.GetPropertyBag();
            tabPage.Controls.Add(propGrid);
            propGrid.Dock = DockStyle.Fill;
            propGrid.ToolbarVisible = false;

            return true;
        }

        /// <summary>
        /// Disposes every control on every page before clearing, so grids and labels give up their
        /// resources; the final Clear then removes the pages themselves.
        /// </summary>
        public void RemoveAll()
        {
            foreach (TabPage tabPage in mTabControl.TabPages)
            {
                foreach (Control control in tabPage.Controls)
                {
                    control.Dispose();
                }

                tabPage.Controls.Clear();
            }

            mTabControl.TabPages.Clear();
        }

        public void RemoveAllExceptFirst()
        {
            // Counts down from the last page so each RemoveAt leaves the indexes still to visit
            // unchanged. The loop stops before index 0, so the first page stays; with three pages
            // it removes index 2, then index 1.
            for (int i = mTabControl.TabPages.Count - 1; i > 0; i--)
            {
                mTabControl.TabPages.RemoveAt(i);
            }
        }

        /// <summary>
        /// True only for pages that AddPropGrid added under this key, since DisplayMessage pages
        /// carry no key.
        /// </summary>
        public bool IsPropGridDefined(string devType)
        {
            if (mTabControl.TabPages.ContainsKey(devType))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Walks every page and makes each PropertyGrid among its direct controls repaint and
        /// re-read the values it shows.
        /// </summary>
        public void RefreshGridData(string devType)
        {
            foreach (TabPage page in mTabControl.TabPages)
            {
                foreach (object obj in page.Controls)
                {
                    if (obj is PropertyGrid)
                    {
                        ((PropertyGrid)obj).Invalidate();
                        ((PropertyGrid)obj).Refresh();
                    }
                }
            }
        }

        /// <summary>
        /// devType must be the key of an existing page: IndexOfKey gives -1 otherwise, and the
        /// indexer then throws ArgumentOutOfRangeException.
        /// </summary>
        public void UpdataPageCaption(string caption, string devType)
        {
            int index = this.mTabControl.TabPages.IndexOfKey(devType);
            TabPage tabPage = mTabControl.TabPages[index];
            tabPage.Text = caption;
        }
    }

    /// <summary>
    /// Orders report items by ascending sortOrder, so items with sortOrder 3, 1, 2 come out as 1,
    /// 2, 3. Equal values compare as 0, and List.Sort is not stable, so such items can come out in
    /// either order.
    /// </summary>
    class DeviceItemComp : IComparer<ReportItem>
    {
        #region IComparer<ReportItem> Members

        public int Compare(ReportItem x, ReportItem y)
        {
            if (x.sortOrder > y.sortOrder)
            {
                return 1;
            }
            else if (x.sortOrder < y.sortOrder)
            {
                return -1;
            }

            return 0;
        }

        #endregion
    }

    /// <summary>
    /// Orders menu tree nodes by Name using the culture-sensitive string.CompareTo, then breaks
    /// ties by each node's template itemUniqueId. Nodes named B and A sort as A, B; two named A
    /// with ids 7 and 4 sort as 4, 7. Once names are equal both Tags must be TMenuNodeData, or
    /// reading the template throws.
    /// </summary>
    class ReportItemComp : IComparer<TreeNode>
    {
        #region IComparer<TreeNode> Members

        public int Compare(TreeNode x, TreeNode y)
        {
            TMenuNodeData nodeDataX;
            TMenuNodeData nodeDataY;
            int res;

            nodeDataX = x.Tag as TMenuNodeData;
            nodeDataY = y.Tag as TMenuNodeData;
            res = x.Name.CompareTo(y.Name);
            if (res > 0)
            {
                return 1;
            }
            else if (res < 0)
            {
                return -1;
            }
            if (nodeDataX.menuTemplate.itemUniqueId > nodeDataY.menuTemplate.itemUniqueId)
            {
                return 1;
            }
            else if (nodeDataX.menuTemplate.itemUniqueId < nodeDataY.menuTemplate.itemUniqueId)
            {
                return -1;
            }

            return 0;
        }

        #endregion
    }

    /// <summary>
    /// Writes HTML reports for devices. Both BuildReport overloads write the same head, h1 and
    /// generation line, then the device records, then close body and html. They differ only in
    /// where the device keys come from: a menu tree or a ReportData list.
    /// </summary>
    class ReportBuilder
    {
        /// <summary>
        /// Assigned by each BuildReport call and disposed by that call's using block, so it is not
        /// usable between reports.
        /// </summary>
        StreamWriter mSw;
        string mUserName;
        string mDateTime;
        /// <summary>
        /// Created once from the explorer's connection and used for every database read in every
        /// report this instance writes.
        /// </summary>
        DbCommand mDbCommand;
        /// <summary>
        /// Taken from the explorer at construction; if the explorer later assigns a new current
        /// parser or type maker, this instance keeps the old ones.
        /// </summary>
        XmlPropertyParser mPropParser;
        TypeMaker mTypeMaker;
        SystemExplorer mSysExplorer;

        /// <summary>
        /// Records whether a "devices" div is open in the writer. It is passed by ref through
        /// GenerateDeviceData so the code writing the next h3 can close the div first, and the
        /// caller can close it after each top-level node.
        /// </summary>
        enum XmlElementAction
        {
            closed,
            opened,
        }

        #region Publics

        /// <summary>
        /// The user name and date text arrive already formatted and are printed as given in each
        /// report's opening paragraph.
        /// </summary>
        public ReportBuilder(string userName, string dateTime, SystemExplorer sysExplorer)
        {
            mUserName = userName;
            mDateTime = dateTime;
            mDbCommand = sysExplorer.mDbConn.CreateCommand();
            mPropParser = sysExplorer.mCurrentDeviceParser;
            mTypeMaker = sysExplorer.mCurrentTypeMaker;
            mSysExplorer = sysExplorer;
        }

        /// <summary>
        /// Writes a report for the nodes in menuNodeColl to filePath and then opens the file with
        /// the program associated with its type. Any exception, whether an I/O error, a data read
        /// failure or a failure to start that program, is swallowed and returns false, possibly
        /// leaving a partly written file. When userRpt is true, child nodes print their tree text
        /// as a subtitle.
        /// </summary>
        public bool BuildReport(TreeNodeCollection menuNodeColl, string filePath, string title, bool userRpt)
        {
            FileInfo fileInfo;
            PropertyBuilder propBuilder=null;
            XmlWriterSettings settings;
            XmlWriter writer;
            string prevDevType;
            int i;
            XmlElementAction action;
            TMenuNodeData nodeData;

            fileInfo = new FileInfo(filePath);

            try
            {
                // Indexing 0 throws on an empty collection, and the catch turns that into false
                // before any file is created.
                nodeData = (TMenuNodeData)menuNodeColl[0].Tag;
                propBuilder = new PropertyBuilder(mPropParser, mTypeMaker, mDbCommand, null);

                using (this.mSw = new StreamWriter(filePath))
                {
                    settings = new XmlWriterSettings();
                    settings.Indent = true;
                    settings.IndentChars = "\t";
                    // CloseOutput false keeps mSw open when the XmlWriter closes; the using block
                    // disposes it afterward.
                    settings.CloseOutput = false;
                    writer = XmlWriter.Create(mSw, settings);

                    // Passing true writes standalone="yes" into the XML declaration at the top of
                    // the output.
                    writer.WriteStartDocument(true);
                    writer.WriteStartElement("html");
                    MakeReportHeader(writer, title);
                    writer.WriteStartElement("body");
                    writer.WriteElementString("h1", ReportBuilder.BuildReportName(title));
                    // The line reads: the localized prefix, the date text, a comma, the localized
                    // by-user text, then the user name.
                    writer.WriteElementString("p",
                        string.Format("{0} {1}, {2} {3}",
                        CultureResources.GetString("s_generatedOn"),
                        this.mDateTime, 
                        CultureResources.GetString("s_byUser"),
                        this.mUserName));

                    prevDevType = null;
                    i = 0;
                    action = XmlElementAction.closed;
                    foreach (TreeNode node in menuNodeColl)
                    {
                        nodeData = node.Tag as TMenuNodeData;
                        propBuilder.PropertyCreator(nodeData.menuTemplate.devType);
                        // Reset for each top-level node, so that node's caption heading is written
                        // again even when the previous node had the same type.
                        prevDevType = "";
                        if (node.Name.Length > 0)
                        {
                            writer.WriteElementString("h2", node.Name);
                        }
                        GenerateDeviceData(ref prevDevType, node, propBuilder, writer, false, userRpt, ref action);
                        // GenerateDeviceData can leave a devices div open; closing it here keeps
                        // each top-level section's records inside their own div.
                        if (action == XmlElementAction.opened)
                        {
                            writer.WriteEndElement();
                            action = XmlElementAction.closed;
                        }
                        
                        i++;
                    }

                    // Closes body, then html.
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteEndDocument();
                    writer.Flush();
                    writer.Close();

                    // The writer has been flushed, so the file content is complete when the
                    // associated program starts, even though mSw is disposed only afterward.
                    System.Diagnostics.Process.Start(filePath);
                }
            }
            catch
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Writes one record per key in data.itemList, all of the single type data.itemData, and
        /// reports progress to data.form after each one. rptDat must be a ReportData, or the cast
        /// throws. Nothing is caught here: the finally closes the dialog whether the loop ends, is
        /// stopped or throws, and any exception then leaves the method.
        /// </summary>
        public void BuildReport(object rptDat)
        {
            ReportData data = (ReportData)rptDat;
            FileInfo fileInfo;
            PropertyBuilder propBuilder = null;
            XmlWriterSettings settings;
            XmlWriter writer;
            TMenuNodeData nodeData;
            XmlElementAction action;
            double progressStep, progressCurrVal;

            fileInfo = new FileInfo(data.filePath);

            try
            {
                propBuilder = new PropertyBuilder(mPropParser, mTypeMaker, mDbCommand, null);
                // One PropertyCreator call serves the whole run, because every key in itemList is
                // read with the same device type.
                propBuilder.PropertyCreator(data.itemData.devType);

                using (this.mSw = new StreamWriter(data.filePath))
                {
                    settings = new XmlWriterSettings();
                    settings.Indent = true;
                    settings.IndentChars = "\t";
                    settings.CloseOutput = false;
                    writer = XmlWriter.Create(mSw, settings);

                    writer.WriteStartDocument(true);
                    writer.WriteStartElement("html");
                    MakeReportHeader(writer, data.reportTitle);
                    writer.WriteStartElement("body");
                    writer.WriteElementString("h1", ReportBuilder.BuildReportName(data.reportTitle));
                    writer.WriteElementString("p",
                        string.Format("{0} {1}, {2} {3}",
                        CultureResources.GetString("s_generatedOn"),
                        this.mDateTime,
                        CultureResources.GetString("s_byUser"),
                        this.mUserName));

                    action = XmlElementAction.closed;
                    // Each device adds an equal share of 1.0, so with 4 keys the form sees 0.25,
                    // 0.5, 0.75 and 1.0. An empty list gives a step of positive infinity without
                    // error, and the loop then does not run.
                    progressStep = 1.0 / data.itemList.Count;
                    progressCurrVal = 0;
                    // Subtitles are written as h5 headings before any device record.
                    foreach(string subTitle in data.reportSubTitle)
                    {
                        writer.WriteElementString("h5", subTitle);
                    }
                    foreach (int devIx in data.itemList)
                    {
                        // A fresh node-data object for each key gives GenerateSingleDeviceData the
                        // shared template paired with this device's key.
                        nodeData = new TMenuNodeData();
                        nodeData.menuTemplate = data.itemData;
                        nodeData.devKeyValue = devIx;

                        GenerateSingleDeviceData(nodeData, propBuilder, writer, null);
                        if (action == XmlElementAction.opened)
                        {
                            writer.WriteEndElement();
                            action = XmlElementAction.closed;
                        }
                        progressCurrVal += progressStep;
                        data.form.ProgressValue = progressCurrVal;
                        // Checked after the record is written, so a stop takes effect after the
                        // current device. The break still reaches the closing calls below, so the
                        // file ends well formed.
                        if (data.form.ProcessStopped)
                        {
                            break;
                        }
                    }

                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteEndDocument();
                    writer.Flush();
                    writer.Close();
                }
            }
            finally
            {
                // Runs on completion, stop and exception alike, so the progress dialog does not
                // stay open.
                data.form.CloseDialog();
            }
        }

        /// <summary>
        /// Writes the head: a style element whose text is the CSS resource, a meta element
        /// declaring UTF-8 content, and a title that matches the h1. The CSS goes in through
        /// WriteValue, so any &lt; or &amp; in it is escaped.
        /// </summary>
        private void MakeReportHeader(XmlWriter writer, string title)
        {
            writer.WriteStartElement("head");
            writer.WriteStartElement("style");
            writer.WriteAttributeString("type", "text/css");
            writer.WriteAttributeString("media", "screen, print");
            this.InsertText("ATS1000A_ReportStyle.css", writer);
            writer.WriteEndElement();
            writer.WriteStartElement("meta");
            writer.WriteAttributeString("http-equiv", "Content-Type");
            writer.WriteAttributeString("content", "text/html; charset=UTF-8");
            writer.WriteEndElement();
            writer.WriteElementString("title", ReportBuilder.BuildReportName(title));
            writer.WriteEndElement();
        }

        #endregion

        #region Privates

        /// <summary>
        /// Puts one space and the localized report-header text after the given name; a title of
        /// Zones becomes Zones, a space, then that text.
        /// </summary>
        private static string BuildReportName(string deviceName)
        {
            return string.Format("{0} {1}",
                deviceName,
                CultureResources.GetString("s_reportHeader"));
        }

        /// <summary>
        /// Visits a node, then its children, depth-first, sharing prevDevType by ref so an h3
        /// caption appears only when the type changes, compared without case. Keyed nodes get
        /// records inside a lazily opened "devices" div. For example, a captioned parent of type A
        /// with children A key 1, A key 2 and captioned B key 3 gives h3 A, a div holding records 1
        /// and 2, then h3 B after closing that div, then a new div holding record 3.
        /// </summary>
        private void GenerateDeviceData(ref string prevDevType, TreeNode node, 
            PropertyBuilder probBuilder, XmlWriter writer, bool recursive, bool userRpt, ref XmlElementAction action)
        {
            TMenuNodeData nodeData;

            nodeData = node.Tag as TMenuNodeData;
            // A node whose devType is null enters this block but is skipped inside, so it leaves
            // prevDevType unchanged and writes no caption.
            if (prevDevType == null || !prevDevType.Equals(nodeData.menuTemplate.devType, StringComparison.InvariantCultureIgnoreCase))
            {
                if (nodeData.menuTemplate.devType != null)
                {
                    // The builder is reloaded for the new type before this node's record is read,
                    // so the record and those of following nodes of the same type use this node's
                    // type.
                    probBuilder.PropertyCreator(nodeData.menuTemplate.devType);
                    prevDevType = nodeData.menuTemplate.devType;

                    if (nodeData.menuTemplate.caption != null)
                    {
                        // Closes the open devices div first, so the h3 sits outside the previous
                        // type's record group.
                        if (action == XmlElementAction.opened)
                        {
                            writer.WriteEndElement();
                            action = XmlElementAction.closed;
                        }

                        writer.WriteElementString("h3", nodeData.menuTemplate.caption);
                    }
                }
            }

            if (nodeData.devKeyValue.HasValue)
            {
                if (action != XmlElementAction.opened)
                {
                    writer.WriteStartElement("div");
                    writer.WriteAttributeString("class", "devices");
                    action = XmlElementAction.opened;
                }

                // Only child nodes reached by recursion get a subtitle, and only in user reports;
                // BuildReport already heads top-level nodes with h2 when they have a name.
                string subTitle = null;
                if (recursive)
                {
                    if (userRpt)
                    {
                        subTitle = node.Text;
                    }
                }
                GenerateSingleDeviceData(nodeData, probBuilder, writer, subTitle);
            }

            if (node.Nodes != null)
            {
                foreach (TreeNode child in node.Nodes)
                {
                    GenerateDeviceData(ref prevDevType, child, probBuilder, writer, true, userRpt, ref action);
                }
            }
        }

        /// <summary>
        /// Reads one device row, selected by menuTemplate.keyField and devKeyValue, into the
        /// builder, collects its properties as sorted ReportItems, and writes them as a "record"
        /// div made of two-item "disp_row" divs. A non-null subTitle is written as h6 before the
        /// record and starts index at 1, so no item gets the "first" classes. Extra sections follow
        /// for grid entries whose field value maps to more device data.
        /// </summary>
        private void GenerateSingleDeviceData(TMenuNodeData nodeData, 
            PropertyBuilder probBuilder, XmlWriter writer, string subTitle)
        {
            List<ReportItem> reportItemList;
            DeviceItemComp devItemComp;
            int? currKeyVal;
            string keyField;
            int index;

            reportItemList = new List<ReportItem>();
            devItemComp = new DeviceItemComp();
            currKeyVal = null;
            keyField = string.Empty;

            currKeyVal = nodeData.devKeyValue;
            keyField = nodeData.menuTemplate.keyField;

            DataStoreMgr.ReadData(probBuilder.GerPropertyMainTable(),
                keyField, currKeyVal, probBuilder, this.mDbCommand, mTypeMaker);

            probBuilder.ApplyAL(probBuilder.GetPropertyBag(), false);
            probBuilder.ApplyTypesModifiers();
            probBuilder.GetPropertyValues(reportItemList);
            // Sorting by sortOrder fixes the display order; without it items would appear in the
            // order GetPropertyValues added them.
            reportItemList.Sort(devItemComp);

            // Without a subtitle, items A, B, C give rows [A B] and [C]. After A, index is 1 and 1
            // does not equal 3, so the row stays open. After B the row closes because newline is
            // false. After C index is 3, which equals the count. Only A is written with index 0.
            index = 0;
            if (subTitle != null)
            {
                writer.WriteElementString("h6", subTitle);
                index = 1;
            }

            writer.WriteStartElement("div");
            writer.WriteAttributeString("class", "record");
            bool newline = true;
            foreach (ReportItem item in reportItemList)
            {
                if (newline)
                {
                    writer.WriteStartElement("div");
                    writer.WriteAttributeString("class", "disp_row");
                }
                this.WriteElement(writer, item, index);
                index++;
                // A row holds two items. It closes after the second one, or after a lone last item
                // so an odd count still leaves the row closed. When a subtitle set index to 1,
                // index runs one ahead of the items written, so the end test takes that start off.
                if ((!newline) || (index - (subTitle != null ? 1 : 0) == reportItemList.Count))
                {
                    writer.WriteEndElement();
                }
                newline = !newline;
            }

            // Each entry is cast to AdditionalGridData, so the list must hold only that type.
            if (nodeData.menuTemplate.gridDataList != null)
            {
                object obj;
                AdditionalGridData gridData;
                AdditionalDeviceData devData;
                PropertyBuilder builder;
                foreach (object obj1 in nodeData.menuTemplate.gridDataList)
                {
                    gridData = (AdditionalGridData)obj1;

                    // The field is read from probBuilder, not from the clone made below, for every
                    // grid entry.
                    probBuilder.GetPropertyValue(gridData.FieldName, SpecType.value, out obj);
                    // An empty field value skips only this grid entry; later grid entries and the
                    // closing of the "record" div below still run.
                    if (obj.ToString().Length == 0)
                    {
                        continue;
                    }
                    // The value must convert to a 16-bit integer: "12" becomes 12, while
                    // non-numeric or out-of-range text throws FormatException or OverflowException
                    // and ends the report. When the lookup returns false, the entry writes
                    // nothing.
                    if (gridData.FindDeviceDataByParam(Convert.ToInt16(obj, CultureInfo.InvariantCulture), out devData))
                    {
                        reportItemList.Clear();
                        // The extra device type is loaded into the clone rather than into
                        // probBuilder, which later grid entries still read their field from.
                        builder = probBuilder.Clone() as PropertyBuilder;
                        builder.PropertyCreator(devData.deviceType);
                        // The extra table is read with the same key field and key value as the
                        // main record.
                        DataStoreMgr.ReadData(devData.tableName,
                            nodeData.menuTemplate.keyField, nodeData.devKeyValue, builder, this.mDbCommand, mTypeMaker);
                        builder.GetPropertyValues(reportItemList);
                        reportItemList.Sort(devItemComp);
                        newline = true;
                        // Same two-per-row layout as the main items, but with index fixed at 1, so
                        // none of these items get the "first" classes. A row closes after the
                        // second item of a pair or at the item equal to the list's last one.
                        foreach (ReportItem item in reportItemList)
                        {
                            if (newline)
                            {
                                writer.WriteStartElement("div");
                                writer.WriteAttributeString("class", "disp_row");
                            }
                            this.WriteElement(writer, item, 1);
                            if ((!newline) || (item.Equals(reportItemList[reportItemList.Count - 1])))
                            {
                                writer.WriteEndElement();
                            }
                            newline = !newline;
                        }
                        
                        // For the three listed device types, two more sections follow: zone
                        // details, then fob details. Each comes from a builder that
                        // Utils.GetDGPDetailsPropBuilder returns for the same device key. The
                        // _1235 type selects DGP1235, and the other two select DGP1230.
                        if (devData.deviceType.Equals(
                            "WirelessDGP", StringComparison.InvariantCultureIgnoreCase)
                            || devData.deviceType.Equals(
                            "WirelessDGP_1230", StringComparison.InvariantCultureIgnoreCase)
                            ||
                            devData.deviceType.Equals(
                            "WirelessDGP_1235", StringComparison.InvariantCultureIgnoreCase))
                        {
                            if (devData.deviceType.Equals(
                                "WirelessDGP_1235", StringComparison.InvariantCultureIgnoreCase))
                            {
                                builder = Utils.GetDGPDetailsPropBuilder(DGPType.DGP1235, DGPDeviceType.DGPZone, 
                                    (int)nodeData.devKeyValue, mDbCommand, mPropParser, mSysExplorer).PropBuilder;
                            }
                            else
                            {
                                builder = Utils.GetDGPDetailsPropBuilder(DGPType.DGP1230, DGPDeviceType.DGPZone,
                                    (int)nodeData.devKeyValue, mDbCommand, mPropParser, mSysExplorer).PropBuilder;
                            }
                            // Cleared first, because the list still holds the previous section's
                            // items.
                            reportItemList.Clear();
                            builder.GetPropertyValues(reportItemList);
                            reportItemList.Sort(devItemComp);
                            newline = true;
                            foreach (ReportItem item in reportItemList)
                            {
                                if (newline)
                                {
                                    writer.WriteStartElement("div");
                                    writer.WriteAttributeString("class", "disp_row");
                                }
                                this.WriteElement(writer, item, 1);
                                if ((!newline) || (item.Equals(reportItemList[reportItemList.Count - 1])))
                                {
                                    writer.WriteEndElement();
                                }
                                newline = !newline;
                            }
                            if (devData.deviceType.Equals(
                                "WirelessDGP_1235", StringComparison.InvariantCultureIgnoreCase))
                            {
                                builder = Utils.GetDGPDetailsPropBuilder(DGPType.DGP1235, DGPDeviceType.DGPFob,
                                    (int)nodeData.devKeyValue, mDbCommand, mPropParser, mSysExplorer).PropBuilder;
                            }
                            else
                            {
                                builder = Utils.GetDGPDetailsPropBuilder(DGPType.DGP1230, DGPDeviceType.DGPFob,
                                    (int)nodeData.devKeyValue, mDbCommand, mPropParser, mSysExplorer).PropBuilder;
                            }
                            reportItemList.Clear();
                            builder.GetPropertyValues(reportItemList);
                            reportItemList.Sort(devItemComp);
                            newline = true;
                            foreach (ReportItem item in reportItemList)
                            {
                                if (newline)
                                {
                                    writer.WriteStartElement("div");
                                    writer.WriteAttributeString("class", "disp_row");
                                }
                                this.WriteElement(writer, item, 1);
                                if ((!newline) || (item.Equals(reportItemList[reportItemList.Count - 1])))
                                {
                                    writer.WriteEndElement();
                                }
                                newline = !newline;
                            }
                        }

                    }
                }
            }
            // Closes the "record" div opened before the item loop; every row div has already been
            // closed, including after an odd item count.
            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes a name span and, when item.value is not null, a value span. Index 0 adds "first"
        /// to both spans' classes, and propHeader adds "section" to the name span only. For
        /// example, index 0 with propHeader gives "name first section" and "value first". The four
        /// branches cover every combination, so the name span always gets a class.
        /// </summary>
        private void WriteElement(XmlWriter writer, ReportItem item, int index)
        {
            writer.WriteStartElement("span");
            if ((index == 0) && !item.propHeader)
            {
                writer.WriteAttributeString("class", "name first");
            }
            else if ((index != 0) && !item.propHeader)
            {
                writer.WriteAttributeString("class", "name");
            }
            else if ((index != 0) && item.propHeader)
            {
                writer.WriteAttributeString("class", "name section");
            }
            else if ((index == 0) && item.propHeader)
            {
                writer.WriteAttributeString("class", "name first section");
            }
            // WriteValue escapes the text, and the colon follows the description inside the same
            // span.
            writer.WriteValue(item.description);
            writer.WriteValue(":");
            writer.WriteEndElement();
            if (item.value != null)
            {
                writer.WriteStartElement("span");
                if (index == 0)
                {
                    writer.WriteAttributeString("class", "value first");
                }
                else
                {
                    writer.WriteAttributeString("class", "value");
                }
                // A hidden item shows six asterisks in place of its value, even when that value is
                // empty.
                if (item.hide)
                {
                    writer.WriteValue("******");
                }
                else if (item.value == string.Empty)
                {
                    writer.WriteValue("\u00A0");
                }
                else
                {
                    writer.WriteValue(item.value);
                }
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Runs readKeySql and returns the first column of the first row, or null when no rows come
        /// back. The cast unboxes, so the column must come back as a boxed int; a long, a decimal
        /// or DBNull throws InvalidCastException.
        /// </summary>
        private int? GetKeyValue(string readKeySql)
        {
            List<object[]> readKey = null;

            readKey = DBMgr.GetArray(this.mDbCommand, readKeySql);
            if (readKey.Count == 0)
            {
                return null;
            }
            return (int)readKey[0][0];
        }

        /// <summary>
        /// Copies the resource to destFilePath plus a backslash and the name, and skips the copy
        /// when that file already exists, even if its content differs. CreateNew makes the open
        /// fail if the file appears between the check and the create. The copy goes in 1000-byte
        /// chunks until Read returns 0, writing only the bytes actually read.
        /// </summary>
        private void CreateFile(string resFileName, string destFilePath)
        {
            string fullfileName;
            byte[] readBuf;

            fullfileName = destFilePath + "\\" + resFileName;
            if (File.Exists(fullfileName))
            {
                return;
            }
            using (LoaderStream stream = new LoaderStream(resFileName))
            {
                readBuf = new byte[1000];
                using (FileStream writeFile = new FileStream(fullfileName, FileMode.CreateNew))
                {
                    while (true)
                    {
                        int read = stream.Read(readBuf, 0, readBuf.Length);
                        if (read == 0)
                        {
                            break;
                        }
                        writeFile.Write(readBuf, 0, read);
                    }
                }
            }
        }

        /// <summary>
        /// Streams the resource into the writer as text in 1000-byte chunks. ASCII decodes one byte
        /// per character, so a chunk boundary never splits a character, and any byte above 127
        /// comes out as '?'.
        /// </summary>
        private void InsertText(string resFileName, XmlWriter writer)
        {
            int read;
            byte[] readBuf;
            System.Text.ASCIIEncoding encoder;
            string buf;

            using (LoaderStream stream = new LoaderStream(resFileName))
            {
                readBuf = new byte[1000];
                encoder = new System.Text.ASCIIEncoding();
                while (true)
                {
                    read = stream.Read(readBuf, 0, readBuf.Length);
                    if (read == 0)
                    {
                        break;
                    }
                    buf = encoder.GetString(readBuf, 0, read);
                    writer.WriteValue(buf);
                }
            }
        }
        #endregion
    }

    /// <summary>
    /// Gives two independent cursors over a SecurityRights object's lists, one through each
    /// explicitly implemented interface, so a caller casts to the interface it needs. The
    /// enumerators are taken in the constructor, so adding to or removing from either list
    /// afterwards makes the next MoveNext throw InvalidOperationException. Changing an item's
    /// AccessRight does not.
    /// </summary>
    class SecurityRightsEnum : ISecurityMenuItemsEnumerator, ISecurityMenuGroupsEnumerator
    {
        SecurityRights mSecurityRights;
        System.Collections.IEnumerator mSecurityMenuList;
        System.Collections.IEnumerator mSecurityMenuGroup;

        public SecurityRightsEnum(SecurityRights securityRights)
        {
            mSecurityRights = securityRights;
            mSecurityMenuList = (System.Collections.IEnumerator)this.mSecurityRights.MenuItems.GetEnumerator();
            mSecurityMenuGroup = (System.Collections.IEnumerator)this.mSecurityRights.GroupItems.GetEnumerator();
        }

        #region ISecurityMenuItemsEnumerator Members

        /// <summary>
        /// Meaningful only after MoveNext has returned true.
        /// </summary>
        ISecurityMenuItem ISecurityMenuItemsEnumerator.Current
        {
            get 
            {
                return (ISecurityMenuItem)this.mSecurityMenuList.Current;
            }
        }

        bool ISecurityMenuItemsEnumerator.MoveNext()
        {
            return (this.mSecurityMenuList.MoveNext());
        }

        void ISecurityMenuItemsEnumerator.Reset()
        {
            this.mSecurityMenuList.Reset();
        }

        #endregion
        #region ISecurityMenuGroupsEnumerator Members

        ISecurityMenuGroup ISecurityMenuGroupsEnumerator.Current
        {
            get 
            {
                return (ISecurityMenuGroup)this.mSecurityMenuGroup.Current;
            }
        }

        bool ISecurityMenuGroupsEnumerator.MoveNext()
        {
            return this.mSecurityMenuGroup.MoveNext();
        }

        void ISecurityMenuGroupsEnumerator.Reset()
        {
            this.mSecurityMenuGroup.Reset();
        }

        #endregion
    }

    /// <summary>
    /// Builds a flat list of menu rights and a list of groups from the device tree: groups for
    /// captioned tree nodes, plus panel, user and log groups. Every right starts as granted.
    /// SetSecurityRights overwrites the rights from an ISecurityMenuValue, and GetStatus answers
    /// lookups by group and item code.
    /// </summary>
    class SecurityRights
    {
        XmlDeviceTreeParser mXmlTreeParser;
        List<ISecurityMenuItem> mRightsList;
        List<ISecurityMenuGroup> mGroupsList;

        /// <summary>
        /// Id joins item code and group with a dot, so code cmiEdit in group G has Id cmiEdit.G.
        /// SetSecurityRights and GetStatus both look rights up in this form.
        /// </summary>
        class MenuItem : ISecurityMenuItem
        {
            private string itemId;
            private string itemCaption;
            private bool itemRight;
            private string itemGroupId;

            public MenuItem(string id, string caption, string groupId, bool right)
            {
                itemId = id;
                itemCaption = caption;
                itemRight = right;
                itemGroupId = groupId;
            }

            #region ISecurityMenuItem Members

            public string Id
            {
                get 
                {
                    return string.Format("{0}.{1}", this.itemId, this.itemGroupId);
                }
            }

            public string Name
            {
                get 
                {
                    return this.itemCaption;
                }
            }

            public string GroupId
            {
                get 
                {
                    return this.itemGroupId;
                }
            }

            public bool AccessRight
            {
                get
                {
                    return this.itemRight;
                }
                set
                {
                    this.itemRight = value;
                }
            }

            #endregion
        }

        /// <summary>
        /// Stored in the group list as ISecurityMenuGroup, so each entry is a boxed copy whose
        /// members are reachable only through that interface.
        /// </summary>
        struct GroupItem : ISecurityMenuGroup
        {
            private string groupId;
            private string name;
            private string parentGroup;
            public GroupItem(string GroupId, string Name, string ParentGroup)
            {
                groupId = GroupId;
                name = Name;
                parentGroup = ParentGroup;
            }

            #region ISecurityMenuGroup Members

            string ISecurityMenuGroup.GroupId
            {
                get 
                {
                    return this.groupId;
                }
            }

            string ISecurityMenuGroup.Name
            {
                get 
                {
                    return this.name;
                }
            }

            string ISecurityMenuGroup.ParentGroup
            {
                get 
                {
                    return this.parentGroup;
                }
            }

            #endregion
        }

        /// <summary>
        /// Returns the live list itself, so callers see the same items that SetSecurityRights
        /// updates.
        /// </summary>
        public List<ISecurityMenuItem> MenuItems
        {
            get
            {
                return this.mRightsList;
            }
        }

        public List<ISecurityMenuGroup> GroupItems
        {
            get
            {
                return this.mGroupsList;
            }
        }

        /// <summary>
        /// BuildDeviceTree must run before BuildSecurityLists reads GetTreeList, hence this order
        /// in the constructor.
        /// </summary>
        public SecurityRights(XmlDeviceTreeParser menuTreeParser)
        {
            mXmlTreeParser = menuTreeParser;
            mXmlTreeParser.BuildDeviceTree();
            mRightsList = new List<ISecurityMenuItem>();
            mGroupsList = new List<ISecurityMenuGroup>();

            this.BuildSecurityLists();
        }

        /// <summary>
        /// Tree items are added in the order GetTreeList enumerates its entries, and the event-log
        /// rights are appended last.
        /// </summary>
        private void BuildSecurityLists()
        {
            foreach (KeyValuePair<string, DL500GUI.MenuTreeData> td in this.mXmlTreeParser.GetTreeList())
            {
                if (td.Value.MenuTree != null)
                {
                    this.BuildList(td.Value.MenuTree);
                }
            }
            this.AddEventLogItems();
        }

        /// <summary>
        /// Walks every descendant of node depth-first, but not node itself; each child's Tag must
        /// be TNodeData, or reading devType throws. A typed node with a caption gets an edit right
        /// and a group. The panel and user types also get edit and new rights plus a localized
        /// group, so a captioned panel node adds its edit right and a group twice. Each context
        /// menu item becomes a granted right.
        /// </summary>
        private void BuildList(TreeNode node)
        {
            TNodeData data;

            foreach (TreeNode childNode in node.Nodes)
            {
                data = childNode.Tag as TNodeData;
                if (data.devType != null)
                {
                    if (data.caption != null)
                    {
                        this.AddItem(data.devType, "cmiEdit", true);
                        this.AddGroup(data.devType, data.caption, null);
                    }
                    if (data.devType.Equals(DL500GUI.Reflection.GlobalData.panelDevice, StringComparison.InvariantCultureIgnoreCase))
                    {
                        this.AddItem(data.devType, "cmiEdit", true);
                        this.AddItem(data.devType, "cmiNew", true);
                        this.AddGroup(data.devType, CultureResources.GetString("PANEL_NAME"), null);
                    }
                    else if (data.devType.Equals(DL500GUI.Reflection.GlobalData.userDevice, StringComparison.InvariantCultureIgnoreCase))
                    {
                        this.AddItem(data.devType, "cmiEdit", true);
                        this.AddItem(data.devType, "cmiNew", true);
                        this.AddGroup(data.devType, CultureResources.GetString("USERS_NAME"), null);
                    }
                    if (data.contextMenuItems != null)
                    {
                        foreach (string menuItem in data.contextMenuItems)
                        {
                            this.AddItem(data.devType, menuItem, true);
                        }
                    }
                }
                // Recurses only into children that have children of their own; childless children
                // are fully handled in this loop.
                if (childNode.Nodes.Count > 0)
                {
                    this.BuildList(childNode);
                }
            }
        }


        private void AddEventLogItems()
        {
            this.AddItem(DL500GUI.Reflection.GlobalData.logDevice, "cmiGetEvents", true);
            this.AddItem(DL500GUI.Reflection.GlobalData.logDevice, "cmiReport", true);
            this.AddItem(DL500GUI.Reflection.GlobalData.logDevice, "cmiDelete", true);
            this.AddGroup(DL500GUI.Reflection.GlobalData.logDevice, CultureResources.GetString("LOG_NAME"), null);
        }

        /// <summary>
        /// The caption comes from the localized string "s_" plus the code, for example s_cmiEdit.
        /// When that lookup returns null, the code itself becomes the caption.
        /// </summary>
        private void AddItem(string groupId, string itemCode, bool right)
        {
            string name;

            name = string.Format("s_{0}", itemCode);
            name = CultureResources.GetString(name);
            if (name == null)
            {
                name = itemCode;
            }
            MenuItem item = new MenuItem(itemCode, name,
                groupId, right);
            this.mRightsList.Add(item);
        }

        private void AddGroup(string groupId, string groupCaption, string parent)
        {
            GroupItem group = new GroupItem(groupId, groupCaption, parent);
            this.mGroupsList.Add(group);
        }

        /// <summary>
        /// A null argument leaves every right as it is. Otherwise each item, duplicates included,
        /// is checked against securityMenu by its dotted Id, so items sharing an Id end up with the
        /// same right.
        /// </summary>
        public void SetSecurityRights(ISecurityMenuValue securityMenu)
        {
            if (securityMenu == null) { return; }
            for (int i = 0; i < this.mRightsList.Count; i++)
            {
                MenuItem mi = (MenuItem)this.mRightsList[i];
                mi.AccessRight = securityMenu.HasAccess(mi.Id);
            }
        }

        /// <summary>
        /// A null group counts as allowed. Otherwise the Id is rebuilt as itemCode.groupId and
        /// matched without case; the first match decides, and no match gives false. Before
        /// SetSecurityRights, GetStatus("G", "cmiEdit") is true when a cmiEdit right exists for
        /// group G and false for a code never added.
        /// </summary>
        public bool GetStatus(string groupId, string itemCode)
        {
            if (groupId == null)
            {
                return true;
            }

            foreach (MenuItem mi in this.mRightsList)
            {
                if (mi.Id.Equals(string.Format("{0}.{1}", itemCode, groupId),
                    StringComparison.InvariantCultureIgnoreCase))
                {
                    return mi.AccessRight;
                }
            }

            return false;
        }
    }
}
