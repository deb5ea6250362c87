using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml;
using Service.Types;
using Valnenix.PowerControls.Types.SharePoint;

namespace Valnenix.Data.SharePoint
{
    /// <summary>
    /// What a copy asks of the target farm (the transfer service and the farm's web services): principals,
    /// templates, features, fields, content types, views, recycle bin, paths, and the package import.
    /// </summary>
    public partial interface ISharePointWSDataProvider
    {
        TargetInformation TargetInformation();
        List<SharePointWSUser> GetSiteUsers();
        List<SharePointWSGroup> GetSiteGroups();
        ReadOnlyCollection<int> GetMeetingInstances();
        bool DirNameLeafNamePathExists(string dirName, string leafName, out int? id);
        string GetTemplateNameById(int id, int lcid);
        string GetTemplateNameByIdAndVersion(int id, int lcid, int compatibilityLevel);
        bool DeleteSiteCollection(string siteCollectionUrl);
        /// <summary>Feature ids in lower-case "D" format: all the farm has, and those active on the site collection.</summary>
        void GetFeatures(out HashSet<string> allFeatures, out HashSet<string> siteFeatures);
        Dictionary<Guid, PCSPFieldType> GetFieldsByLanguage(List<Guid> fieldIds, Uri siteCollectionUrl, int lcid, List<Guid> featureIds, ContentTypeFeatureFlags flags);
        Dictionary<Guid, PCSPFieldType> GetFieldsByLanguageAndVersion(List<Guid> fieldIds, Uri siteCollectionUrl, int lcid, int compatibilityLevel, List<Guid> featureIds, ContentTypeFeatureFlags flags);
        Dictionary<string, Dictionary<string, ContentTypeInformation>> GetContentTypesInformation(List<string> contentTypeIds, Uri siteCollectionUrl, List<Guid> featureIds, ContentTypeFeatureFlags flags);
        Dictionary<string, Dictionary<string, ContentTypeInformation>> GetContentTypesInformationWithVersion(List<string> contentTypeIds, Uri siteCollectionUrl, List<Guid> featureIds, ContentTypeFeatureFlags flags, int compatibilityLevel);
        string GetListFeatureFieldsForTarget(int webTemplate, Guid? featureId, int listTemplate);
        string GetListFeatureFieldsByLanguage(int webTemplate, Guid? featureId, int listTemplate, int lcid);
        string GetListFeatureFieldsByVersion(int webTemplate, Guid? featureId, int listTemplate, int compatibilityLevel);
        string GetListFeatureFieldsByLanguageAndVersion(int webTemplate, Guid? featureId, int listTemplate, int lcid, int compatibilityLevel);
        string GetListBaseTypeFieldsForTarget(int baseType);
        string GetListBaseTypeFieldsByLanguage(int baseType, int lcid);
        string GetListBaseTypeFieldsByVersion(int baseType, int compatibilityLevel);
        string GetListBaseTypeFieldsByLanguageAndVersion(int baseType, int lcid, int compatibilityLevel);
        Guid GetViewName(string listUrl, string viewName);
        XmlNode GetViewSchema(Guid listId, Guid viewId);
        RecycleBinItem CheckRecycleBinForItem(string dirName, string leafName, SPXSPRecycleBinItemType itemType);
        bool DeleteRecycleBinItem(Guid id);
        /// <summary>Sends the package file in chunks of chunkSize bytes and imports it on the target.</summary>
        ImportResult Import(string packagePath, CopyOptions copyOptions, int chunkSize);
    }
}
