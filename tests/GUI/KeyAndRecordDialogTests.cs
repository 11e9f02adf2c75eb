/*
 * Drives the encryption key dialog and the add-record dialog as a user would: filling boxes,
 * pressing OK, and reading the dialog result and the data returned. CheckKey is also tested on its
 * own; it returns null for a valid key.
 */
using System;
using System.Windows.Forms;
using Ace.Ats;
using DL500GUI;
using DL500GUI.Reflection;
using Xunit;
using static DL500.Tests.GUI.DialogTestHelp;

namespace DL500.Tests.GUI
{
    public class KeyAndRecordDialogTests
    {
        /// <summary>
        /// 'thirteen char' has 13 characters, one over the limit. The accented e is not ASCII, and
        /// the tab is not printable.
        /// </summary>
        [Theory]
        [InlineData("", false)]
        [InlineData("a", true)]
        [InlineData("Key 1 ~!@#$%", true)]
        [InlineData("thirteen char", false)]
        [InlineData("caf\u00e9", false)]
        [InlineData("tab\tkey", false)]
        public void EncryptionKeyIsOneToTwelvePrintableAsciiCharacters(string key, bool valid)
        {
            Assert.Equal(valid, ChangeEncryptionKeyForm.CheckKey(key) == null);
        }

        [Fact]
        public void EncryptionKeyFormKeepsWrongKeysAndGivesKeysThePanelTakes()
        {
            using (var form = new ChangeEncryptionKeyForm())
            {
                form.Show();
                Find<TextBox>(form, "keyOneBox").Text = "first key";
                Find<TextBox>(form, "keyTwoBox").Text = "";
                // Pressing OK with an empty second key leaves the dialog open and shows an error.
                Click(form, "okBtn");
                Assert.Equal(DialogResult.None, form.DialogResult);
                Assert.NotEqual(string.Empty, Find<Label>(form, "errorLabel").Text);

                Find<TextBox>(form, "keyTwoBox").Text = "second key 2";
                Click(form, "okBtn");
                Assert.Equal(DialogResult.OK, form.DialogResult);
                // The two accepted keys must combine into a 16-byte panel key.
                Assert.Equal(16, AtsAdvancedPanel.MakeEncryptionKey(form.KeyOne, form.KeyTwo).Length);
            }
        }

        [Theory]
        [InlineData("nrFirst", 0, 0)]
        [InlineData("nrAtPos", 5, 5)]
        [InlineData("nrRange", 3, 9)]
        public void AddRecordDialogGivesTheModeAndItsNumbers(string modeName, int from, int to)
        {
            var mode = (ENewRec)Enum.Parse(typeof(ENewRec), modeName);
            using (var form = new AddNewRecord(mode))
            {
                form.Show();
                // From is 5 for the at-position mode and 3 otherwise; to is 9 in every case.
                Find<NumericUpDown>(form, "fromNumber").Value = 3 + (mode == ENewRec.nrAtPos ? 2 : 0);
                Find<NumericUpDown>(form, "toNumber").Value = 9;
                Click(form, "okBtn");

                TAddType data = form.GetAddRecData();
                Assert.Equal(DialogResult.OK, form.DialogResult);
                // The first mode ignores both boxes and gives 0, 0. The at-position mode gives 5
                // for both ends. Only the range mode keeps 3 to 9.
                Assert.Equal(new[] { (int)mode, from, to }, new[] { (int)data.addType, data.fromRange, data.toRange });
            }
        }

        [Fact]
        public void AddRecordDialogRefusesARangeThatRunsBackwards()
        {
            using (var form = new AddNewRecord(ENewRec.nrRange))
            {
                form.Show();
                Find<NumericUpDown>(form, "fromNumber").Value = 9;
                Find<NumericUpDown>(form, "toNumber").Value = 3;
                // A range from 9 to 3 runs backwards, so OK must not close the dialog.
                Click(form, "okBtn");
                Assert.Equal(DialogResult.None, form.DialogResult);
            }
        }
    }
}
