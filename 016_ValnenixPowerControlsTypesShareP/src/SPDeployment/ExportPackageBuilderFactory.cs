/*
 * Picks, for one export target, which SharePoint version family of manifest cache and export
 * package builders to create, for sites, list items, documents, folders, lists and document
 * libraries. GetCache and each factory method first resolve the target's version through
 * GetSharePointVersion. That method tests the build number against the Subscription Edition range,
 * then the 2019 range, and otherwise casts the major version number to the enum. The resolved
 * value is switched on, and Subscription Edition targets share the v2019 classes with 2019
 * targets. Every builder receives an IManifestObjectCache, which GetCache builds from the same
 * version branch for the same target. Any unmatched version returns null rather than throwing, so
 * every caller has to check the result.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Valnenix.PowerControls.Types.SharePoint.Enumerations;
using Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2010.Manifest;
using Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2013.Manifest;
using Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2016.Manifest;
using Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2019.Manifest;
using Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2010;
using Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2007;
using Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2013;
using Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2016;
using Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2019;

namespace Valnenix.PowerControls.Types.SharePoint.SPDeployment
{
    using TargetInformation = Service.Types.TargetInformation;

    #region ExportPackageBuilderFactory

    /// <summary>
    /// Holds only static methods and no fields, so each call works out the version again and its
    /// result depends only on the TargetInformation passed in.
    /// </summary>
    internal class ExportPackageBuilderFactory
    {
        #region Static functions

        /// <summary>
        /// Returns the manifest object cache for the target's version, or null when the resolved
        /// version matches no case. Every builder method below takes an IManifestObjectCache.
        /// Calling this with the same targetInformation gives the cache from the same version
        /// namespace that those methods pick for their builder.
        /// </summary>
        internal static IManifestObjectCache GetCache(TargetInformation targetInformation)
        {
            // The enum is cast to int because every case label is written as an int cast of a
            // SharePointVersion member, so both sides compare the same underlying numbers.
            int spVersionFirstDigit = (int)GetSharePointVersion(targetInformation);

            switch (spVersionFirstDigit)
            {
                // Each type is qualified with its version namespace. All of these namespaces are
                // imported at once and each declares a ManifestObjectCache, so the bare type name
                // would be ambiguous.
                case (int)SharePointVersion.v2007: return new v2007.ManifestObjectCache();
                case (int)SharePointVersion.v2010: return new v2010.ManifestObjectCache();
                case (int)SharePointVersion.v2013: return new v2013.ManifestObjectCache();
                case (int)SharePointVersion.v2016: return new v2016.ManifestObjectCache();
                // Subscription Edition has no cache type of its own here. It falls through to the
                // v2019 cache, which matches the builder methods, since they also send it to the
                // v2019 classes.
                case (int)SharePointVersion.v2019:
                case (int)SharePointVersion.vSubscriptionEdition: return new v2019.ManifestObjectCache();
                // Any other value, for example a major number that equals no listed member, gets
                // null here, and no exception is raised.
                default: return null;
            }
        }

        #endregion

        #region Factory Functions
        #region Sites

        /// <summary>
        /// Creates the site package builder for the resolved version and forwards the site's
        /// identity, regional settings, appearance, navigation and feature values. The parameter
        /// list covers every version, and older branches drop whatever their constructors do not
        /// take. enableMinimalDownload, for instance, reaches only the 2013, 2016 and 2019
        /// builders. Returns null for an unrecognised version.
        /// </summary>
        internal static IExportSitePackageBuilder GetExportSitePackageBuilder(
            TargetInformation targetInformation,
            string temporaryFolder,
            Guid siteId,
            string siteCollectionUrl,
            string dirName,
            string name,
            string title,
            int? authorId,
            Int64 language,
            string locale,
            Int32 timeZone,
            string properties,
            DateTime timeCreated,
            int currencyLocaleIdField,
            long regionalSettingsLocaleIdField,
            string requestAccessEmailField,
            int timeZoneIdField,
            bool time24Field,
            int calendarTypeField,
            int adjustHijriDaysField,
            int collationField,
            short alternateCalendarTypeField,
            bool showWeeksField,
            short firstWeekOfYearField,
            short workDaysField,
            short workDayStartHourField,
            short workDayEndHourField,
            long firstDayOfWeekField,
            string descriptionField,
            string alternateHeaderField,
            int configurationField,
            bool hasUniqueRoleAssignmentsField,
            bool hasUniqueRoleDefinitionsField,
            string themeCompositeField,
            string themedCssFolderUrlField,
            string webTemplateField,
            string anonymousStateField,
            bool systemCatalogsIncludedField,
            string welcomePageUrlField,
            string alternateCssUrlField,
            string customizedCssFilesField,
            string customJSUrlField,
            bool includeSupportingFoldersField,
            string securityProviderField,
            string masterUrlField,
            string customMasterUrlField,
            string siteLogoUrlField,
            string siteLogoDescriptionField,
            bool useSharedNavigationField,
            int uIVersionField,
            short clientTagField,
            bool isMultilingualField,
            string alternateUICulturesField,
            bool overwriteTranslationsOnChangeField,
            bool noCrawlField,
            bool allowAutomaticASPXPageIndexingField,
            bool presenceEnabledField,
            bool syndicationEnabledField,
            bool quickLaunchEnabledField,
            bool treeViewEnabledField,
            bool parserEnabledField,
            bool provisionedField,
            bool cacheAllSchemaField,
            string aSPXPageIndexModeField,
            bool enableMinimalDownload,
            bool uIVersionConfigurationEnabledField,
            bool excludeFromOfflineClientField,
            IManifestObjectCache cache)
        {
            // Resolved once per call. Nothing is stored between calls, so each invocation builds a
            // fresh VersionResolver inside GetSharePointVersion.
            int spVersionFirstDigit = (int)GetSharePointVersion(targetInformation);

            // Cases here run newest first, unlike the other methods. The order has no effect,
            // because every label is a distinct value and a switch matches by value.
            switch(spVersionFirstDigit)
            {
                // Both of these resolved values go to the v2019 site builder, so the Subscription
                // Edition and 2019 distinction made in GetSharePointVersion does not change the
                // object built.
                case (int)SharePointVersion.v2019:
                case (int)SharePointVersion.vSubscriptionEdition:
                    {
                        // The constructor order differs from this method's parameter order.
                        // enableMinimalDownload is passed after excludeFromOfflineClientField, not
                        // before uIVersionConfigurationEnabledField. Many neighbouring arguments
                        // are bool, string or short, so a misplaced one still compiles; compare
                        // against the constructor's own parameter names when editing.
                        return new v2019.ExportSitePackageBuilder(targetInformation, temporaryFolder, siteId, siteCollectionUrl, dirName, name, title, authorId, language, locale, timeZone, properties, timeCreated,
                            currencyLocaleIdField,
                            regionalSettingsLocaleIdField,
                            requestAccessEmailField,
                            timeZoneIdField,
                            time24Field,
                            calendarTypeField,
                            adjustHijriDaysField,
                            collationField,
                            alternateCalendarTypeField,
                            showWeeksField,
                            firstWeekOfYearField,
                            workDaysField,
                            workDayStartHourField,
                            workDayEndHourField,
                            firstDayOfWeekField,
                            descriptionField,
                            alternateHeaderField,
                            configurationField,
                            hasUniqueRoleAssignmentsField,
                            hasUniqueRoleDefinitionsField,
                            themeCompositeField,
                            themedCssFolderUrlField,
                            webTemplateField,
                            anonymousStateField,
                            systemCatalogsIncludedField,
                            welcomePageUrlField,
                            alternateCssUrlField,
                            customizedCssFilesField,
                            customJSUrlField,
                            includeSupportingFoldersField,
                            securityProviderField,
                            masterUrlField,
                            customMasterUrlField,
                            siteLogoUrlField,
                            siteLogoDescriptionField,
                            useSharedNavigationField,
                            uIVersionField,
                            clientTagField,
                            isMultilingualField,
                            alternateUICulturesField,
                            overwriteTranslationsOnChangeField,
                            noCrawlField,
                            allowAutomaticASPXPageIndexingField,
                            presenceEnabledField,
                            syndicationEnabledField,
                            quickLaunchEnabledField,
                            treeViewEnabledField,
                            parserEnabledField,
                            provisionedField,
                            cacheAllSchemaField,
                            aSPXPageIndexModeField,
                            uIVersionConfigurationEnabledField,
                            excludeFromOfflineClientField,
                            enableMinimalDownload,
                            cache);
                    }

                // The v2016 builder takes exactly the argument list of the v2019 branch, in the
                // same order, including the late position of enableMinimalDownload.
                case (int)SharePointVersion.v2016:
                    {
                        return new v2016.ExportSitePackageBuilder(targetInformation, temporaryFolder, siteId, siteCollectionUrl, dirName, name, title, authorId, language, locale, timeZone, properties, timeCreated,
                            currencyLocaleIdField,
                            regionalSettingsLocaleIdField,
                            requestAccessEmailField,
                            timeZoneIdField,
                            time24Field,
                            calendarTypeField,
                            adjustHijriDaysField,
                            collationField,
                            alternateCalendarTypeField,
                            showWeeksField,
                            firstWeekOfYearField,
                            workDaysField,
                            workDayStartHourField,
                            workDayEndHourField,
                            firstDayOfWeekField,
                            descriptionField,
                            alternateHeaderField,
                            configurationField,
                            hasUniqueRoleAssignmentsField,
                            hasUniqueRoleDefinitionsField,
                            themeCompositeField,
                            themedCssFolderUrlField,
                            webTemplateField,
                            anonymousStateField,
                            systemCatalogsIncludedField,
                            welcomePageUrlField,
                            alternateCssUrlField,
                            customizedCssFilesField,
                            customJSUrlField,
                            includeSupportingFoldersField,
                            securityProviderField,
                            masterUrlField,
                            customMasterUrlField,
                            siteLogoUrlField,
                            siteLogoDescriptionField,
                            useSharedNavigationField,
                            uIVersionField,
                            clientTagField,
                            isMultilingualField,
                            alternateUICulturesField,
                            overwriteTranslationsOnChangeField,
                            noCrawlField,
                            allowAutomaticASPXPageIndexingField,
                            presenceEnabledField,
                            syndicationEnabledField,
                            quickLaunchEnabledField,
                            treeViewEnabledField,
                            parserEnabledField,
                            provisionedField,
                            cacheAllSchemaField,
                            aSPXPageIndexModeField,
                            uIVersionConfigurationEnabledField,
                            excludeFromOfflineClientField,
                            enableMinimalDownload,
                            cache);
                    }

                // The v2013 builder also takes the full list, in the same order as the v2016 and
                // v2019 branches.
                case (int)SharePointVersion.v2013:
                    {
                        return new v2013.ExportSitePackageBuilder(targetInformation, temporaryFolder, siteId, siteCollectionUrl, dirName, name, title, authorId, language, locale, timeZone, properties, timeCreated,
                            currencyLocaleIdField,
                            regionalSettingsLocaleIdField,
                            requestAccessEmailField,
                            timeZoneIdField,
                            time24Field,
                            calendarTypeField,
                            adjustHijriDaysField,
                            collationField,
                            alternateCalendarTypeField,
                            showWeeksField,
                            firstWeekOfYearField,
                            workDaysField,
                            workDayStartHourField,
                            workDayEndHourField,
                            firstDayOfWeekField,
                            descriptionField,
                            alternateHeaderField,
                            configurationField,
                            hasUniqueRoleAssignmentsField,
                            hasUniqueRoleDefinitionsField,
                            themeCompositeField,
                            themedCssFolderUrlField,
                            webTemplateField,
                            anonymousStateField,
                            systemCatalogsIncludedField,
                            welcomePageUrlField,
                            alternateCssUrlField,
                            customizedCssFilesField,
                            customJSUrlField,
                            includeSupportingFoldersField,
                            securityProviderField,
                            masterUrlField,
                            customMasterUrlField,
                            siteLogoUrlField,
                            siteLogoDescriptionField,
                            useSharedNavigationField,
                            uIVersionField,
                            clientTagField,
                            isMultilingualField,
                            alternateUICulturesField,
                            overwriteTranslationsOnChangeField,
                            noCrawlField,
                            allowAutomaticASPXPageIndexingField,
                            presenceEnabledField,
                            syndicationEnabledField,
                            quickLaunchEnabledField,
                            treeViewEnabledField,
                            parserEnabledField,
                            provisionedField,
                            cacheAllSchemaField,
                            aSPXPageIndexModeField,
                            uIVersionConfigurationEnabledField,
                            excludeFromOfflineClientField,
                            enableMinimalDownload,
                            cache);
                    }

                // The v2010 builder takes the v2013 list without enableMinimalDownload. That value
                // is not forwarded at all for this version, and cache directly follows
                // excludeFromOfflineClientField.
                case (int)SharePointVersion.v2010:
                    {
                        return new v2010.ExportSitePackageBuilder(targetInformation, temporaryFolder, siteId, siteCollectionUrl, dirName, name, title, authorId, language, locale, timeZone, properties, timeCreated,
                            currencyLocaleIdField,
                            regionalSettingsLocaleIdField,
                            requestAccessEmailField,
                            timeZoneIdField,
                            time24Field,
                            calendarTypeField,
                            adjustHijriDaysField,
                            collationField,
                            alternateCalendarTypeField,
                            showWeeksField,
                            firstWeekOfYearField,
                            workDaysField,
                            workDayStartHourField,
                            workDayEndHourField,
                            firstDayOfWeekField,
                            descriptionField,
                            alternateHeaderField,
                            configurationField,
                            hasUniqueRoleAssignmentsField,
                            hasUniqueRoleDefinitionsField,
                            themeCompositeField,
                            themedCssFolderUrlField,
                            webTemplateField,
                            anonymousStateField,
                            systemCatalogsIncludedField,
                            welcomePageUrlField,
                            alternateCssUrlField,
                            customizedCssFilesField,
                            customJSUrlField,
                            includeSupportingFoldersField,
                            securityProviderField,
                            masterUrlField,
                            customMasterUrlField,
                            siteLogoUrlField,
                            siteLogoDescriptionField,
                            useSharedNavigationField,
                            uIVersionField,
                            clientTagField,
                            isMultilingualField,
                            alternateUICulturesField,
                            overwriteTranslationsOnChangeField,
                            noCrawlField,
                            allowAutomaticASPXPageIndexingField,
                            presenceEnabledField,
                            syndicationEnabledField,
                            quickLaunchEnabledField,
                            treeViewEnabledField,
                            parserEnabledField,
                            provisionedField,
                            cacheAllSchemaField,
                            aSPXPageIndexModeField,
                            uIVersionConfigurationEnabledField,
                            excludeFromOfflineClientField,
                            cache);
                    }

                // The v2007 builder receives a much shorter list. It is not given
                // themedCssFolderUrlField, uIVersionField, clientTagField, isMultilingualField,
                // alternateUICulturesField, overwriteTranslationsOnChangeField, noCrawlField,
                // allowAutomaticASPXPageIndexingField, cacheAllSchemaField,
                // aSPXPageIndexModeField, uIVersionConfigurationEnabledField,
                // excludeFromOfflineClientField or enableMinimalDownload.
                case (int)SharePointVersion.v2007:
                    {
                        // Because of the skipped values, webTemplateField directly follows
                        // themeCompositeField, presenceEnabledField follows
                        // useSharedNavigationField, and cache follows provisionedField.
                        return new v2007.ExportSitePackageBuilder(targetInformation, temporaryFolder, siteId, siteCollectionUrl, dirName, name, title, authorId, language, locale, timeZone, properties, timeCreated,
                            currencyLocaleIdField,
                            regionalSettingsLocaleIdField,
                            requestAccessEmailField,
                            timeZoneIdField,
                            time24Field,
                            calendarTypeField,
                            adjustHijriDaysField,
                            collationField,
                            alternateCalendarTypeField,
                            showWeeksField,
                            firstWeekOfYearField,
                            workDaysField,
                            workDayStartHourField,
                            workDayEndHourField,
                            firstDayOfWeekField,
                            descriptionField,
                            alternateHeaderField,
                            configurationField,
                            hasUniqueRoleAssignmentsField,
                            hasUniqueRoleDefinitionsField,
                            themeCompositeField,
                            webTemplateField,
                            anonymousStateField,
                            systemCatalogsIncludedField,
                            welcomePageUrlField,
                            alternateCssUrlField,
                            customizedCssFilesField,
                            customJSUrlField,
                            includeSupportingFoldersField,
                            securityProviderField,
                            masterUrlField,
                            customMasterUrlField,
                            siteLogoUrlField,
                            siteLogoDescriptionField,
                            useSharedNavigationField,
                            presenceEnabledField,
                            syndicationEnabledField,
                            quickLaunchEnabledField,
                            treeViewEnabledField,
                            parserEnabledField,
                            provisionedField,
                            cache);
                    }

                // Reached when the resolved value equals none of the case members, for example a
                // major version with no matching SharePointVersion member; the caller gets null.
                default: { return null; }
            }
        }

        #endregion
        #region Items

        /// <summary>
        /// Creates the list item package builder. Unlike the site, list and library methods, every
        /// version branch here passes the same argument list, so the only per-version difference is
        /// which class is constructed. Returns null for an unrecognised version.
        /// </summary>
        internal static IExportItemPackageBuilder GetExportItemPackageBuilder(
            TargetInformation targetInformation,
            string temporaryFolder,
            string siteCollectionUrl,
            string parentWebUrl,
            Guid parentWebId,
            Guid parentListId,
            Guid parentFolderId,
            string webRelativePath,
            int id,
            string leafName,
            Guid docId,
            int? authorId,
            int? modifiedById,
            byte[] contentTypeId,
            string version,
            XmlNode parentListFieldsXml,
            Dictionary<string, string> fieldValueMap,
            List<TargetLinkInfo> targetLinks,
            DateTime timeCreated,
            DateTime timeLastModified,
            ModerationStatusType moderationStatus,
            string groupName,
            IManifestObjectCache cache)
        {
            // fileDirRef is worked out here, not passed in. CombineSharePointPaths joins the
            // parent web URL with the web-relative path. Each builder then receives both the
            // combined value and the original webRelativePath.
            string fileDirRef = SharePointStaticFunctions.CombineSharePointPaths(parentWebUrl, webRelativePath);
            int spVersionFirstDigit = (int)GetSharePointVersion(targetInformation);

            // Constructor order differs from the parameter order. leafName comes before
            // webRelativePath, and contentTypeId comes before authorId and modifiedById. leafName
            // and webRelativePath are both strings, so swapping them would compile without
            // complaint.
            switch(spVersionFirstDigit)
            {
                case (int)SharePointVersion.v2007:
                    {
                        // groupName and targetLinks are forwarded to the item builder of every
                        // version, including this 2007 one.
                        return new v2007.ExportItemPackageBuilder(targetInformation, temporaryFolder, siteCollectionUrl, parentWebUrl, parentWebId, parentListId, parentFolderId, fileDirRef, leafName, webRelativePath, id, docId, contentTypeId, authorId, modifiedById, version, parentListFieldsXml, fieldValueMap, targetLinks, timeCreated, timeLastModified, moderationStatus, groupName, cache);
                    }

                case (int)SharePointVersion.v2010:
                    {
                        return new v2010.ExportItemPackageBuilder(targetInformation, temporaryFolder, siteCollectionUrl, parentWebUrl, parentWebId, parentListId, parentFolderId, fileDirRef, leafName, webRelativePath, id, docId, contentTypeId, authorId, modifiedById, version, parentListFieldsXml, fieldValueMap, targetLinks, timeCreated, timeLastModified, moderationStatus, groupName, cache);
                    }

                case (int)SharePointVersion.v2013:
                    {
                        return new v2013.ExportItemPackageBuilder(targetInformation, temporaryFolder, siteCollectionUrl, parentWebUrl, parentWebId, parentListId, parentFolderId, fileDirRef, leafName, webRelativePath, id, docId, contentTypeId, authorId, modifiedById, version, parentListFieldsXml, fieldValueMap, targetLinks, timeCreated, timeLastModified, moderationStatus, groupName, cache);
                    }

                case (int)SharePointVersion.v2016:
                    {
                        return new v2016.ExportItemPackageBuilder(targetInformation, temporaryFolder, siteCollectionUrl, parentWebUrl, parentWebId, parentListId, parentFolderId, fileDirRef, leafName, webRelativePath, id, docId, contentTypeId, authorId, modifiedById, version, parentListFieldsXml, fieldValueMap, targetLinks, timeCreated, timeLastModified, moderationStatus, groupName, cache);
                    }

                // Subscription Edition and 2019 both construct the v2019 item builder.
                case (int)SharePointVersion.v2019:
                case (int)SharePointVersion.vSubscriptionEdition:
                    {
                        return new v2019.ExportItemPackageBuilder(targetInformation, temporaryFolder, siteCollectionUrl, parentWebUrl, parentWebId, parentListId, parentFolderId, fileDirRef, leafName, webRelativePath, id, docId, contentTypeId, authorId, modifiedById, version, parentListFieldsXml, fieldValueMap, targetLinks, timeCreated, timeLastModified, moderationStatus, groupName, cache);
                    }

                // No case matched, so no builder is created and null goes back to the caller.
                default: { return null; }
            }
        }

        #endregion

        #region Documents

        /// <summary>
        /// Creates the package builder for a document. Besides the item data, it carries the
        /// check-in comment, properties and the setup path fields (ghosted, setupPath,
        /// setupPathVersion, setupPathUserId). As with items, every version branch passes the same
        /// arguments in the same order, and the switch only picks the class. Returns null for an
        /// unrecognised version.
        /// </summary>
        internal static IExportDocumentPackageBuilder GetExportDocumentPackageBuilder(
            TargetInformation targetInformation,
            string temporaryFolder,
            string siteCollectionUrl,
            string parentWebUrl,
            Guid docId,
            Guid parentWebId,
            Guid parentListId,
            Guid parentFolderId,
            string webRelativePath,
            int id,
            string fileName,
            string checkinComment,
            int? authorId,
            int? modifiedById,
            byte[] contentTypeId,
            string properties,
            string version,
            bool ghosted,
            string setupPath,
            byte setupPathVersion,
            int? setupPathUserId,
            XmlNode parentListFieldsXml,
            Dictionary<string, string> fieldValueMap,
            List<TargetLinkInfo> targetLinks,
            DateTime timeCreated,
            DateTime timeLastModified,
            ModerationStatusType moderationStatus,
            IManifestObjectCache cache)
        {
            // Same derivation as for items: the combined path goes in as fileDirRef, alongside the
            // separate fileName and webRelativePath.
            string fileDirRef = SharePointStaticFunctions.CombineSharePointPaths(parentWebUrl, webRelativePath);

            int spVersionFirstDigit = (int)GetSharePointVersion(targetInformation);

            // docId precedes the three parent Guids, as in the signature. fileName, however,
            // precedes webRelativePath, and contentTypeId precedes checkinComment, unlike the
            // signature. fileName and webRelativePath are both strings, so the compiler would not
            // catch them being swapped.
            switch(spVersionFirstDigit)
            {
                case (int)SharePointVersion.v2007:
                {
                    return new v2007.ExportDocumentPackageBuilder(targetInformation, temporaryFolder, siteCollectionUrl, parentWebUrl, docId, parentWebId, parentListId, parentFolderId, fileDirRef, fileName, webRelativePath, id, contentTypeId, checkinComment, authorId, modifiedById, properties, version, ghosted, setupPath, setupPathVersion, setupPathUserId,
                        parentListFieldsXml, fieldValueMap, targetLinks, timeCreated, timeLastModified, moderationStatus, cache);
                }

                case (int)SharePointVersion.v2010:
                    {
                        return new v2010.ExportDocumentPackageBuilder(targetInformation, temporaryFolder, siteCollectionUrl, parentWebUrl, docId, parentWebId, parentListId, parentFolderId, fileDirRef, fileName, webRelativePath, id, contentTypeId, checkinComment, authorId, modifiedById, properties, version, ghosted, setupPath, setupPathVersion, setupPathUserId,
                            parentListFieldsXml, fieldValueMap, targetLinks, timeCreated, timeLastModified, moderationStatus, cache);
                    }

                case (int)SharePointVersion.v2013:
                    {
                        return new v2013.ExportDocumentPackageBuilder(targetInformation, temporaryFolder, siteCollectionUrl, parentWebUrl, docId, parentWebId, parentListId, parentFolderId, fileDirRef, fileName, webRelativePath, id, contentTypeId, checkinComment, authorId, modifiedById, properties, version, ghosted, setupPath, setupPathVersion, setupPathUserId,
                            parentListFieldsXml, fieldValueMap, targetLinks, timeCreated, timeLastModified, moderationStatus, cache);
                    }

                case (int)SharePointVersion.v2016:
                    {
                        return new v2016.ExportDocumentPackageBuilder(targetInformation, temporaryFolder, siteCollectionUrl, parentWebUrl, docId, parentWebId, parentListId, parentFolderId, fileDirRef, fileName, webRelativePath, id, contentTypeId, checkinComment, authorId, modifiedById, properties, version, ghosted, setupPath, setupPathVersion, setupPathUserId,
                            parentListFieldsXml, fieldValueMap, targetLinks, timeCreated, timeLastModified, moderationStatus, cache);
                    }

                // Subscription Edition and 2019 both construct the v2019 document builder.
                case (int)SharePointVersion.v2019:
                case (int)SharePointVersion.vSubscriptionEdition:
                    {
                        return new v2019.ExportDocumentPackageBuilder(targetInformation, temporaryFolder, siteCollectionUrl, parentWebUrl, docId, parentWebId, parentListId, parentFolderId, fileDirRef, fileName, webRelativePath, id, contentTypeId, checkinComment, authorId, modifiedById, properties, version, ghosted, setupPath, setupPathVersion, setupPathUserId,
                            parentListFieldsXml, fieldValueMap, targetLinks, timeCreated, timeLastModified, moderationStatus, cache);
                    }

                // Unmatched versions return null, as in the other factory methods.
                default: { return null; }
            }
        }

        #endregion

        #region Folders

        /// <summary>
        /// Creates the folder package builder. The final parameter, folderContentTypeAllowed, is
        /// forwarded only to the 2013, 2016 and 2019 builders; the 2007 and 2010 builders never
        /// receive it. Returns null for an unrecognised version.
        /// </summary>
        internal static IExportFolderPackageBuilder GetExportFolderPackageBuilder(
            TargetInformation targetInformation,
            string temporaryFolder,
            string siteCollectionUrl,
            string parentWebUrl,
            string webRelativePath,
            string folderName,
            Guid folderId,
            Guid parentListId,
            Guid parentWebId,
            Guid parentFolderId,
            int listItemIntId,
            int? authorId,
            int? modifiedById,
            byte[] contentTypeId,
            string properties,
            string version,
            XmlNode parentListFieldsXml,
            Dictionary<string, string> fieldValueMap,
            List<TargetLinkInfo> targetLinks,
            DateTime timeCreated,
            DateTime timeLastModified,
            ModerationStatusType moderationStatus,
            IManifestObjectCache cache,
            bool folderContentTypeAllowed)
        {
            // Combined in the same way as for items and documents; the folder builders also
            // receive folderName and webRelativePath separately.
            string fileDirRef = SharePointStaticFunctions.CombineSharePointPaths(parentWebUrl, webRelativePath);

            int spVersionFirstDigit = (int)GetSharePointVersion(targetInformation);

            // The Guid order changes between signature and constructors. The signature lists
            // folderId, parentListId, parentWebId, while every constructor call passes folderId,
            // parentWebId, parentListId, parentFolderId. All are Guids, so a reordering mistake
            // compiles without error.
            switch(spVersionFirstDigit)
            {
                // The 2007 and 2010 calls end with cache, and folderContentTypeAllowed is dropped
                // for them.
                case (int)SharePointVersion.v2007:
                    {
                        return new v2007.ExportFolderPackageBuilder(targetInformation, temporaryFolder, siteCollectionUrl, parentWebUrl, folderId, parentWebId, parentListId, parentFolderId, fileDirRef, folderName, webRelativePath, listItemIntId, contentTypeId, authorId, modifiedById, properties, version, parentListFieldsXml, fieldValueMap, targetLinks, timeCreated, timeLastModified, moderationStatus, cache);
                    }

                case (int)SharePointVersion.v2010:
                    {
                        return new v2010.ExportFolderPackageBuilder(targetInformation, temporaryFolder, siteCollectionUrl, parentWebUrl, folderId, parentWebId, parentListId, parentFolderId, fileDirRef, folderName, webRelativePath, listItemIntId, contentTypeId, authorId, modifiedById, properties, version, parentListFieldsXml, fieldValueMap, targetLinks, timeCreated, timeLastModified, moderationStatus, cache);
                    }

                // From 2013 on, folderContentTypeAllowed follows cache as the last argument.
                case (int)SharePointVersion.v2013:
                    {
                        return new v2013.ExportFolderPackageBuilder(targetInformation, temporaryFolder, siteCollectionUrl, parentWebUrl, folderId, parentWebId, parentListId, parentFolderId, fileDirRef, folderName, webRelativePath, listItemIntId, contentTypeId, authorId, modifiedById, properties, version, parentListFieldsXml, fieldValueMap, targetLinks, timeCreated, timeLastModified, moderationStatus, cache, folderContentTypeAllowed);
                    }

                case (int)SharePointVersion.v2016:
                    {
                        return new v2016.ExportFolderPackageBuilder(targetInformation, temporaryFolder, siteCollectionUrl, parentWebUrl, folderId, parentWebId, parentListId, parentFolderId, fileDirRef, folderName, webRelativePath, listItemIntId, contentTypeId, authorId, modifiedById, properties, version, parentListFieldsXml, fieldValueMap, targetLinks, timeCreated, timeLastModified, moderationStatus, cache, folderContentTypeAllowed);
                    }

                // Subscription Edition and 2019 both construct the v2019 folder builder.
                case (int)SharePointVersion.v2019:
                case (int)SharePointVersion.vSubscriptionEdition:
                    {
                        return new v2019.ExportFolderPackageBuilder(targetInformation, temporaryFolder, siteCollectionUrl, parentWebUrl, folderId, parentWebId, parentListId, parentFolderId, fileDirRef, folderName, webRelativePath, listItemIntId, contentTypeId, authorId, modifiedById, properties, version, parentListFieldsXml, fieldValueMap, targetLinks, timeCreated, timeLastModified, moderationStatus, cache, folderContentTypeAllowed);
                    }

                // Unmatched versions return null.
                default: { return null; }
            }
        }

        #endregion
        #region Lists

        /// <summary>
        /// Creates the list package builder, and the argument set grows with the version. 2007 gets
        /// the base list properties. 2010 adds titleResource, descriptionResource, dataSource,
        /// validationFormula and validationMessage. 2013 adds followable. 2016 and 2019 add flags2
        /// right after flags. Whatever a branch does not take is simply not passed on. Returns null
        /// for an unrecognised version.
        /// </summary>
        internal static IExportListPackageBuilder GetExportListPackageBuilder(
            TargetInformation targetInformation,
            string temporaryFolder,
            Guid listId,
            Guid rootFolderId,
            Guid parentFolderId,
            string title,
            Guid parentWebId,
            string parentWebUrl,
            string leafName,
            SharePointListServerTemplate baseTemplate,
            string siteUrl,
            Guid? templateFeatureId,
            string imageUrl,
            SPBaseType listBaseType,
            long flags,
            Int64? flags2,
            string dirLocationName,
            DateTime timeCreated,
            int? authorId,
            int listDirection,
            string listDescription,
            int listReadSecurity,
            int listWriteSecurity,
            int listVersion,
            string titleResource,
            string descriptionResource,
            string dataSource,
            string validationFormula,
            string validationMessage,
            string welcomePageUrl,
            string metaInfo,
            bool followable,
            int? maxMajorVersions,
            int? maxMajorWithMinorVersions,
            IManifestObjectCache cache)
        {
            // Resolved afresh for this call, just as in the other factory methods.
            int spVersionFirstDigit = (int)GetSharePointVersion(targetInformation);

            switch(spVersionFirstDigit)
            {
                // In the 2007 call, welcomePageUrl and metaInfo directly follow listVersion. In
                // later calls the five resource and validation strings sit between them. All of
                // these are strings, so each branch must be kept in line with its own constructor
                // by name.
                case (int)SharePointVersion.v2007:
                    {
                        return new v2007.ExportListPackageBuilder(targetInformation, temporaryFolder, listId, rootFolderId, parentFolderId, title, parentWebId, parentWebUrl, leafName, baseTemplate, siteUrl, templateFeatureId, imageUrl, listBaseType, flags, dirLocationName, timeCreated, authorId, listDirection, listDescription, listReadSecurity, listWriteSecurity,listVersion, welcomePageUrl, metaInfo, maxMajorVersions, maxMajorWithMinorVersions, cache);
                    }

                case (int)SharePointVersion.v2010:
                    {
                        return new v2010.ExportListPackageBuilder(targetInformation, temporaryFolder, listId, rootFolderId, parentFolderId, title, parentWebId, parentWebUrl, leafName, baseTemplate, siteUrl, templateFeatureId, imageUrl, listBaseType, flags, dirLocationName, timeCreated, authorId, listDirection, listDescription, listReadSecurity, listWriteSecurity, listVersion, titleResource, descriptionResource, dataSource, validationFormula, validationMessage, welcomePageUrl, metaInfo, maxMajorVersions, maxMajorWithMinorVersions, cache);
                    }

                case (int)SharePointVersion.v2013:
                    {
                        // followable is inserted after metaInfo from this version on.
                        return new v2013.ExportListPackageBuilder(targetInformation, temporaryFolder, listId, rootFolderId, parentFolderId, title, parentWebId, parentWebUrl, leafName, baseTemplate, siteUrl, templateFeatureId, imageUrl, listBaseType, flags, dirLocationName, timeCreated, authorId, listDirection, listDescription, listReadSecurity, listWriteSecurity, listVersion, titleResource, descriptionResource, dataSource, validationFormula, validationMessage, welcomePageUrl, metaInfo, followable, maxMajorVersions, maxMajorWithMinorVersions, cache);
                    }

                case (int)SharePointVersion.v2016:
                    {
                        // flags2 is nullable and passed through as is. No default is put in its
                        // place when it is null, and the 2007 to 2013 branches ignore it
                        // completely.
                        return new v2016.ExportListPackageBuilder(targetInformation, temporaryFolder, listId, rootFolderId, parentFolderId, title, parentWebId, parentWebUrl, leafName, baseTemplate, siteUrl, templateFeatureId, imageUrl, listBaseType, flags, flags2, dirLocationName, timeCreated, authorId, listDirection, listDescription, listReadSecurity, listWriteSecurity, listVersion, titleResource, descriptionResource, dataSource, validationFormula, validationMessage, welcomePageUrl, metaInfo, followable, maxMajorVersions, maxMajorWithMinorVersions, cache);
                    }

                // Subscription Edition and 2019 both construct the v2019 list builder with the
                // 2016 argument list.
                case (int)SharePointVersion.v2019:
                case (int)SharePointVersion.vSubscriptionEdition:
                    {
                        return new v2019.ExportListPackageBuilder(targetInformation, temporaryFolder, listId, rootFolderId, parentFolderId, title, parentWebId, parentWebUrl, leafName, baseTemplate, siteUrl, templateFeatureId, imageUrl, listBaseType, flags, flags2, dirLocationName, timeCreated, authorId, listDirection, listDescription, listReadSecurity, listWriteSecurity, listVersion, titleResource, descriptionResource, dataSource, validationFormula, validationMessage, welcomePageUrl, metaInfo, followable, maxMajorVersions, maxMajorWithMinorVersions, cache);
                    }

                // Unmatched versions return null.
                default: { return null; }
            }
        }

        #endregion
        #region Document Libraries

        /// <summary>
        /// Creates the document library package builder. Its parameters are those of the list
        /// builder plus origTemplateId, which every branch receives. It follows the same version
        /// pattern: 2010 adds titleResource, descriptionResrouce, dataSource, validationFormula and
        /// validationMessage; 2013 adds followable; 2016 and 2019 add flags2. Returns null for an
        /// unrecognised version.
        /// </summary>
        internal static IExportDocumentLibraryPackageBuilder GetExportDocumentLibraryPackageBuilder(
            TargetInformation targetInformation,
            string temporaryFolder,
            Guid listId,
            Guid rootFolderId,
            Guid parentFolderId,
            string title,
            Guid parentWebId,
            string parentWebUrl,
            string leafName,
            SharePointListServerTemplate baseTemplate,
            string siteUrl,
            Guid? templateFeatureId,
            string imageUrl,
            SPBaseType listBaseType,
            long flags,
            Int64? flags2,
            string dirLocationName,
            DateTime timeCreated,
            int? authorId,
            int listDirection,
            string listDescription,
            int listReadSecurity,
            int listWriteSecurity,
            int listVersion,
            Guid? origTemplateId,
            string welcomePageUrl,
            string metaInfo,
            string titleResource,
            string descriptionResrouce,
            string dataSource,
            string validationFormula,
            string validationMessage,
            bool followable,
            int? maxMajorVersions,
            int? maxMajorWithMinorVersions,
            IManifestObjectCache cache)
        {
            // Resolved afresh for this call.
            int spVersionFirstDigit = (int)GetSharePointVersion(targetInformation);

            switch(spVersionFirstDigit)
            {
                // origTemplateId sits after listVersion and before welcomePageUrl in every branch.
                // Unlike the list method, the resource and validation strings of the later
                // branches come after metaInfo, not before welcomePageUrl.
                case (int)SharePointVersion.v2007:
                    {
                        return new v2007.ExportDocumentLibraryPackageBuilder(targetInformation, temporaryFolder, listId, rootFolderId, parentFolderId, title, parentWebId, parentWebUrl, leafName, baseTemplate, siteUrl, templateFeatureId, imageUrl, listBaseType, flags, dirLocationName, timeCreated, authorId, listDirection, listDescription, listReadSecurity, listWriteSecurity, listVersion, origTemplateId, welcomePageUrl, metaInfo, maxMajorVersions, maxMajorWithMinorVersions, cache);
                    }

                case (int)SharePointVersion.v2010:
                    {
                        // The 2010 library builder gets the resource and validation strings but
                        // neither followable nor flags2.
                        return new v2010.ExportDocumentLibraryPackageBuilder(targetInformation, temporaryFolder, listId, rootFolderId, parentFolderId, title, parentWebId, parentWebUrl, leafName, baseTemplate, siteUrl, templateFeatureId, imageUrl, listBaseType, flags, dirLocationName, timeCreated, authorId, listDirection, listDescription, listReadSecurity, listWriteSecurity, listVersion, origTemplateId, welcomePageUrl, metaInfo, titleResource, descriptionResrouce, dataSource, validationFormula, validationMessage, maxMajorVersions, maxMajorWithMinorVersions, cache);
                    }

                case (int)SharePointVersion.v2013:
                    {
                        return new v2013.ExportDocumentLibraryPackageBuilder(targetInformation, temporaryFolder, listId, rootFolderId, parentFolderId, title, parentWebId, parentWebUrl,  leafName, baseTemplate, siteUrl, templateFeatureId, imageUrl, listBaseType, flags, dirLocationName, timeCreated, authorId, listDirection, listDescription, listReadSecurity, listWriteSecurity, listVersion, origTemplateId, welcomePageUrl, metaInfo, titleResource, descriptionResrouce, dataSource, validationFormula, validationMessage, followable, maxMajorVersions, maxMajorWithMinorVersions, cache);
                    }

                case (int)SharePointVersion.v2016:
                    {
                        // flags2 follows flags here and in the v2019 branch only.
                        return new v2016.ExportDocumentLibraryPackageBuilder(targetInformation, temporaryFolder, listId, rootFolderId, parentFolderId, title, parentWebId, parentWebUrl,  leafName, baseTemplate, siteUrl, templateFeatureId, imageUrl, listBaseType, flags, flags2, dirLocationName, timeCreated, authorId, listDirection, listDescription, listReadSecurity, listWriteSecurity, listVersion, origTemplateId, welcomePageUrl, metaInfo, titleResource, descriptionResrouce, dataSource, validationFormula, validationMessage, followable, maxMajorVersions, maxMajorWithMinorVersions, cache);
                    }

                // Subscription Edition and 2019 both construct the v2019 library builder.
                case (int)SharePointVersion.v2019:
                case (int)SharePointVersion.vSubscriptionEdition:
                    {
                        return new v2019.ExportDocumentLibraryPackageBuilder(targetInformation, temporaryFolder, listId, rootFolderId, parentFolderId, title, parentWebId, parentWebUrl, leafName, baseTemplate, siteUrl, templateFeatureId, imageUrl, listBaseType, flags, flags2, dirLocationName, timeCreated, authorId, listDirection, listDescription, listReadSecurity, listWriteSecurity, listVersion, origTemplateId, welcomePageUrl, metaInfo, titleResource, descriptionResrouce, dataSource, validationFormula, validationMessage, followable, maxMajorVersions, maxMajorWithMinorVersions, cache);
                    }

                // Unmatched versions return null.
                default: { return null; }
            }
        }

        #endregion

        /// <summary>
        /// Maps the target to a SharePointVersion. The build number ranges are tested before the
        /// major version fallback, so a build inside either range is classed by range whatever its
        /// major number. Otherwise the Major component is cast straight to the enum. C# accepts any
        /// int in that cast, so an unlisted major yields a value no switch case matches, which
        /// sends callers to their null default. Example: if Major equals the numeric value of
        /// SharePointVersion.v2013, the result is v2013 and the v2013 classes are built.
        /// </summary>
        private static SharePointVersion GetSharePointVersion(TargetInformation targetInformation)
        {
            // Created fresh on every call; nothing in this class keeps it.
            VersionResolver resolver = new VersionResolver();

            // The newest versions are recognised by their build number ranges,
            // Subscription Edition first, then 2019; older ones by the major version.
            var res2019Versions = resolver.GetSPBuildVersionsRange(SharePointVersion.vSubscriptionEdition);
            // res2019Versions holds the Subscription Edition range at this point. Because this
            // test runs first, a build lying in both ranges resolves to Subscription Edition.
            // Every factory method here sends both values to the v2019 classes, so this order only
            // affects the enum value returned.
            if (res2019Versions.IsValueWithinRange(targetInformation.SharePointBuildVersion))
            {
                return SharePointVersion.vSubscriptionEdition;
            }

            // The same variable is reassigned to the 2019 range. It is only reached when the build
            // lies outside the Subscription Edition range.
            res2019Versions = resolver.GetSPBuildVersionsRange(SharePointVersion.v2019);
            if (res2019Versions.IsValueWithinRange(targetInformation.SharePointBuildVersion))
            {
                return SharePointVersion.v2019;
            }

            // Fallback for builds outside both ranges: the major version number becomes the enum
            // value unchanged, with no check that a matching member exists.
            return (SharePointVersion)targetInformation.SharePointVersion.Major;
        }

        #endregion
    }

    #endregion
}
