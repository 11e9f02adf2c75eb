/*
 * Checks that the GUI assembly embeds each form's layout resources under the form's full type
 * name, and its images under the names the code loads them by.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using DL500GUI;
using Xunit;

namespace DL500.Tests.GUI
{
    public class FormResourceTests
    {
        /// <summary>
        /// Each form's InitializeComponent reads its layout through ApplyResources, which throws
        /// when the form's resources are not embedded under its name.
        /// </summary>
        [Theory]
        [InlineData("SystemExplorer", "panel1.Dock")]
        [InlineData("CSAccountEditor", "OKBtn.Location")]
        [InlineData("CompareTemplatesDialog", "comboBoxLeft.Size")]
        [InlineData("DGPSensor", "OKBtn.Anchor")]
        [InlineData("DGPSensorFob", "buttonSet1.Location")]
        [InlineData("DGPSensorZone", "zonesCmb.Location")]
        [InlineData("PanelTemplateInfo", "conversionGroup.Size")]
        [InlineData("ProgressDialog", "progressBar.Size")]
        [InlineData("SchedulerForm", "panel1.Dock")]
        [InlineData("StartStopTimeDlg", "OkBtn.Location")]
        [InlineData("TaskSchedulerCtrl", "dataGridView1.Dock")]
        public void FormLayoutIsEmbeddedUnderTheFormName(string form, string key)
        {
            // Passing true makes a misspelled form name throw instead of returning null.
            Type type = typeof(SystemExplorer).Assembly.GetType("DL500GUI." + form, true);
            var resources = new ComponentResourceManager(type);
            // The invariant culture reads the neutral resource set, and the key must be present
            // there.
            Assert.NotNull(resources.GetObject(key, CultureInfo.InvariantCulture));
        }

        [Theory]
        [InlineData("Resources.zone.gif")]
        [InlineData("Resources.left_all.gif")]
        [InlineData("Resources.clock2.bmp")]
        public void ImagesAreFoundByTheNameTheCodeUses(string name)
        {
            // Bitmap(Type, string) prefixes the name with the type's namespace, so this loads
            // DL500GUI.Resources.zone.gif and the others from the assembly's manifest.
            using (var image = new Bitmap(typeof(SystemExplorer), name))
            {
                // A width of 16 shows that a real image was decoded, not just that a stream was
                // found.
                Assert.Equal(16, image.Width);
            }
        }
    }
}
