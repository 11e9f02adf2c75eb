// Stands in for the designer class that Visual Studio generates from Properties/Resources.resx:
// only the image the code reads, loaded from the embedded resource DL500GUI.Properties.compare.png.
namespace DL500GUI.Properties
{
    internal static class Resources
    {
        /// <summary>
        /// Image of the compare-templates toolbar button.
        /// </summary>
        internal static System.Drawing.Bitmap compare
        {
            get { return new System.Drawing.Bitmap(typeof(Resources), "compare.png"); }
        }
    }
}
