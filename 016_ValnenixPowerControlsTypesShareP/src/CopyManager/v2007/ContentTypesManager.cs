/*
 * Works out which content types a source or target list holds and which content type a copied item
 * should get in the target list. Each list's content type table comes from a data provider and is
 * filtered to rows whose Class column is 'True'. GetListContentTypeInfo turns those rows into a
 * dictionary keyed by content type id string. GetTargetContentTypeId then matches a source item's
 * id against the target dictionary. Other helpers check whether an id is visible in a target site
 * by its scope, or map well-known ids to resource folder names. All members are static, keep no
 * state between calls, and log start and end in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Valnenix.Data;
using Valnenix.Diagnostics;
using Valnenix.Data.SharePoint;

namespace Valnenix.PowerControls.Types.SharePoint.CopyManager.v2007
{
    public class ContentTypesManager
    {
        /// <summary>
        /// The private constructor stops instances from being created, so the class is reached only
        /// through its static methods.
        /// </summary>
        private ContentTypesManager() { }

        /// <summary>
        /// Asks the paste provider for the target list's content type table and reduces it to the
        /// dictionary built by GetListContentTypeInfo; a null table is reported through LogAndThrow
        /// before Select is reached.
        /// </summary>
        internal static Dictionary<string, ContentTypeIdInfo> GetTargetListContentTypes(Guid siteId, Guid webId, Guid listId, ISharePointPasteDataProvider pasteDataProvider)
        {
            const string methodName = "ContentTypesManager::GetTargetListContentTypes";
            Logger.MethodStart(methodName);
            Dictionary<string, ContentTypeIdInfo> contentTypes = null;

            try
            {
                // The using disposes the table as soon as the dictionary is built, so only the
                // ContentTypeIdInfo values outlive this call.
                using (DataTable contentTypesTable = pasteDataProvider.GetContentTypes(siteId, webId, listId))
                {
                    if (contentTypesTable == null)
                    {
                        SharePointStaticFunctions.LogAndThrow(methodName, "Couldn't get the ContentTypeUsage data for the passed in object.", false);
                    }

                    // The filter text becomes "Class = 'True'", so only rows whose Class column is
                    // true reach the dictionary.
                    contentTypes = GetListContentTypeInfo(contentTypesTable.Select(
                        string.Format("{0} = 'True'", "Class")
                    ));
                }
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }

            return contentTypes;
        }

        /// <summary>
        /// Returns an empty dictionary, never null, for an empty row array; for duplicate ids the
        /// first row wins, and an id whose string form is exactly "0x" is never added.
        /// </summary>
        internal static Dictionary<string, ContentTypeIdInfo> GetListContentTypeInfo(DataRow[] contentTypeUsageRows)
        {
            const string methodName = "ContentTypesManager::GetListContentTypeInfo";
            Logger.MethodStart(methodName);

            Dictionary<string, ContentTypeIdInfo> contentTypes = new Dictionary<string, ContentTypeIdInfo>();

            try
            {
                foreach (DataRow row in contentTypeUsageRows)
                {
                    // The key is made from the parsed info's ContentTypeId rather than from the
                    // raw column bytes, so two rows that parse to the same id give one entry.
                    ContentTypeIdInfo contentTypeIdInfo = SharePointStaticFunctions.GetContentTypeIdInfo(DbConvert.To<byte[]>(row["ContentTypeId"]));
                    string contentTypeIdString = SharePointStaticFunctions.ConvertByteArrayToString(contentTypeIdInfo.ContentTypeId);

                    if (!contentTypes.ContainsKey(contentTypeIdString) && contentTypeIdString != "0x")
                    {
                        contentTypes.Add(contentTypeIdString, contentTypeIdInfo);
                    }
                }
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }

            return contentTypes;
        }

        /// <summary>
        /// Same filtering as the target lookup but through the copy provider; the whole usage table
        /// is also handed back through the out parameter, so the caller owns it and must dispose
        /// it.
        /// </summary>
        internal static Dictionary<string, ContentTypeIdInfo> GetSourceListContentTypes(Guid siteId, Guid webId, Guid listId, ISharePointCopyDataProvider copyDataProvider, out DataTable contentTypesTable)
        {
            const string methodName = "ContentTypesManager::GetSourceListContentTypes";
            Logger.MethodStart(methodName);
            Dictionary<string, ContentTypeIdInfo> contentTypes = null;

            try
            {
                // Not wrapped in using because the table leaves the method through the out
                // parameter.
                contentTypesTable = copyDataProvider.GetContentTypesUsageForList(siteId, webId, listId);

                if (contentTypesTable == null)
                {
                    SharePointStaticFunctions.LogAndThrow(methodName, "Couldn't get the ContentTypeUsage data for the passed in object.", false);
                }

                contentTypes = GetListContentTypeInfo(contentTypesTable.Select(
                    string.Format("{0} = 'True'", "Class")
                ));
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }

            return contentTypes;
        }

        /// <summary>
        /// Picks the target id and name in three steps, first match wins: the source id itself
        /// found in the target; a custom type whose base id is in the target; otherwise an id built
        /// from the target list. The GUID targetSiteId and the paste provider are used only in the
        /// second step.
        /// </summary>
        internal static void GetTargetContentTypeId(
            Dictionary<string, ContentTypeIdInfo> targetContentTypeIds,
            ContentTypeIdInfo sourceItemContentTypeIdInfo,
            string sourceContentType,
            Guid targetSiteId,
            Guid targetListId,
            ISharePointPasteDataProvider pasteDataProvider,
            out byte[] targetContentTypeId,
            out string targetContentType)
        {
            const string methodName = "ContentTypesManager::GetTargetContentTypeId";
            Logger.MethodStart(methodName);
            // Both outputs start null so they are assigned on every path; in the base-type step
            // the name stays null when no information row comes back.
            targetContentTypeId = null;
            targetContentType = null;

            try
            {
                string sourceContentTypeIdString = SharePointStaticFunctions.ConvertByteArrayToString(sourceItemContentTypeIdInfo.ContentTypeId);
                string sourceParentContentTypeIdString = SharePointStaticFunctions.ConvertByteArrayToString(sourceItemContentTypeIdInfo.BaseContentTypeId);

                if (targetContentTypeIds.ContainsKey(sourceContentTypeIdString))
                {
                    // The id handed back is the target's ListContentTypeId for that entry, while
                    // the name is kept from the source.
                    targetContentTypeId = targetContentTypeIds[sourceContentTypeIdString].ListContentTypeId;
                    targetContentType = sourceContentType;
                }
                else if (sourceItemContentTypeIdInfo.CustomContentTypeId && targetContentTypeIds.ContainsKey(sourceParentContentTypeIdString))
                {
                    // A derived source type is mapped onto its parent's list content type in the
                    // target, since the derived id itself is not there.
                    targetContentTypeId = targetContentTypeIds[sourceParentContentTypeIdString].ListContentTypeId;

                    // Only the first returned row's ResourceDir is used as the name; extra rows
                    // are ignored.
                    using (DataTable baseContentTypeInfoTable = pasteDataProvider.GetContentTypeInformation(targetSiteId, 1, sourceItemContentTypeIdInfo.BaseContentTypeId))
                    {
                        if (baseContentTypeInfoTable != null && baseContentTypeInfoTable.Rows.Count >= 1)
                        {
                            targetContentType = DbConvert.To<string>(baseContentTypeInfoTable.Rows[0]["ResourceDir"]);
                        }
                    }
                }
                else
                {
                    // Fallback id: one 0 byte followed by the 16 bytes of Guid.ToByteArray, so the
                    // result is always 17 bytes long with a leading 0; the source name is kept.
                    List<byte> returnValue = new List<byte>();
                    returnValue.Add(0);
                    returnValue.AddRange(targetListId.ToByteArray());
                    targetContentTypeId = returnValue.ToArray();
                    targetContentType = sourceContentType;
                }
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// True when any information row for this id and class has a null or empty Scope, or a
        /// Scope found inside targetSiteFullDirName; a null or empty table gives false.
        /// </summary>
        internal static bool ContentTypeIdExistsInTargetSite(byte[] contentTypeId, Guid siteId, int theClass, string targetSiteFullDirName, ISharePointPasteDataProvider pasteDataProvider)
        {
            const string methodName = "ContentTypesManager::ContentTypeIdExistsInTargetSite";
            Logger.MethodStart(methodName);
            bool returnValue = false;

            try
            {
                using (DataTable contentTypeInfoTable = pasteDataProvider.GetContentTypeInformation(siteId, theClass, contentTypeId))
                {
                    if (contentTypeInfoTable != null && contentTypeInfoTable.Rows.Count >= 1)
                    {
                        foreach (DataRow row in contentTypeInfoTable.Rows)
                        {
                            string contentTypeScopeValue = DbConvert.To<string>(row["Scope"]);

                            // Contains is an ordinal, case-sensitive substring test, so a Scope of
                            // "sites/a" matches a dir name of "sites/a/b" but not "Sites/A/b"; an
                            // empty scope matches any site.
                            if (string.IsNullOrEmpty(contentTypeScopeValue) || 
                                targetSiteFullDirName.Contains(contentTypeScopeValue))
                            {
                                returnValue = true;
                                // The loop stops at the first matching row, since one match is
                                // enough.
                                break;
                            }
                        }
                    }
                }
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }

            return returnValue;
        }

        /// <summary>
        /// Compares the id's string form with known id strings in order, first match wins; unknown
        /// ids, like the folder, wiki and report ids, give null.
        /// </summary>
        internal static string GetResourceDirFolderName(byte[] contentTypeId)
        {
            const string methodName = "ContentTypesManager::GetResourceDirFolderName";
            Logger.MethodStart(methodName);
            string returnValue = null;

            try
            {
                string contentTypeIdString = SharePointStaticFunctions.ConvertByteArrayToString(contentTypeId);
                // The id strings compared below come from this shared instance, not from constants
                // in this class.
                ContentTypeIds instance = ContentTypeIds.GetInstance();

                if (contentTypeIdString == instance.FOLDER_CONTENT_TYPE_ID_STRING ||
                    contentTypeIdString == instance.WIKI_CONTENT_TYPE_ID_STRING ||
                    contentTypeIdString == instance.REPORT_CONTENT_TYPE_ID_STRING)
                {
                    // These three ids are tested first and give null, the same result as an
                    // unknown id.
                    returnValue = null;
                }
                else if (contentTypeIdString == instance.ITEM_CONTENT_TYPE_ID_STRING)
                {
                    returnValue = SharePointConstants.ITEM_FOLDER_NAME;
                }
                else if (contentTypeIdString == instance.CONTACT_CONTENT_TYPE_ID_STRING)
                {
                    returnValue = SharePointConstants.CONTACT_FOLDER_NAME;
                }
                else if (contentTypeIdString == instance.FAR_EAST_CONTACT_CONTENT_TYPE_ID_STRING)
                {
                    returnValue = SharePointConstants.FAR_EAST_CONTACT_FOLDER_NAME;
                }
                else if (contentTypeIdString == instance.TASK_CONTENT_TYPE_ID_STRING)
                {
                    returnValue = SharePointConstants.TASK_FOLDER_NAME;
                }
                else if (contentTypeIdString == instance.ANNOUNCEMENT_CONTENT_TYPE_ID_STRING)
                {
                    returnValue = SharePointConstants.ANNOUNCEMENT_FOLDER_NAME;
                }
                else if (contentTypeIdString == instance.CALENDAR_CONTENT_TYPE_ID_STRING)
                {
                    // The calendar id maps to the event folder name.
                    returnValue = SharePointConstants.EVENT_FOLDER_NAME;
                }
                else if (contentTypeIdString == instance.LINK_CONTENT_TYPE_ID_STRING)
                {
                    returnValue = SharePointConstants.LINK_FOLDER_NAME;
                }
                else if (contentTypeIdString == instance.ISSUE_CONTENT_TYPE_ID_STRING)
                {
                    returnValue = SharePointConstants.ISSUE_FOLDER_NAME;
                }
                else if (contentTypeIdString == instance.OFFICE_DATA_CONNECTION_FILE_CONTENT_TYPE_ID_STRING ||
                         contentTypeIdString == instance.UNIVERSAL_DATA_CONNECTION_FILE_CONTENT_TYPE_ID_STRING)
                {
                    // The Office and universal data connection ids share one folder name.
                    returnValue = SharePointConstants.DATA_CONNECTION_FOLDER_NAME;
                }
                else if (contentTypeIdString == instance.DISCUSSION_CONTENT_TYPE_ID_STRING)
                {
                    returnValue = SharePointConstants.DISCUSSION_FOLDER_NAME;
                }
                else if (contentTypeIdString == instance.MESSAGE_CONTENT_TYPE_ID_STRING)
                {
                    returnValue = SharePointConstants.MESSAGE_FOLDER_NAME;
                }
                else if (contentTypeIdString == instance.TRANSLATION_MANAGEMENT_CONTENT_TYPE_ID_STRING)
                {
                    returnValue = SharePointConstants.TRANSLATION_DOC_FOLDER_NAME;
                }
                else if (contentTypeIdString == instance.SLIDE_CONTENT_TYPE_ID_STRING)
                {
                    returnValue = SharePointConstants.SLIDE_LIBRARY_FOLDER_NAME;
                }
                else if (contentTypeIdString == instance.PICTURE_CONTENT_TYPE_ID_STRING)
                {
                    returnValue = SharePointConstants.PICTURE_FOLDER_NAME;
                }
                else if (contentTypeIdString == instance.FORMS_CONTENT_TYPE_ID_STRING)
                {
                    returnValue = SharePointConstants.FORM_FOLDER_NAME;
                }
                else if (contentTypeIdString == instance.DOCUMENT_CONTENT_TYPE_ID_STRING)
                {
                    // The document id is the last one tested, so any earlier match takes
                    // precedence.
                    returnValue = SharePointConstants.DOCUMENT_FOLDER_NAME;
                }
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }

            // Still null here when no branch matched.
            return returnValue;
        }
    }
}
