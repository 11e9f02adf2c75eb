/*
 * Supplies a property display name looked up in CultureResources by key each time DisplayName is
 * read, rather than a fixed string.
 */
using System.ComponentModel;
using DL500.Config;

namespace DL500.Utilities
{
    public class LocalizedDisplayNameAttribute : DisplayNameAttribute
    {
        private readonly string resourceName;

        public LocalizedDisplayNameAttribute(string resourceName)
        {
            this.resourceName = resourceName;
        }

        public override string DisplayName
        {
            get
            {
                return CultureResources.GetString(resourceName);
            }
        }
    }
}
