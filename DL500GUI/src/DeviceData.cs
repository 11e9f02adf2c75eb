/*
 * Holds a table name and a description name as a read-only pair; both are set only through the
 * constructor, and a default instance holds null for each.
 */
namespace DL500GUI
{
    struct DeviceData
    {
        string tableName;
        string descriptionName;

        public DeviceData(string tableName, string descriptionName)
        {
            this.tableName = tableName;
            this.descriptionName = descriptionName;
        }

        public string TableName
        {
            get { return tableName; }
        }

        public string DescriptionName
        {
            get { return descriptionName; }
        }
    }
}
