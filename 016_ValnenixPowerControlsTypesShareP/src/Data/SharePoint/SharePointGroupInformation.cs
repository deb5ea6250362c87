namespace Valnenix.Data.SharePoint
{
    /// <summary>One Groups row of a source content database (site collection group).</summary>
    public class SharePointGroupInformation
    {
        public int ID { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public int Owner { get; set; }
        public bool OwnerIsUser { get; set; }
        public string RequestEmail { get; set; }
        public int Flags { get; set; }
    }
}
