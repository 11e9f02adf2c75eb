/*
 * Exercises three command-control views through their public calls and then checks the values they
 * hold: the status grid, the checklist of locations, and the sensor state controller. The sensor
 * test uses in-file fakes for the check and the view.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using DL500.CommandControl;
using DL500.Utilities;
using Xunit;

namespace DL500.Tests.CommandControl
{
    public class ViewTests
    {
        [Fact]
        public void StatusGridShowsTheFlagsOfTheDeviceRow()
        {
            // These are three distinct 1x1 bitmaps, so Assert.Same and Assert.Equal can tell which
            // status image a cell holds.
            Image on = new Bitmap(1, 1), off = new Bitmap(1, 1), none = new Bitmap(1, 1);
            var grid = CustomDataGrid.Create(null);
            // The collection is taken before any columns or rows are added and is read live
            // afterwards.
            var rows = ((DataGridView)grid).Rows;
            grid.SetStatusImages(on, off, none);
            grid.InitControl(true);
            grid.AddTextColumn("Name", "devName");
            grid.AddStatusColumn("Alarm", "ALARM");
            grid.AddStatusColumn("Fault", "FAULT");
            grid.AddImageRow("Zone 7", 7);
            grid.AddImageRow("Zone 9", 9);

            // The update is keyed by 9, the second argument of AddImageRow, and not by the row
            // position. The assertion below expects Alarm to be on, so the lower-case "alarm" key
            // must match the "ALARM" column. TAMPER has no column and is expected to change no
            // cell.
            grid.UpdateStatuses(9, new Dictionary<string, bool> { { "alarm", true }, { "FAULT", false }, { "TAMPER", true } });

            Assert.Equal(new object[] { "Zone 9", on, off }, new[] { rows[1].Cells[0].Value, rows[1].Cells[1].Value, rows[1].Cells[2].Value });
            // Row 0 (Zone 7) got no update, so it keeps the none image.
            Assert.Same(none, rows[0].Cells[1].Value);

            rows[1].Selected = true;
            // Selecting row position 1 is expected to yield 9, the id given to AddImageRow.
            Assert.Equal(new[] { 9 }, grid.GetSelectedRows());

            grid.CleanUp();
            // CleanUp is expected to put the updated cell back to the none image.
            Assert.Same(none, rows[1].Cells[1].Value);
        }

        [Fact]
        public void CheckListGivesTheCheckedEntries()
        {
            var list = new ToolStripCheckList();
            list.UpdateList(new List<LocationItemData> { new LocationItemData(4, 1, "Hall"), new LocationItemData(6, 2, "Office") });
            // GetSelectedItems is read without parentheses and is empty before anything is
            // checked.
            Assert.Empty(list.GetSelectedItems);

            list.ChangeSelectedList(CheckState.Checked);

            // The first constructor argument of each LocationItemData is what comes back, in list
            // order.
            Assert.Equal(new[] { 4, 6 }, list.SelectedItems);
            // Captions are joined with ", " in the same order.
            Assert.Equal("Hall, Office", list.GetSelectedCaptions());
        }

        [Fact]
        public void SensorPositionsFollowTheDgpIndex()
        {
            var control = new FakeSensorCheck();
            var view = new FakeSensorView();
            // This is one status device with id 3 that holds a single DGP record with Index 2.
            var dgps = new StatusDeviceData { Id = 3, DeviceList = new List<RecordData> { new RecordData { Index = 2 } } };

            // Constructing the controller alone is expected to read the states and push them to
            // the view, since nothing raises RefreshClick.
            new SensorStateController(control, view, new List<StatusDeviceData> { dgps });

            // The fake's keys 3 and 20 are expected back as 35 and 276 for DGP index 2. The
            // controller therefore renumbers the keys rather than passing the dictionary through.
            Assert.Equal(new[] { 35, 276 }, new List<int>(view.Shown.Keys).ToArray());
        }

        class FakeSensorCheck : ISensorStateCheck
        {
            /// <summary>
            /// This returns the same two sensors for any dgpIndex: key 3 with default values and
            /// key 20 with RSSI -60.
            /// </summary>
            public IDictionary<int, WirelessSensorData> ReadSensorsState(int dgpIndex)
            {
                return new Dictionary<int, WirelessSensorData> { { 3, new WirelessSensorData() }, { 20, new WirelessSensorData { RSSI = -60 } } };
            }

            public void Dispose() { }
        }

        class FakeSensorView : ISensorStatusView
        {
            /// <summary>
            /// This holds the dictionary from the latest RefreshStatus call.
            /// </summary>
            internal IDictionary<int, WirelessSensorData> Shown;

            /// <summary>
            /// The event is declared for the interface, and these tests never raise it.
            /// </summary>
            public event EventHandler RefreshClick;

            public void RefreshStatus(IDictionary<int, WirelessSensorData> statuses) { Shown = statuses; }
        }
    }
}
