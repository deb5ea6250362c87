using System;

namespace Valnenix.PowerControls.Types.SharePoint.SPDeployment
{
    /// <summary>Object types of a package; the names equal the side files' SPDeploymentObjectType names.</summary>
    public enum DeploymentObjectType { Site, Web, List, ListItem, Folder, File }

    /// <summary>The package's XML files; the names are the file names.</summary>
    public enum DeploymentFileType { ExportSettings, LookupListMap, Manifest, Requirements, RootObjectMap, SystemData, UserGroup, ViewFormsList }

    /// <summary>Numeric as the content database's tp_ModerationStatus; names equal SPModerationStatusType.</summary>
    public enum ModerationStatusType { Approved = 0, Denied = 1, Pending = 2, Draft = 3, Scheduled = 4 }

    /// <summary>Names equal the requirements file's SPRequirementObjectType.</summary>
    public enum RequirementObjectType { FeatureDefinition }

    public enum DictionaryEntryAccess { ReadOnly, ReadWrite }

    /// <summary>Access letter of a MetaInfo entry ("name:TA|value").</summary>
    public enum MetaInfoDictionaryEntryAccess { ReadWrite = 'W', ReadOnly = 'R', Ignore = 'X' }

    /// <summary>Type letter of a MetaInfo entry; the names parse into SPDictionaryEntryValueType.</summary>
    public enum MetaInfoDictionaryEntryValueType { String = 'S', Integer = 'I', Boolean = 'B', Time = 'T', Double = 'D', StringVector = 'V' }

    /// <summary>tp_Type of a view or form web part.</summary>
    public enum WebPartTypes : byte { ViewWebPart = 0, FormWebPart = 1 }

    /// <summary>Type of a user resource definition.</summary>
    public enum UserResourceType { STRING = 0, BINARY = 1 }
}
