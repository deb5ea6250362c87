using System;

namespace Valnenix.PowerControls.Types.SharePoint
{
    /// <summary>A list field: its column name, display name and the row ordinal (wide items) that holds it.</summary>
    public class FieldColumn
    {
        public FieldColumn(string name, string displayName, byte rowOrdinal)
        {
            Name = name;
            DisplayName = displayName;
            RowOrdinal = rowOrdinal;
        }

        public string Name { get; private set; }
        public string DisplayName { get; private set; }
        public byte RowOrdinal { get; private set; }
    }

    /// <summary>A list field as the web services describe it.</summary>
    public struct WSFieldColumn
    {
        public WSFieldColumn(string type, string name, string displayName, string colName, byte rowOrdinal)
        {
            Type = type;
            Name = name;
            DisplayName = displayName;
            ColName = colName;
            RowOrdinal = rowOrdinal;
        }

        public string Type { get; set; }
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public string ColName { get; set; }
        public byte RowOrdinal { get; set; }
    }

    /// <summary>A link from a document to another item: the target's server-relative url and id.</summary>
    public class TargetLinkInfo
    {
        public TargetLinkInfo(string targetUrl, Guid targetId)
        {
            TargetURL = targetUrl;
            TargetId = targetId;
        }

        public string TargetURL { get; private set; }
        public Guid TargetId { get; private set; }
    }
}
