using System.Windows.Forms;
using Xunit;

// Windows Forms under mono crashes when forms are made on several threads at once, so the test
// classes run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DL500.Tests.GUI
{
    internal static class DialogTestHelp
    {
        /// <summary>
        /// The control of the given name anywhere in the form.
        /// </summary>
        public static T Find<T>(Control form, string name) where T : Control
        {
            return (T)form.Controls.Find(name, true)[0];
        }

        /// <summary>
        /// Clicks a button of a shown form, as the user does.
        /// </summary>
        public static void Click(Control form, string name)
        {
            Find<Button>(form, name).PerformClick();
        }
    }
}
