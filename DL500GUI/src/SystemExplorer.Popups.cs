/*
 * Handlers for the explorer's tree context menu, plus the helpers they call. The sync report asks
 * the active system control for per-record-type differences and writes them as an HTML page.
 * New-record handlers add records through a dialog or the data store, then rebuild the selected
 * node's children and select the new one. Panel deletion removes the selected root nodes, their
 * records and their event log entries, then refreshes the views. The scheduler part answers the
 * scheduler form's date callback by reading calendars, exceptions, actions and action lists from
 * the database into per-day task lists.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Xml;
using System.Collections;

using DL500GUI.Reflection;

using DL500.Api;
using DL500.Utilities;
using DL500.Panel.Connection;
using DL500.Panel.Connection.Synchronization;
using DL500.Config;
using System.IO;
using System.Diagnostics;
using DL500.DB;
using System.Data.Common;
using DL500.Panel.Template;

namespace DL500GUI
{
    internal partial class SystemExplorer : Form, IDBEditor
	{
        #region Sync report
        /// <summary>
        /// Writes the synchronization report for the selected panel to filePath and opens it. Panel
        /// exceptions are caught and handled here rather than passed to the caller. After an
        /// incorrect-panel or read-only-config recovery, the report is retried and this call
        /// returns without writing anything itself.
        /// </summary>
        private void DoSyncReport( string filePath )
        {
			string reportTitle = CultureResources.GetString( "SYNCHRONIZATION_REPORT_TITLE" );
			int cbIndex = -1;
			IList<SynchronizeReport> report = null;
            try
            {
				// The panel index is assigned before the call that can throw, so the catch block
				// can pass it to IncorrectPanelExceptionService.
				cbIndex = GetSelectedCBPanelIndex();
				report = activeSystemControl.SynchronizeReport( cbIndex );
            }
            catch( ProgressDialogException ex )
            {
				// The report runs behind a progress dialog, so the real failure is the wrapped
				// inner exception. Its type selects one of three recovery paths.
				var ipe = ex.InnerException as IncorrectPanelException;
                var ipce = ex.InnerException as IncorrectPanelConfigException;
				
                if( ipe != null )
                {
                    string strVersion;
                    // A true result means the user accepted the correction. A non-empty strVersion
                    // asks for the panel to be converted to that version first. The report is then
                    // regenerated by a recursive call, which may prompt again if the panel is
                    // still rejected.
                    if( IncorrectPanelExceptionService( ipe, cbIndex, out strVersion ) )
                    {
                        if( strVersion != "" )
                            ConvertPanelToVersion( GetSelectedCBPanelIndex(), strVersion );

                        DoSyncReport( filePath );
                    }
                }
                else if( ipce != null )
                {
                    string message = string.Format( "{0}\n{1}", ipce.Message, CultureResources.GetString( "SYNC_READONLY_DATA" ) );
                    // Only if the user confirms with OK does the panel master get synchronized,
                    // after which the report popup handler is run again. Cancel ends here with no
                    // report.
                    if( MessageBox.Show( this, message, CultureResources.GetString( "WARNING_NAME" ), MessageBoxButtons.OKCancel, MessageBoxIcon.Warning ) == DialogResult.OK )
                    {
                        SyncPanelMaster( false );
                        popup_SyncReport( null, null );
                    }
                }
                else
                {
					ErrorForm.Show( reportTitle, ex.InnerException );
                }
                
                // Every caught case returns here, so the file is written only when the first
                // attempt succeeds.
                return;
            }
            // A null report, which means no exception but also no data, leaves the file untouched
            // and opens nothing.
            if( report != null )
            {
                using( StreamWriter sw = new StreamWriter( filePath ) )
                {
                    XmlWriterSettings settings = new XmlWriterSettings();
                    settings.Indent = true;
                    settings.IndentChars = "\t";
                    // With CloseOutput set, closing the XmlWriter also closes the StreamWriter.
                    // The outer using then disposes an already closed stream, which is harmless.
                    settings.CloseOutput = true;

                    using( XmlWriter writer = XmlWriter.Create( sw, settings ) )
                    {
                        // The XML declaration is written as standalone, and the meta element
                        // declares UTF-8. The result is XHTML-style markup that a browser can
                        // render.
                        writer.WriteStartDocument( true );
                        writer.WriteStartElement( "html" );
                        {
                            writer.WriteStartElement( "head" );
                            writer.WriteStartElement( "meta" );
                            writer.WriteAttributeString( "http-equiv", "Content-Type" );
                            writer.WriteAttributeString( "content", "text/html; charset=UTF-8" );
                            writer.WriteEndElement();
                            writer.WriteElementString( "title", reportTitle );
                            writer.WriteEndElement();

                            writer.WriteStartElement( "body" );
                            writer.WriteElementString( "h1", reportTitle );
                            string recordTypeFormat = CultureResources.GetString( "SYNCHRONIZATION_RECORD_TYPE" );
                            string noItemsModified = CultureResources.GetString( "SYNCHRONIZATION_ITEMS_UNMODIFIED" );
                            string itemModifiedInPanel = CultureResources.GetString( "SYNCHRONIZATION_ITEM_MODIFIED_IN_PANEL" );
                            string itemModifiedInDatabase = CultureResources.GetString( "SYNCHRONIZATION_ITEM_MODIFIED_IN_DATABASE" );
                            string itemModifiedInBoth = CultureResources.GetString( "SYNCHRONIZATION_ITEM_MODIFIED_IN_BOTH" );
                            foreach( SynchronizeReport sr in report )
                            {
                                // The heading text comes from a resource key built from the record
                                // type. For example, a RecordType of Zones looks up
                                // SYNCHRONIZATION_RECORD_TYPE_Zones.
                                writer.WriteElementString( "h2", CultureResources.GetString( string.Format( "SYNCHRONIZATION_RECORD_TYPE_{0}", sr.RecordType ) ) );
                                if( sr.Count == 0 )
                                {
                                    writer.WriteElementString( "p", noItemsModified );
                                }
                                else
                                {
                                    writer.WriteStartElement( "ul" );
                                    foreach( SynchronizeReportItem item in sr.GetItems() )
                                    {
                                        // Each of the three localized strings takes the item index
                                        // as placeholder {0}. Any status other than Panel,
                                        // Database or Both adds no list entry.
                                        switch( item.Status )
                                        {
                                            case RecordChangedStatus.Panel:
                                                writer.WriteElementString("li", string.Format(itemModifiedInPanel, item.Index));
                                                break;
                                            case RecordChangedStatus.Database:
                                                writer.WriteElementString("li", string.Format(itemModifiedInDatabase, item.Index));
                                                break;
                                            case RecordChangedStatus.Both:
                                                writer.WriteElementString("li", string.Format(itemModifiedInBoth, item.Index));
                                                break;
                                        }
                                    }
                                    writer.WriteEndElement();
                                }
                            }
                            writer.WriteEndElement();
                        }
                        writer.WriteEndElement();
                        writer.WriteEndDocument();
                        writer.Flush();
                        writer.Close();
                    }

                    // No program may open the report; it stays written all the same.
                    try
                    {
                        // Process.Start on a file path opens it with the program associated with
                        // its extension, usually the default browser for .html.
                        Process.Start( filePath );
                    }
                    catch
                    {
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Returns the device key of the first root node in the programming tree, which is the
        /// first panel. It throws if the tree has no nodes or the node tag carries no key.
        /// </summary>
        private int GetPanelKey()
        {
			var ctl = mLeftPanelList.GetViewControl( TabPageType.programmingTree . ToString() );
            var tree = (TreeViewMS)ctl;
            var tn = tree.Nodes[0];
            var tnData = tn.Tag as TMenuNodeData;
            return tnData.devKeyValue.Value;
        }

        #region time correction

        private void popup_SetTime( object s, EventArgs e )
        {
        }

        #endregion

        #region New on location

        /// <summary>
        /// Opens the add-on-location dialog for the selected node's device type. If it closes with
        /// OK, the node's children are rebuilt and the newly created record is selected. The dialog
        /// receives two callbacks, AddNewLocationChanged and AddNewRecOnLocation, through which it
        /// drives the actual record creation.
        /// </summary>
        private void popup_NewOnLocation( object s, EventArgs e )
        {
			try
			{
                var selectedNode = (TMenuNodeData)((TreeNode)GetActiveTree ( ) . SelectedNodes [ 0 ] ) . Tag;

                // The current device count and the template's maximum postfix are passed to the
                // dialog to bound how many records it may add.
                var deviceCount = GetDeviceCount( selectedNode );
                
                string maxValuePrefix;
                int maxValuePostfix;
                
                mCurrentDeviceParser . GetDeviceData( selectedNode.menuTemplate.devType, out maxValuePrefix, out maxValuePostfix );
                
                Dictionary<string, DeviceLocation> locationsList = null;

                bool isBoostOn = false;
                int dbVersion = GetSelectedCBPanelData().DBVersion;
                // The boost option applies only when the panel database version is at least 0x13
                // and the selected node's device type is ATS_BOOST.
                if ( dbVersion >= 0x13 && selectedNode.menuTemplate.devType == ATSDevices.ATS_BOOST.ToString() )
                    isBoostOn = true;
                
                // The candidate locations come from the node's device type and its numeric filter
                // parameter.
                locationsList = BuildLocationList( selectedNode.menuTemplate.devType, (int)selectedNode . filterParam , false );

                int sysOption = (int)Utils.GetPanelTableValue( mDbCommand, GetSelectedCBPanelId(), "SYO_DEFAULTS" );
                
                
                AddNewRecOnLocation newRecLocationForm =
                    new AddNewRecOnLocation( locationsList, 
                                             new OnAddNewLocationChanged( AddNewLocationChanged ),
                                             new OnNewRecAdding( AddNewRecOnLocation ),
                                             deviceCount, 
                                             maxValuePostfix,
                                             isBoostOn, 
                                             selectedNode.menuTemplate.devType );
                
                newRecLocationForm . StartPosition = FormStartPosition . CenterParent;
                
                if( newRecLocationForm.ShowDialog() != DialogResult.OK )
                    return;
                
                Cursor.Current = Cursors.WaitCursor;

                // BeginUpdate suspends tree repainting while the children are rebuilt. It is
                // paired with the EndUpdate below.
                GetActiveTree().BeginUpdate();
               
                //work for adding a record
                DeviceTreeBuilder.RefreshTreeNodeChilds( (TreeNode)GetActiveTree().SelectedNodes[0], mDbCommand,mCurrentTypeMaker );

				// The new node is located by comparing its sort field with the index the dialog
				// reports as last created.
				SelectTreeNodeBySortField( ( (TreeNode)GetActiveTree() . SelectedNodes[0] ) . Nodes, newRecLocationForm . LastCreatedIndex );

                GetActiveTree().EndUpdate();

                Cursor.Current = Cursors.Default;
 
				// Filters are checked again because the record set under the panel has changed.
				CheckFiltersValidity( GetSelectedCBPanelId() );
            }
            catch( Exception ex )
            {
                Trace.WriteLine( ex.Message );
                MessageBox.Show( this, ex.Message, CultureResources.GetString("s_error"), MessageBoxButtons.OK, MessageBoxIcon.Error );
            }
        }

        #endregion

        #region Add new
        
        /// <summary>
        /// Adds one record of the selected node's type at the first free position, as requested by
        /// nrFirst. On success the node's children are refreshed and the new record is selected.
        /// </summary>
        private void popup_New( object s, EventArgs e )
        {
             try
             {
				var treeNode = (TMenuNodeData)((TreeNode)GetActiveTree() . SelectedNodes[0]) . Tag;

				List<int> recordIndices;
				var resultIndex = DataStoreMgr.AddNewRecService( treeNode,
				                                                 ENewRec.nrFirst, //if is possible ( ... ) add new record on firts free location
                                                                 this,
				                                                 out recordIndices );
                
                // A result of zero or less means no record was added, so the tree is left as it
                // is.
                if( resultIndex > 0 )
                {
                    Cursor.Current = Cursors.WaitCursor;

                    GetActiveTree().BeginUpdate();

                    DeviceTreeBuilder.RefreshTreeNodeChilds( (TreeNode)GetActiveTree().SelectedNodes[0], mDbCommand,mCurrentTypeMaker );

            		// The returned index is the new record's sort field, which is used to find and
            		// select its node.
            		SelectTreeNodeBySortField( ( (TreeNode)GetActiveTree() . SelectedNodes[0] ) . Nodes, resultIndex );
				
                    GetActiveTree().EndUpdate();

                    Cursor.Current = Cursors.Default;
					
					CheckFiltersValidity( GetSelectedCBPanelId() );
				}
            }
            catch( Exception ex )
            {
                Trace.WriteLine( ex.Message );
                MessageBox.Show( this, ex.Message, CultureResources.GetString("s_error"), MessageBoxButtons.OK, MessageBoxIcon.Error );
            }
        }
        #endregion

		void popup_PanelDelete( object s, EventArgs e )
		{
			DeletePanel( false, false );
		}

        
        #region Remove panel
        /// <summary>
        /// Deletes every selected root panel node, with its database records and event log entries.
        /// With silent set, no confirmation is asked. With selectNode set, the first root node is
        /// added to the selection before deleting. Errors are shown in a message box, and the
        /// cursor is always reset.
        /// </summary>
        private void DeletePanel( bool silent, bool selectNode )
        {
			var ctl = mLeftPanelList.GetViewControl( TabPageType.programmingTree . ToString() );
			var tree = (TreeViewMS)ctl;
			if( selectNode ) 
			{
				// If the tree is empty it is rebuilt first, so that Nodes[0] exists to be
				// selected.
				if( tree . Nodes . Count == 0 )
					RefreshTreeAfterSynch();
				tree . SelectedNodes . Add( tree . Nodes [ 0 ] );
			}

            try
            {
                bool bIsDataChanged = false;

				Cursor.Current = Cursors.WaitCursor;

				// Process should start from the last element in the selected nodes list.
				var selectedNodes = new System.Collections.ArrayList();
				// The selection is copied first because node.Remove changes the tree while the
				// loop is still running.
				selectedNodes . AddRange( tree . SelectedNodes );
				for( int i = selectedNodes.Count - 1 ; i >= 0 ; i-- )
				{
					var node = (TreeNode)selectedNodes[ i ];
					var selectedNode = node.Tag as TMenuNodeData;

					string text = string.Format( CultureResources.GetString( "s_deleteReletedDevices" ), node.Text );
					if( !silent )
					{
						// Each node gets its own Yes/No prompt. Answering No skips only that
						// panel, and the loop carries on with the rest.
						if( MessageBox.Show( text,
																CultureResources.GetString( "WARNING_NAME" ),
																MessageBoxButtons.YesNo,
																MessageBoxIcon.Warning,
																MessageBoxDefaultButton.Button1, 0 ) == DialogResult.Yes )
						{
							// Event log entries are removed before the panel record, while the
							// panel's device key can still be read from the node tag.
							mEventLogMgr.RemoveAllEventsFromLog( selectedNode.devKeyValue.Value, false );

							DataStoreMgr.DeletePanelRec( node, null, mDbCommand );
							node.Remove();
							bIsDataChanged = true;
						}
					}
					else
					{
						mEventLogMgr.RemoveAllEventsFromLog( selectedNode.devKeyValue.Value, true );

						DataStoreMgr.DeletePanelRec( node, null, mDbCommand );
						node.Remove();

						bIsDataChanged = true;
					}
				}

				// When the last panel is gone, the selection and all property grids are cleared so
				// that nothing refers to removed nodes.
				if( tree . Nodes . Count == 0 )
				{
					tree . SelectedNodes . Clear();

					mPropGrids.RemoveAll();
				}

                // The views are refreshed only if at least one panel was actually deleted, so
                // declining every prompt leaves the tree untouched.
                if( bIsDataChanged )
                {
                    (mUserToolStrip as UserToolStripBuilder).ClearUserGroupList();

					mLeftPanelList.RefreshActiveView( mActiveSystemId, GetSelectedCBPanelIndex(), GetSelectedCBPanelData() . DBVersion, null );

					// Selection moves to the last remaining root node. If no panels remain, the
					// stored index of the newly added panel is reset to -1.
					if( tree.Nodes.Count > 0 )
						tree.SelectedNode = tree.Nodes[ tree.Nodes.Count - 1 ];
					else 
						mNewAddedPanelIndex = -1;

					UpdateFWVersionStatus( GetSelectedCBPanelIndex() );

                    GetPanelList( mActiveSystemId );
                }

				// Any active text filter is applied again, so the rebuilt tree matches the filter
				// the user entered.
				if( mTreeFilterText != null && mTreeFilterText . Length > 0 )
					FilterMenuTree( mTreeFilterText, tree );

                CheckFiltersValidity( GetSelectedCBPanelId() );
            }
            catch( Exception ex )
            {
                Trace.WriteLine( ex.Message );
                MessageBox.Show( this, ex.Message, CultureResources.GetString("s_error"), MessageBoxButtons.OK, MessageBoxIcon.Error );
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }
        #endregion
        #region Scheduler View
        /// <summary>
        /// Opens the scheduler dialog with the calendar list from GetScheduleList and the selected
        /// node's sort field value. DateChanged is passed as the callback that supplies tasks for a
        /// date.
        /// </summary>
        private void popup_SchedulerView( object s, EventArgs e )
        {
			string tabName = null;
			DeviceMenuControlType treeType;
			var activeTreeControl = mLeftPanelList.GetActiveViewControl(out tabName, out treeType);

			var tree = (TreeViewMS)activeTreeControl;

			var selectedNode = (TreeNode)tree.SelectedNodes[ 0 ];

			var nodeData = selectedNode.Tag as TMenuNodeData;

			SchedulerForm sf = new SchedulerForm( GetScheduleList( ), nodeData.sortFieldValue, new OnDateChaged( DateChanged ) );
			sf . StartPosition = FormStartPosition.CenterParent;
			sf . ShowDialog();

        }

        /// <summary>
        /// Maps DayOfWeek onto an index where Monday is 0 and Sunday is 6. For example, Wednesday
        /// (3) gives 2, and Sunday (0) would give -1 but is forced to 6.
        /// </summary>
        int GetWeekDayIndex( DateTime date )
        {
            int index = (int)date.DayOfWeek - 1;
            if( (int)date.DayOfWeek == 0 ) index = 6;

            return index;
        }

        /// <summary>
        /// Calendar index 0 is the "all" entry added by GetScheduleList, so it merges the tasks of
        /// every calendar. Any other index queries just that calendar.
        /// </summary>
        private Dictionary<int, List<CalendarTaskData>> DateChanged( DateTime date, int slelctedCalIndex, TaskSchedulMode mode )
        {
            if( slelctedCalIndex == 0 )
            {
                var result = new Dictionary<int, List<CalendarTaskData>>();
                var calendarPropertyList = new List<ItemData>();

                // Calendars are read in descending ID_INDEX order, and that order decides which
                // calendar wins a day in the merge below.
                string SQL = string.Format( "SELECT CALENDAR_NAME, ID_INDEX FROM CALENDARS WHERE ID_PANEL = {0} ORDER BY ID_INDEX DESC",
                                            GetSelectedCBPanelId() );
                var calendars = DBMgr.GetArray( mDbCommand, SQL );

                for( int i = 0; i < calendars.Count; i++ )
                {
                    var tmpResults = DateChangedQuery( date, (int)calendars[ i ][ 1 ], mode );

                    foreach( KeyValuePair<int, List<CalendarTaskData>> pair in tmpResults )
                    {
                        // For each day key, the first calendar to give a non-empty list keeps the
                        // day. An empty list can still be filled by a later calendar. For example,
                        // if calendar 5 has no tasks on day 3 but calendar 2 does, day 3 shows
                        // calendar 2's tasks.
                        if( result.ContainsKey( pair.Key ) )
                        {
                            if( result[ pair.Key ].Count > 0 )
                                continue;
                            
                            result[ pair.Key ].AddRange( pair.Value );
                        }

                        else
                        {
                            result.Add( pair.Key, pair.Value );
                        }                         
                    }
                }

                return result;
            }

            return DateChangedQuery( date, slelctedCalIndex, mode );
        }

        /// <summary>
        /// Builds the task lists for one calendar. In Month mode the keys are day-of-month numbers,
        /// starting from date and running to the end of its month. Otherwise the keys are
        /// Monday-based weekday indexes covering seven days from date. Each day's list comes from
        /// GetTasks.
        /// </summary>
        private Dictionary<int, List<CalendarTaskData>> DateChangedQuery( DateTime date, int slelctedCalIndex, TaskSchedulMode mode )
        {
            // Missing bounds default to the whole year, from day 1 of month 1 to day 31 of month
            // 12, and a missing ACTIVE flag defaults to 0, meaning inactive. The first row is read
            // without a check, so a calendar with the requested index must exist.
            string SQL = 
                string.Format( "SELECT " +
                               "   ID_CALENDAR " +
                               " , CASE WHEN START_DAY   IS NULL THEN 1  ELSE START_DAY   END " +
                               " , CASE WHEN STOP_DAY    IS NULL THEN 31 ELSE STOP_DAY    END " +
                               " , CASE WHEN START_MONTH IS NULL THEN 1  ELSE START_MONTH END " +
                               " , CASE WHEN STOP_MONTH  IS NULL THEN 12 ELSE STOP_MONTH  END " +
                               " , CASE WHEN ACTIVE      IS NULL THEN 0  ELSE ACTIVE      END " +
                               "FROM CALENDARS " +
                               "WHERE ID_INDEX = {0} AND ID_PANEL = {1}",
                               slelctedCalIndex,
                               GetSelectedCBPanelId() );
            
            var calendar = DBMgr.GetArray( mDbCommand, SQL );

            var scheduleProperties = new PropertyBuilder( mCurrentDeviceParser, mCurrentTypeMaker, mDbCommand, null );
            scheduleProperties.PropertyCreator( ATSDevices.CalendarDev.ToString() );
            // Loads the calendar device's properties once, and GetTasks then reads them for every
            // day in the loop.
            DataStoreMgr.ReadData( scheduleProperties.GerPropertyMainTable(), 
                                   "ID_CALENDAR",
                                   (int)calendar[ 0 ][ 0 ],
                                   scheduleProperties,
                                   mDbCommand,
                                   mCurrentTypeMaker );

            var criteria = new scheduleCriteria
            {
                startDay = (int)calendar[ 0 ][ 1 ],
                stopDay = (int)calendar[ 0 ][ 2 ],
                startMonth = (int)calendar[ 0 ][ 3 ],
                stopMonth = (int)calendar[ 0 ][ 4 ],
                isActive = (int)calendar[ 0 ][ 5 ] > 0
            };

            var result = new Dictionary<int, List<CalendarTaskData>>();

            if( mode == TaskSchedulMode.Month )
            {
                int month = date.Month;
                // The loop ends at the first date in the next month. For a date of 28 February in
                // a non-leap year, it adds only day 28.
                while( month == date.Month )
                {
                    var tasks = GetTasks( slelctedCalIndex, date, scheduleProperties, criteria );
                    result.Add( date.Day, tasks );

                    date = date.AddDays( 1 );
                }
            }
            else
            {
                // DayOfWeek has seven names, so exactly seven consecutive days are added. Their
                // weekday indexes never repeat, so Add cannot meet a duplicate key.
                int days = Enum.GetNames( typeof( DayOfWeek ) ).Length;
                for( int i = 0 ; i < days ; i++ )
                {
                    var tasks = GetTasks( slelctedCalIndex, date, scheduleProperties, criteria );
                    result.Add( GetWeekDayIndex( date ), tasks );
                    
                    date = date.AddDays( 1 );
                }
            }

            return result;
        }

        /// <summary>
        /// Builds one day's tasks from the calendar's weekday actions and action lists, then
        /// applies at most one matching exception list. A date the criteria reject gets an empty
        /// list.
        /// </summary>
        private List<CalendarTaskData> GetTasks( int calendalIndex, 
                                                 System.DateTime date, 
                                                 PropertyBuilder propBuilder, 
                                                 scheduleCriteria criteria )
        {
            // The time of day is dropped so that date comparisons, here and in the exception range
            // check, work on whole days.
            date = new DateTime( date.Year, date.Month, date.Day, 0, 0, 0 );
            var result = new List<CalendarTaskData>();

            if( !criteria.Check( date ) )
                return result;

            PropertySpec prop = null;

            string actionPropName = string.Empty;
            string actionListPropName = string.Empty;

            // Each weekday selects its own pair of property names on the calendar device. For
            // example, Monday reads MonActions and MonActionLists.
            switch( date.DayOfWeek )
            {
                case DayOfWeek.Monday:
                    actionPropName = "MonActions";
                    actionListPropName = "MonActionLists";
                break;

                case DayOfWeek.Tuesday:
                    actionPropName = "TuActions";
                    actionListPropName = "TuActionLists";
                break;

                case DayOfWeek.Wednesday:
                    actionPropName = "WenActions";
                    actionListPropName = "WenActionLists";
                break;

                case DayOfWeek.Thursday:
                    actionPropName = "ThuActions";
                    actionListPropName = "ThuActionLists";
                break;

                case DayOfWeek.Friday:
                    actionPropName = "FriActions";
                    actionListPropName = "FriActionLists";
                break;

                case DayOfWeek.Saturday:
                    actionPropName = "SatActions";
                    actionListPropName = "SatActionLists";
                break;

                case DayOfWeek.Sunday:
                    actionPropName = "SunActions";
                    actionListPropName = "SunActionLists";
                break;
            }

            propBuilder.GetPropertySpec( actionPropName, out prop );
            var actionIds = prop . Value as DeviceDataCollection;
            foreach( UIDeviceData actionId in actionIds )
            {
                var res = GetActionData( actionId );
                if( res != null )
                {
                    res . WeekDay = date.DayOfWeek;
                    result.Add( res );
                }
            }

            propBuilder.GetPropertySpec( actionListPropName, out prop );
            var actionListIds = prop . Value as DeviceDataCollection;
            foreach( UIDeviceData actionListId in actionListIds )
            {
                var res = GetActionListData( actionListId );
                // An inactive action list returns null and is skipped; the remaining action
                // lists for this day are still processed.
                if( res == null )
                    continue;

                foreach( var item in res )
                    if( item != null ) item . WeekDay = date.DayOfWeek;

                result.AddRange( res );
            }

            propBuilder.GetPropertySpec( "exceptionList", out prop );
            var exceptionListIds = prop . Value as DeviceDataCollection;
            // Exception lists are tried from last to first. A null result means the exception does
            // not cover this date, so the next one is tried. The first exception that covers the
            // date ends the loop.
            for( int i = exceptionListIds.Count - 1 ; i >= 0 ; i-- )
            {
                bool substituteTmp = false;
                var exceptionListId = exceptionListIds[ i ];

                var resExceptions = GetExceptionListData( exceptionListId, date, out substituteTmp );
                if( resExceptions == null )
                    continue;

                // A covering exception that is switched off returns an empty array with no
                // substitute flag. It ends the search without changing the day's regular tasks.
                if( resExceptions.Length == 0 && !substituteTmp )
                    break;

                foreach( var item in resExceptions )
                    if( item != null ) item . WeekDay = date.DayOfWeek;

                // A substitute exception replaces the day's regular actions and action lists. A
                // non-substitute exception adds its tasks to them.
                if( substituteTmp )
                    result.Clear();

                result.AddRange( resExceptions );

                break;
            }

            return result;
        }

        /// <summary>
        /// Builds a date and steps the day down until it is valid. For year 2023, month 2, day 31,
        /// it tries 31, 30 and 29, then returns 28 February. If no day from the given one down to 1
        /// is valid, for example because the month is out of range, it returns null.
        /// </summary>
        private DateTime? GetProperDateTime( int year, int month, int day )
        {
            while( true )
            {
                try
                {
                    return new DateTime( year, month, day );
                }
                catch( ArgumentOutOfRangeException )
                {
                    day--;
                    if( day <= 0 ) return null;
                }
            }
        }

        /// <summary>
        /// Returns null when the exception does not cover dateTime. It returns an empty array when
        /// the exception covers the date but is inactive. Otherwise it returns the exception's
        /// active actions and action-list actions, each marked with the exception's name.
        /// substitute reports whether these tasks should replace the regular ones.
        /// </summary>
        private CalendarTaskData[] GetExceptionListData( UIDeviceData data, 
                                                         DateTime dateTime,
                                                         out bool substitute )
        {
            substitute = false;
            var resultList = new List<CalendarTaskData>();

            var builder = new PropertyBuilder( mCurrentDeviceParser, mCurrentTypeMaker, mDbCommand, null );
            builder.PropertyCreator( ATSDevices.ExceptionDev.ToString() );
            DataStoreMgr.ReadData( builder.GerPropertyMainTable(),
                                   "ID_EXCEPTION",
                                   data.Id,
                                   builder,
                                   mDbCommand,
                                   mCurrentTypeMaker );

            #region get context
            PropertySpec prop = null;
            string SQL =
                string.Format( "SELECT " +
                               "   START_DAY " +
                               " , START_MONTH " +
                               " , STOP_DAY " +
                               " , STOP_MONTH " +
                               " , CASE WHEN YEAR IS NULL THEN DATEPART(year,GETDATE()) ELSE YEAR END " +
                               " , CASE WHEN SUN IS NULL THEN 0 ELSE SUN END  as SUN " +
                               " , CASE WHEN MON IS NULL THEN 0 ELSE MON END  as MON " +
                               " , CASE WHEN TUE IS NULL THEN 0 ELSE TUE END  as TUE " +
                               " , CASE WHEN WED IS NULL THEN 0 ELSE WED END  as WED " +
                               " , CASE WHEN THU IS NULL THEN 0 ELSE THU END  as THU " +
                               " , CASE WHEN FRI IS NULL THEN 0 ELSE FRI END  as FRI " +
                               " , CASE WHEN SAT IS NULL THEN 0 ELSE SAT END  as SAT " +
                               "FROM EXCEPTIONS WHERE ID_EXCEPTION = {0}", data.Id );
            var context = DBMgr.GetArray( mDbCommand, SQL );

            // The start and stop dates use the year of dateTime, with days clamped to the end of
            // the month. For example, a stop of 31 April becomes 30 April.
            var sDate = GetProperDateTime( dateTime.Year, (int)context[0][1], (int)context[0][0] );
            var eDate = GetProperDateTime( dateTime.Year, (int)context[0][3], (int)context[0][2] );

            var activeDay = new bool[7];
            activeDay[(int)DayOfWeek.Sunday] = (int)context[0][5] > 0;
            activeDay[(int)DayOfWeek.Monday] = (int)context[0][6] > 0;
            activeDay[(int)DayOfWeek.Tuesday] = (int)context[0][7] > 0;
            activeDay[(int)DayOfWeek.Wednesday] = (int)context[0][8] > 0;
            activeDay[(int)DayOfWeek.Thursday] = (int)context[0][9] > 0;
            activeDay[(int)DayOfWeek.Friday] = (int)context[0][10] > 0;
            activeDay[(int)DayOfWeek.Saturday] = (int)context[0][11] > 0;

            #endregion

            // A null bound makes the lifted comparison false, so that bound does not exclude the
            // date. The date must also fall in the exception's year and on one of its enabled
            // weekdays.
            if( dateTime < sDate || dateTime > eDate || dateTime.Year != (int)context[0][4] || !activeDay[(int)dateTime.DayOfWeek] )
                return null;

            #region check if acitve
            builder.GetPropertySpec( "ACTIVATION", out prop );
            // An inactive exception returns before SUBSTITUTE is read, so substitute stays false
            // in that case.
            if( (int)prop.Value == 0 ) // false
                return resultList.ToArray();
            #endregion

            #region get context actions
            builder.GetPropertySpec( "Actions", out prop );
            var actionIds = prop . Value as DeviceDataCollection;
            foreach( UIDeviceData actionId in actionIds )
            {
                var res = GetActionData( actionId );
                if( res != null )
                {
                    res . Exception = true;
                    res . ExceptionName = data.Name;
                    resultList.Add( res );
                }
            }
            #endregion

            #region get context action lists
            builder.GetPropertySpec( "ActionLists", out prop );
            var actionListIds = prop . Value as DeviceDataCollection;
            foreach( UIDeviceData actionListId in actionListIds )
            {
                var res = GetActionListData( actionListId );
                if( res == null )
                    continue;

                foreach( var item in res )
                {
                    if( item != null )
                    {
                        item . Exception = true;
                        item . ExceptionName = data.Name;

                        item . ActionList = true;
                        // Tasks from an action list are tagged with both the exception name and
                        // the list name, so the scheduler can show where each task came from.
                        item . ActionListName = actionListId . Name;
                    }
                }

                resultList.AddRange( res );
            }
            #endregion

            #region get context substitute
            builder.GetPropertySpec( "SUBSTITUTE", out prop );
            if( (int)prop.Value == 1 ) // true 
                substitute = true;
            #endregion

            return resultList.ToArray();
        }

        /// <summary>
        /// Loads one action device. It returns null when ACTIVATION is 0. Otherwise it returns a
        /// task holding the integer START_TIME, the function text if there is one, and the action's
        /// name.
        /// </summary>
        private CalendarTaskData GetActionData( UIDeviceData data )
        {
            var builder = new PropertyBuilder( mCurrentDeviceParser, mCurrentTypeMaker, mDbCommand, null );
            builder.PropertyCreator( ATSDevices.ActionDev.ToString() );
            DataStoreMgr.ReadData( builder.GerPropertyMainTable(),
                                   "ID_ACTION",
                                   data.Id,
                                   builder,
                                   mDbCommand,
                                   mCurrentTypeMaker );
            
            PropertySpec prop = null;
            builder.GetPropertySpec( "ACTIVATION", out prop );
            if( (int)prop.Value == 0 ) // false
                return null;

            builder.GetPropertySpec( "START_TIME", out prop );
            var resultAction = new CalendarTaskData();
            resultAction.Time = (int)prop.Value;

            builder.GetPropertySpec( "function", out prop );
            if( prop.Value != null )
                resultAction.Function = prop.Value.ToString();

            resultAction.Name = data.Name;

            return resultAction;
        }

        /// <summary>
        /// Loads one action list. It returns null when the list's ACTIVATION is 0. Otherwise it
        /// returns its active actions, each tagged with the list name, and skips inactive actions.
        /// </summary>
        private CalendarTaskData[] GetActionListData( UIDeviceData data )
        {
            var resultList = new List<CalendarTaskData>();

            var builder = new PropertyBuilder( mCurrentDeviceParser, mCurrentTypeMaker, mDbCommand, null );
            builder.PropertyCreator( ATSDevices.ActionListDev.ToString() );
            DataStoreMgr.ReadData( builder.GerPropertyMainTable(),
                                   "ID_LIST",
                                   data.Id,
                                   builder,
                                   mDbCommand,
                                   mCurrentTypeMaker );
            
            PropertySpec prop = null;
            builder.GetPropertySpec( "ACTIVATION", out prop );
            if( (int)prop.Value == 0 ) // false
                return null;

            builder.GetPropertySpec( "Actions", out prop );
            var actionIds = prop . Value as DeviceDataCollection;
            foreach( UIDeviceData actionId in actionIds )
            {
                var resultAction = GetActionData( actionId );
                if( resultAction != null )
                {
                    resultAction.ActionListName = data.Name;
                    resultAction.ActionList = true;
                    resultList.Add( resultAction );
                }
            }

            return resultList.ToArray();
        }

        /// <summary>
        /// Lists the panel's calendars for the scheduler's selector. The first entry is a localized
        /// "all" item with index 0, which DateChanged treats as "merge every calendar".
        /// </summary>
        private List<ItemData2> GetScheduleList()
        {
            var result = new List<ItemData2>();

            string SQL = string.Format( "SELECT CALENDAR_NAME, ID_INDEX FROM CALENDARS WHERE ID_PANEL = {0}",
                                    GetSelectedCBPanelId() );
            var calendars = DBMgr.GetArray( mDbCommand, SQL );

            ItemData2 allItems = new ItemData2( CultureResources . GetString( "SCHEDULER_ALL" ), 0 );
            result . Add( allItems );

            for( int i = 0; i < calendars.Count; i++ )
            {
                ItemData2 id2 = new ItemData2( (string)( calendars )[i][0],
                                          (int)calendars[i][1]
                               );
                result . Add( id2 );
            }

            return result;
        }
        #endregion

    }
}
