using System.Globalization;
using System.Resources;

namespace DL500.Config
{
    /// <summary>
    /// Localized texts of the program, looked up by key in the culture of the calling thread.
    /// </summary>
    public static class CultureResources
    {
        private static readonly ResourceManager resources = new ResourceManager("DL500.Config.Strings", typeof(CultureResources).Assembly);

        /// <summary>Text of the key, or null when the key is unknown.</summary>
        public static string GetString(string name)
        {
            return resources.GetString(name, CultureInfo.CurrentUICulture);
        }

        /// <summary>Text of the key with the arguments put in its place holders.</summary>
        public static string Format(string name, params object[] args)
        {
            return string.Format(CultureInfo.CurrentCulture, GetString(name) ?? name, args);
        }
    }
}
