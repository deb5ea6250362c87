namespace Valnenix.PowerControls.Types.SharePoint
{
    /// <summary>A user of the target site collection as its web services report it.</summary>
    public class SharePointWSUser
    {
        public int ID { get; set; }
        public string Sid { get; set; }
        public string Name { get; set; }
        public string LoginName { get; set; }
        public string Email { get; set; }
        public int Flags { get; set; }
        public bool IsDomainGroup { get; set; }
    }

    /// <summary>A group of the target site collection as its web services report it.</summary>
    public class SharePointWSGroup
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public int OwnerID { get; set; }
        public bool OwnerIsUser { get; set; }
    }
}
