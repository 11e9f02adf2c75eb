/*
 * Checks three things: the splash form closes when asked to before it is shown; the message box
 * answers with the button pressed; and the track bar editor reads its limits and default through a
 * time converter.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using DL500GUI;
using DL500GUI.Reflection;
using Xunit;
using static DL500.Tests.GUI.DialogTestHelp;

namespace DL500.Tests.GUI
{
    public class ProgressAndMessageTests
    {
        [Fact]
        public void SplashClosedByTheWorkerBeforeItIsShownClosesWhenShown()
        {
            using (var form = new SplashForm())
            {
                // The worker finishes before ShowDialog runs, so the close request must be kept
                // and carried out once the form is shown.
                var worker = new Thread(() => { form.ProgressValue = 0.5; form.CloseDialog(); });
                worker.Start();
                worker.Join();

                // A Windows Forms timer ticks on the dialog's message loop. After 5 seconds it
                // closes the form and records a timeout, so a hang fails the test instead of
                // blocking it.
                var guard = new System.Windows.Forms.Timer { Interval = 5000 };
                bool timedOut = false;
                guard.Tick += (s, e) => { timedOut = true; form.Close(); };
                guard.Start();
                form.ShowDialog();
                guard.Stop();

                Assert.False(timedOut);
            }
        }

        [Theory]
        [InlineData("Cancel,Convert", "ConvertBtn", DialogResult.Yes)]
        [InlineData("Cancel,OK", "CancelBtn", DialogResult.Cancel)]
        public void MessageBoxAnswersWithTheButtonPressed(string buttonNames, string pressed, DialogResult result)
        {
            // The button names are parsed into ButtonType values. Pressing the Convert button
            // answers Yes.
            var buttons = Array.ConvertAll(buttonNames.Split(','), n => (ButtonType)Enum.Parse(typeof(ButtonType), n));
            using (var box = new MsgBox("Warning", "The panel differs.", SystemIcons.Warning, buttons))
            {
                box.Show();
                Click(box, pressed);
                Assert.Equal(result, box.DialogResult);
            }
        }

        [Fact]
        public void TrackBarReadsLimitsThroughTheConverterAndKeepsAnUntouchedValue()
        {
            using (var editor = new TrackBarEditor("", "00:00:10", "01:00:00", "00:01:00", new HourMinSecConverter(), null))
            {
                var bar = Find<TrackBar>(editor, "trackBar");
                // The converter turns 00:00:10 into 10 seconds and 01:00:00 into 3600.
                Assert.Equal(new[] { 10, 3600 }, new[] { bar.Minimum, bar.Maximum });
                // An untouched editor gives back its empty start value unchanged.
                Assert.Equal("", editor.GetResult);

                editor.Show();
                // The default of 00:01:00 comes back as 60.
                Click(editor, "defaultBtn");
                Assert.Equal(60, editor.GetResult);
            }
        }
    }
}
