/*
 * Rewrites a copied document's metadata or content text so that its publishing page layout path
 * and its content type id point at the target instead of the source. TransformContentInfo does the
 * work. It first runs the whole text through the optional user data value map. For each setting it
 * then finds the first CRLF-separated line in either the "Header|value" meta-info form or the mso
 * XML element form, extracts the value and replaces it in the text. Page layout paths are mapped
 * from OldMasterUrlPath to NewMasterUrlPath, with NewHttp as the host prefix for absolute ones.
 * Content type ids are swapped through TargetListContentTypeIds. The caller sets these properties
 * before calling TransformContentInfo, and a page layout missing on the target is reported through
 * the master copy manager at most once per instance.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Text.RegularExpressions;

using Valnenix.Data;
using Valnenix.Diagnostics;
using Valnenix.PowerControls;
using Valnenix.PowerControls.Types.Enumerations;
using Valnenix.PowerControls.Types.SharePoint.CopyManager;
using Valnenix.PowerControls.Types.SharePoint.CopyManager.v2007;
using Valnenix.PowerControls.Types.SharePoint.Enumerations;

namespace Valnenix.PowerControls.Types.SharePoint.CopyManager
{
    public class MetaInfoUpdater
    {
        /// <summary>
        /// The item id labels progress reports about missing page layouts. The one-time report flag
        /// starts cleared.
        /// </summary>
        internal MetaInfoUpdater (MasterCopyManager masterCopyManager, Guid siteId, Guid itemId)
        {
            this.masterCopyManager = masterCopyManager;
            this.NonValidPageLayoutMessageDisplayed = false;
            this.sourceSiteId = siteId;
            this.sourceItemId = itemId;
        }

        /// <summary>
        /// When set, TransformContentInfo passes the entire text through GetNewValue before any
        /// other rewrite and casts the result back to string.
        /// </summary>
        internal AllUserDataValueMap AllUserDataValueMapForMetaInfo
        { get; set; }

        /// <summary>
        /// Keyed by the source content type id as the hex text from
        /// SharePointStaticFunctions.ConvertByteArrayToString. Each value's ListContentTypeId
        /// replaces that source id in the text. When this is null, content type ids are left as
        /// copied.
        /// </summary>
        internal Dictionary<string, ContentTypeIdInfo> TargetListContentTypeIds
        { get; set; }

        /// <summary>
        /// GetTargetPageLayoutPath puts layouts under this path. Layouts under OldMasterUrlPath
        /// have that prefix swapped for this one; any other layout keeps only its file name and is
        /// placed under this path.
        /// </summary>
        internal string NewMasterUrlPath
        { get; set; }

        internal string OldMasterUrlPath
        { get; set; }

        /// <summary>
        /// Combined with the mapped server-relative path when the page layout in the text is an
        /// absolute http address.
        /// </summary>
        internal string NewHttp
        { get; set; }

        /// <summary>
        /// Once true, ValidatePageLayoutExists skips both the target lookup and the report, so only
        /// the first missing layout per instance is reported.
        /// </summary>
        internal bool NonValidPageLayoutMessageDisplayed { get; set; }

        public const string VTI_CREATED_ASSOCIATE_GROUPS = "vti_createdassociategroups";
        public const string VTI_ASSOCIATE_GROUPS = "vti_associategroups";
        public const string VTI_ASSOCIATE_VISITORS_GROUP = "vti_associatevisitorgroup";
        public const string VTI_ASSOCIATE_OWNER_GROUP = "vti_associateownergroup";
        public const string VTI_ASSOCIATE_MEMBER_GROUP = "vti_associatemembergroup";

        /// <summary>
        /// Lines are selected with StartsWith, so each header must match the start of a line
        /// exactly, case included. Meta-info lines use "Name:SW|value"; content lines use an mso
        /// XML element.
        /// </summary>
        public const string PUBLISHING_PAGE_LAYOUT_META_INFO = "PublishingPageLayout:SW";
        public const string PUBLISHING_PAGE_LAYOUT_CONTENT = "<mso:PublishingPageLayout msdt:dt";
        public const string CONTENT_TYPE_ID_META_INFO = "ContentTypeId:SW";
        public const string CONTENT_TYPE_ID_CONTENT = "<mso:ContentTypeId msdt:dt";
        /// <summary>
        /// Compared case-insensitively. Its length of 7 is where the search for the slash that ends
        /// the host name starts.
        /// </summary>
        public const string HTTP = "http://";

        
        /// <summary>
        /// Reads the MetaInfo column as UTF-8 text. Returns true only when some CRLF-separated line
        /// begins with the page layout meta-info header; the XML content form is not checked here.
        /// </summary>
        internal static bool PageTypeContentsNeedUpdating(DataRow allDocsRow)
        {
            const string METHOD_NAME = "MetaInfoUpdater::PageTypeContentsNeedsUpdating";
            Logger.MethodStart(METHOD_NAME);
            bool result = false;
            string metaInfo = DbConvert.To<string>(allDocsRow["MetaInfo"], Encoding.UTF8);
            string pageLayoutString = GetMetaInfoOrContentSection(metaInfo, PUBLISHING_PAGE_LAYOUT_META_INFO);
            if (!string.IsNullOrEmpty(pageLayoutString))
            {
                result = true;
            }

            Logger.MethodEnd(METHOD_NAME);
            return result;
        }

        /// <summary>
        /// Returns the first matching line whole, header included, or null when the text is null,
        /// empty or has no match.
        /// </summary>
        internal static string GetMetaInfoOrContentSection(string metaInfoOrContentString, string sectionHeader)
        {
            const string METHOD_NAME = "MetaInfoUpdater::PageTypeContentsNeedsUpdating";
            Logger.MethodStart(METHOD_NAME);
            string foundSection = null;
            if (!string.IsNullOrEmpty(metaInfoOrContentString))
            {
                // Splits on CRLF exactly. Text that uses bare LF stays one line and matches only
                // if the whole text starts with the header.
                string[] lines = Regex.Split(metaInfoOrContentString, "\r\n"); 
                foreach (string line in lines)
                {
                    if (line.StartsWith(sectionHeader))
                    {
                        foundSection = line;
                        break;
                    }
                }
            }
            Logger.MethodEnd(METHOD_NAME);
            return foundSection;
        }

        /// <summary>
        /// Returns null or empty input unchanged. Otherwise it rewrites the page layout first and
        /// then the content type id, each only when its marker appears anywhere in the text. When a
        /// value can't be extracted, the failure is logged rather than thrown, and that part is
        /// left as it was. dirName and leafName only label log messages and progress reports.
        /// </summary>
        internal string TransformContentInfo(string oldContentInfoString, string dirName, string leafName)
        {
            const string METHOD_NAME = "MetaInfoUpdater::TransformContentInfo";
            Logger.MethodStart(METHOD_NAME);

            if (string.IsNullOrEmpty(oldContentInfoString))
            {
                Logger.MethodEnd(METHOD_NAME);
                return oldContentInfoString;
            }
            string result = oldContentInfoString;
            if (this.AllUserDataValueMapForMetaInfo != null)
            {
                result = (string)AllUserDataValueMapForMetaInfo.GetNewValue(result);
            }

            // When both forms are present the meta-info form is used; the content form is read
            // only when the meta-info header is absent.
            int indexPageLayout = result.IndexOf(PUBLISHING_PAGE_LAYOUT_META_INFO);
            int indexPageLayoutContent = result.IndexOf(PUBLISHING_PAGE_LAYOUT_CONTENT);
            if (indexPageLayout >= 0 || indexPageLayoutContent >= 0)
            {

                string pageLayoutString = null;
                if (indexPageLayout >= 0)
                {
                    string foundSection = GetMetaInfoOrContentSection(result, PUBLISHING_PAGE_LAYOUT_META_INFO);
                    pageLayoutString = GetMetaInfoSectionValue(foundSection);
                }
                else if (indexPageLayoutContent >= 0)
                {
                    string foundSection = GetMetaInfoOrContentSection(result, PUBLISHING_PAGE_LAYOUT_CONTENT);
                    pageLayoutString = GetContentSectionValue(foundSection);
                }

                if (!string.IsNullOrEmpty(pageLayoutString))
                {
                    // The value may carry a description after a comma. For example, "path, Title"
                    // yields "path". Only the part before the first comma is mapped and replaced,
                    // so the description is kept.
                    int commaIndex = pageLayoutString.IndexOf(',');
                    string fullPageLayoutPath = pageLayoutString;
                    if (commaIndex >= 0)
                    {
                        fullPageLayoutPath = pageLayoutString.Substring(0, commaIndex);
                    }
                    // An absolute http value is cut down to its server-relative path, mapped, then
                    // given the NewHttp prefix. Any other value is mapped as it stands.
                    if (!string.IsNullOrEmpty(fullPageLayoutPath) && pageLayoutString.StartsWith(HTTP, StringComparison.InvariantCultureIgnoreCase))
                    {
                        string oldHttpPageLayoutString = fullPageLayoutPath;
                        if (oldHttpPageLayoutString.IndexOf(HTTP, StringComparison.InvariantCultureIgnoreCase) >= 0)
                        {
                            // Searching from index 7 skips the scheme, so the first slash found
                            // ends the host name and the substring from it is the server-relative
                            // path.
                            int indexOfServerName = oldHttpPageLayoutString.IndexOf('/', HTTP.Length);
                            string pageLayout = oldHttpPageLayoutString.Substring(indexOfServerName, oldHttpPageLayoutString.Length - indexOfServerName);

                            string transformedPageLayout = GetTargetPageLayoutPath(pageLayout);
                            string newHttpPageLayoutString = SharePointStaticFunctions.CombineSharePointPaths(this.NewHttp, transformedPageLayout);

                            // Replaces every case-insensitive occurrence of the old path anywhere
                            // in the text, not only in the line that was found.
                            result = result.Replace(fullPageLayoutPath, newHttpPageLayoutString,
                                RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
                            // Runs after the replacement, so the text is rewritten even when the
                            // layout is missing on the target.
                            ValidatePageLayoutExists(transformedPageLayout, dirName, leafName);
                        }
                    }
                    else
                    {
                        string transformedPageLayout = GetTargetPageLayoutPath(fullPageLayoutPath);
                        result = result.Replace(fullPageLayoutPath, transformedPageLayout,
                            RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
                        ValidatePageLayoutExists(transformedPageLayout, dirName, leafName);
                    }
                }
                else
                {
                    Logger.Fail(string.Format("{0} - Failed to get the pageLayoutString in the content or metaInfo for '{1}/{2}'.  Page type document will refer to its old location.", METHOD_NAME, dirName, leafName), false);
                }
            }

            int indexContentTypeId = result.IndexOf(CONTENT_TYPE_ID_META_INFO);
            int indexContentTypeIdContent = result.IndexOf(CONTENT_TYPE_ID_CONTENT);
            // Skipped entirely when no target map is set, so the id stays as copied.
            if ((indexContentTypeId >= 0 || indexContentTypeIdContent >= 0) && this.TargetListContentTypeIds != null)
            {

                // Update the ContentTypeId in the MetaInfo where there is a .dspsettings file setting 
                // (e.g., ContentTypeId) to update!
                // Ex:  <mso:ContentTypeId msdt:dt="string">0x010100C568DB52D9D0A14D9B2FDCC96666E9F2007948130EC3DB064584E219954237AF3900C5718284BC16F240A95581F39EDA4224F4</mso:ContentTypeId>

                string contentTypeIdValue = null;
                if (indexContentTypeId >= 0)
                {
                    string foundSection = GetMetaInfoOrContentSection(result, CONTENT_TYPE_ID_META_INFO);
                    contentTypeIdValue = GetMetaInfoSectionValue(foundSection);
                } 
                else if (indexContentTypeIdContent >= 0)
                {
                    string foundSection = GetMetaInfoOrContentSection(result, CONTENT_TYPE_ID_CONTENT);
                    contentTypeIdValue = GetContentSectionValue(foundSection);
                }
                if (!string.IsNullOrEmpty(contentTypeIdValue))
                {
                    // The lookup key is the hex form of the ContentTypeId that
                    // GetContentTypeIdInfo derives from the parsed bytes, which need not equal the
                    // raw text. An id with no entry in the map is left unchanged.
                    byte[] byteArray = StringExtensions.HexStringToByteArray(contentTypeIdValue);
                    ContentTypeIdInfo contentTypeIdInfo = SharePointStaticFunctions.GetContentTypeIdInfo(byteArray);
                    string sourceHexString = SharePointStaticFunctions.ConvertByteArrayToString(contentTypeIdInfo.ContentTypeId);
                    if (this.TargetListContentTypeIds.ContainsKey(sourceHexString))
                    {
                        ContentTypeIdInfo targetContentTypeIdInfo = this.TargetListContentTypeIds[sourceHexString];
                        byte[] listContentTypeId = targetContentTypeIdInfo.ListContentTypeId;
                        // This is a plain string replace, so every occurrence of the source id
                        // text in the whole string becomes the target list id.
                        result = result.Replace(contentTypeIdValue, SharePointStaticFunctions.ConvertByteArrayToString(listContentTypeId));
                    }
                }
                else
                {
                    Logger.Fail(string.Format("{0} - Failed to get the contentTypeIdValue in the content or metaInfo for '{1}/{2}'.  ContentTypeIdValue will refer to its old location.", METHOD_NAME, dirName, leafName), false);
                }
            }

            Logger.MethodEnd(METHOD_NAME);
            return result;
        }

        /// <summary>
        /// Replaces OldMasterUrlPath with NewMasterUrlPath case-insensitively. If the path does not
        /// start with OldMasterUrlPath (a case-sensitive check), only the file name after the last
        /// slash is kept and combined with NewMasterUrlPath. For example, with NewMasterUrlPath
        /// "/n/m", "/x/y/a.aspx" becomes "/n/m" combined with "a.aspx". A path without any slash
        /// keeps the replacement result.
        /// </summary>
        private string GetTargetPageLayoutPath(string origPageLayoutPath)
        {
            const string METHOD_NAME = "MetaInfoUpdater::GetTargetPageLayoutPath";
            Logger.MethodStart(METHOD_NAME);
            string transformedPageLayout = string.Empty;

            try
            {
                transformedPageLayout = StringExtensions.Replace(origPageLayoutPath, this.OldMasterUrlPath, this.NewMasterUrlPath,
                    RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
                if (!origPageLayoutPath.StartsWith(this.OldMasterUrlPath))
                {
                    int indexLastSlash = origPageLayoutPath.LastIndexOf('/');
                    // Note:  Should never find the slash not found since we are looking for an absolute path.
                    if (indexLastSlash != -1)
                    {
                        string fileName = origPageLayoutPath.Substring(indexLastSlash + 1, origPageLayoutPath.Length - indexLastSlash - 1);
                        transformedPageLayout = SharePointStaticFunctions.CombineSharePointPaths(this.NewMasterUrlPath, fileName);
                    }
                }
                return transformedPageLayout;
            }
            finally
            {
                // Logs the method end on every exit, including when an exception is thrown.
                Logger.MethodEnd(METHOD_NAME);
            }
        }

        /// <summary>
        /// Looks up the mapped path on the target through the master copy manager. When it is
        /// absent, reports TargetPublishingPageLayoutDoesNotExist with only the text after the last
        /// slash (so "/n/m/a.aspx" shows "a.aspx"), then sets the flag so later calls do nothing.
        /// </summary>
        private void ValidatePageLayoutExists(string targetPageLayoutPath, string sourceDirName, string sourceLeafName)
        {
            if (!this.NonValidPageLayoutMessageDisplayed)
            {
                if (!this.masterCopyManager.PathExistsOnTarget(targetPageLayoutPath))
                {
                    int lastSplashPos = targetPageLayoutPath.LastIndexOf('/');
                    string displayPath = targetPageLayoutPath;
                    if (lastSplashPos >= 0)
                    {
                        displayPath = targetPageLayoutPath.Substring(lastSplashPos + 1, targetPageLayoutPath.Length - lastSplashPos - 1);
                    }

                    this.masterCopyManager.ProgressProvider.OnCopyUpdateProgress(sourceDirName, sourceLeafName, this.sourceItemId,
                            PowerControlsObjectType.SharePointDocument, SharePointProcessStatus.TargetPublishingPageLayoutDoesNotExist,
                            new string[] { displayPath });
                    this.NonValidPageLayoutMessageDisplayed = true;
                }
            }
        }

        /// <summary>
        /// Returns the text between the first and second '|' (so "H|A|B" gives "A"), or null when
        /// the line is null, empty or has no '|'. Because the line contains '|', Split yields at
        /// least two parts, so index 1 exists.
        /// </summary>
        private string GetMetaInfoSectionValue(string metaInfoSection)
        {
            const string METHOD_NAME = "MetaInfoUpdater::GetMetaInfoSectionValue";
            Logger.MethodStart(METHOD_NAME);

            string result = null;
            if (!string.IsNullOrEmpty(metaInfoSection) && metaInfoSection.Contains("|"))
            {
                string[] pageLayoutPair = metaInfoSection.Split('|');
                if (pageLayoutPair != null && pageLayoutPair.Length >= 1)
                {
                    result = pageLayoutPair[1];
                }
            }

            Logger.MethodEnd(METHOD_NAME);
            return result;
        }

        /// <summary>
        /// Returns the text between the first '&gt;' and the next '&lt;'. For example, "&lt;x
        /// a&gt;ABC&lt;/x&gt;" splits on '&gt;' into "&lt;x a", "ABC&lt;/x" and "", which yields
        /// "ABC". When no '&lt;' follows, the whole second part is returned. Returns null for a
        /// null or empty line or for one without '&gt;'.
        /// </summary>
        private string GetContentSectionValue(string contentSection)
        {
            const string METHOD_NAME = "MetaInfoUpdater::GetContentSectionValue";
            Logger.MethodStart(METHOD_NAME);

            string result = null;
            if (!string.IsNullOrEmpty(contentSection) && contentSection.Contains(">"))
            {
                string[] contentPair = contentSection.Split('>');
                if (contentPair != null && contentPair.Length >= 1)
                {
                    result = contentPair[1];
                    int pos = result.IndexOf('<');
                    if (pos >= 0)
                    {
                        result = result.Substring(0, pos);
                    }
                }
            }

            Logger.MethodEnd(METHOD_NAME);
            return result;
        }

        /// <summary>
        /// Supplies the target path lookup and the progress provider used for missing page layout
        /// reports.
        /// </summary>
        readonly MasterCopyManager masterCopyManager;
        private Guid sourceSiteId;
        /// <summary>
        /// Identifies the source item in progress reports.
        /// </summary>
        private Guid sourceItemId;
    }
}
