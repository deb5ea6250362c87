namespace Valnenix.PowerControls.Types.SharePoint.CopyManager.v2007.Tables
{
    /// <summary>Column names of the AllDocs/AllUserData rows an item keeps for copying (with the computed HasStream and UIVersionString).</summary>
    public static class AllDocData
    {
        public static class Column
        {
            public const string Id = "Id";
            public const string HasStream = "HasStream";
            public const string IsCurrentVersion = "IsCurrentVersion";
            public const string UIVersionString = "UIVersionString";
            public const string tp_Author = "tp_Author";
            public const string tp_Editor = "tp_Editor";
            public const string tp_HasAttachment = "tp_HasAttachment";
            public const string tp_IsCurrentVersion = "tp_IsCurrentVersion";
            public const string tp_UIVersionString = "tp_UIVersionString";
            public const string tp_isCurrent = "tp_IsCurrent";
        }
    }

    /// <summary>Column names of AllDocVersions rows.</summary>
    public static class AllDocVersionsData
    {
        public static class Column
        {
            public const string MetaInfo = "MetaInfo";
            public const string Version = "Version";
        }
    }

    /// <summary>Column names of web-part personalization rows.</summary>
    public static class WpPersonalizationData
    {
        public static class Column
        {
            public const string tp_Level = "tp_Level";
        }
    }
}

namespace Valnenix.PowerControls.Types.SharePoint.CopyManager.v2007
{
    /// <summary>Storage column names the folder reader looks up.</summary>
    public static class SPWebService
    {
        public static class StorageSchema
        {
            public static class Columns
            {
                public const string ContentTypeId = "tp_ContentTypeId";
                public const string InstanceID = "tp_InstanceID";
            }
        }
    }
}
