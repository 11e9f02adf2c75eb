namespace DL500GUI
{
    /// <summary>
    /// A filter that refers to a missing object: the panel and the filter index.
    /// </summary>
    class FilterRecord
    {
        public int panelId;
        public int filterIndex;

        public FilterRecord(int panelId, int filterIndex)
        {
            this.panelId = panelId;
            this.filterIndex = filterIndex;
        }
    }
}
