using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using DL500.Panel.Connection;
using DL500GUI;
using Xunit;
using static DL500.Tests.GUI.DialogTestHelp;
using static DL500.Tests.Host.HostJobTests;

namespace DL500.Tests.Host
{
    /// <summary>
    /// What a new user meets in the main window's dialogs and in a conversion, with the window
    /// opened through the real DL500Api as the host example opens it.
    /// </summary>
    public class WindowDialogTests : WindowTest
    {
        public WindowDialogTests()
        {
            editor.CreatePanel();
            Show();
        }

        [Fact]
        public void ConvertToAFirmwareTheDefinitionsCannotLoadIsRefusedBeforeAnythingChanges()
        {
            editor.ActivateSystem(null);
            Sql(database, "INSERT INTO EVENT_LOG (ID_PANEL, COUNTER, TIMESTAMP, EVENT_ID, SRC_OBJECT, SRC_ID, CATEGORY, AREA_INDEX) SELECT ID_PANEL, 1, '2020-01-10 10:00:00', 1, 6, 1, 1, 1 FROM PANELS");
            string panel = "SELECT ID_NAME || ' ' || ID_FIRMWARE || ' ' || (SELECT COUNT(*) FROM EVENT_LOG) || ' ' || (SELECT COUNT(*) FROM USER_GROUPS) FROM PANELS";
            object before = Sql(database, panel);

            Assert.Throws<NotSupportedPanelException>(() => editor.Convert(1, "PR_022.022.0000"));

            Assert.Equal(before, Sql(database, panel));
            AssertDialogsAnswered();
        }

        [Fact]
        public void NewTellsARangeThatEndsBeforeItStarts()
        {
            TreeViewMS tree = Controls(window).OfType<TreeViewMS>().Single();
            tree.SelectedNode = Node(tree, "Zones");
            string error = null;
            Answer<AddNewRecord>(form =>
            {
                Find<RadioButton>(form, "rangeRadio").Checked = true;
                Find<NumericUpDown>(form, "fromNumber").Value = 9;
                Find<NumericUpDown>(form, "toNumber").Value = 7;
                Click(form, "okBtn");
                error = Find<Label>(form, "errorLabel").Text;
                Click(form, "cancelBtn");
            });

            Popup("popup_New");

            Assert.Equal("The value is out of range: 9 > 7", error);
            AssertDialogsAnswered();
        }

        /// <summary>
        /// The dialog on top, if any, but the progress of a job, which closes by itself.
        /// </summary>
        protected override IEnumerable<Form> Dialogs()
        {
            return Application.OpenForms.Cast<Form>().Where(open => open.Modal && open.Visible && !(open is ProgressDialog)).Reverse().Take(1);
        }
    }
}
