/*
 * Converts enum values between SharePoint's deployment and recycle-bin enums and the service's own
 * Service.Types enums. Each conversion uses an explicit switch rather than a numeric cast, so the
 * result depends only on the member pairs listed, not on the two enums sharing underlying values.
 * Conversions from SharePoint (status, object type, error type, recycle-bin type) fall back to a
 * fixed default for an unlisted value. The conversions to SharePoint for security, versions and
 * user info throw ArgumentException instead. The recycle-bin pair converts both ways, so any of
 * its seven listed members round-trips to itself. Each call is bracketed by Logger.MethodStart and
 * MethodEnd.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq.Expressions;
using System.Reflection.Emit;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Deployment;
using Valnenix.Diagnostics;
using Service.Types;

namespace Valnenix.PowerControls.SharePoint.Service {
    internal static class ExtensionMethods {

        /// <summary>
        /// Maps SharePoint deployment status to the service status. Any value outside the seven
        /// cases, such as an integer cast to the enum, returns Unknown.
        /// </summary>
        internal static global::Service.Types.DeploymentStatus ConvertDeploymentStatus(this SPDeploymentStatus deploymentStatus) {
            const string methodName = "ExtensionMethods.ConvertDeploymentStatus";
            Logger.MethodStart(
                methodName);
            try {
                // Unknown is both the preset fallback and the explicit result for
                // SPDeploymentStatus.Unknown.
                var result = global::Service.Types.DeploymentStatus.Unknown;
                switch (deploymentStatus) {
                    case SPDeploymentStatus.Unknown:
                        result = global::Service.Types.DeploymentStatus.Unknown;
                        break;
                    case SPDeploymentStatus.Started:
                        result = global::Service.Types.DeploymentStatus.Started;
                        break;
                    case SPDeploymentStatus.InProgress:
                        result = global::Service.Types.DeploymentStatus.InProgress;
                        break;
                    case SPDeploymentStatus.Compressing:
                        result = global::Service.Types.DeploymentStatus.Compressing;
                        break;
                    case SPDeploymentStatus.Uncompressing:
                        result = global::Service.Types.DeploymentStatus.Uncompressing;
                        break;
                    case SPDeploymentStatus.Completed:
                        result = global::Service.Types.DeploymentStatus.Completed;
                        break;
                    case SPDeploymentStatus.Canceled:
                        result = global::Service.Types.DeploymentStatus.Canceled;
                        break;
                }
                return result;

            } finally {
                // The finally runs after the return value is computed, so MethodEnd is logged on
                // every exit.
                Logger.MethodEnd(
                    methodName);
            }
        }

        /// <summary>
        /// Maps SharePoint object type to the service object type. Any value outside the seven
        /// listed cases maps to Invalid, the same as SPDeploymentObjectType.Invalid.
        /// </summary>
        internal static global::Service.Types.ObjectType ConvertObjectType(this SPDeploymentObjectType objectType) {
            const string methodName = "ExtensionMethods.ConvertObjectType";
            Logger.MethodStart(
                methodName);
            try {
                var result = global::Service.Types.ObjectType.Invalid;
                switch (objectType) {
                    case SPDeploymentObjectType.File:
                        result = global::Service.Types.ObjectType.File;
                        break;
                    case SPDeploymentObjectType.List:
                        result = global::Service.Types.ObjectType.List;
                        break;
                    case SPDeploymentObjectType.Invalid:
                        result = global::Service.Types.ObjectType.Invalid;
                        break;
                    case SPDeploymentObjectType.ListItem:
                        result = global::Service.Types.ObjectType.ListItem;
                        break;
                    case SPDeploymentObjectType.Folder:
                        result = global::Service.Types.ObjectType.Folder;
                        break;
                    case SPDeploymentObjectType.Site:
                        result = global::Service.Types.ObjectType.Site;
                        break;
                    case SPDeploymentObjectType.Web:
                        result = global::Service.Types.ObjectType.Web;
                        break;
                }
                return result;
            } finally {
                Logger.MethodEnd(
                    methodName);
            }
        }

        /// <summary>
        /// Maps SharePoint error type to the service error type. An unlisted value falls back to
        /// FatalError, the most severe listed member, not Information.
        /// </summary>
        internal static global::Service.Types.ErrorType ConvertErrorType(this SPDeploymentErrorType errorType) {

            const string methodName = "ExtensionMethods.ConvertErrorType";
            Logger.MethodStart(
                methodName);
            try {
                var result = global::Service.Types.ErrorType.FatalError;
                switch (errorType) {
                    case SPDeploymentErrorType.Information:
                        result = global::Service.Types.ErrorType.Information;
                        break;
                    case SPDeploymentErrorType.Warning:
                        result = global::Service.Types.ErrorType.Warning;
                        break;
                    case SPDeploymentErrorType.Error:
                        result = global::Service.Types.ErrorType.Error;
                        break;
                    case SPDeploymentErrorType.FatalError:
                        result = global::Service.Types.ErrorType.FatalError;
                        break;
                }
                return result;
            } finally {
                Logger.MethodEnd(
                    methodName);
            }

        }

        /// <summary>
        /// Maps the service include-security value to SharePoint's. Unlike the conversions from
        /// SharePoint, an unlisted value such as (SPXIncludeSecurity)99 throws ArgumentException
        /// naming the "security" parameter.
        /// </summary>
        internal static SPIncludeSecurity ConvertToSharePointIncludeSecurity(this global::Service.Types.SPXIncludeSecurity security) {
            const string methodName = "ExtensionMethods.ConvertToSharePointIncludeSecurity";
            Logger.MethodStart(
                methodName);
            try {

                // The None preset is overwritten or never returned, since the default branch
                // throws.
                var result = SPIncludeSecurity.None;

                switch (security) {
                    case global::Service.Types.SPXIncludeSecurity.None:
                        result = SPIncludeSecurity.None;
                        break;
                    case global::Service.Types.SPXIncludeSecurity.WssOnly:
                        result = SPIncludeSecurity.WssOnly;
                        break;
                    case global::Service.Types.SPXIncludeSecurity.All:
                        result = SPIncludeSecurity.All;
                        break;
                    default:
                        throw new ArgumentException(
                            "Unknown security value",
                            "security");
                }
                return result;
            } finally {
                Logger.MethodEnd(
                    methodName);
            }
        }

        /// <summary>
        /// Maps the service update-versions value to SharePoint's; only Append, Overwrite and
        /// Ignore convert, and anything else throws ArgumentException.
        /// </summary>
        internal static SPUpdateVersions ConvertToSharePointUpdateVersions(this global::Service.Types.SPXUpdateVersions version) {
            const string methodName = "ExtensionMethods.ConvertToSharePointUpdateVersions";
            Logger.MethodStart(
                methodName);
            try {
                var result = SPUpdateVersions.Append;
                switch (version) {
                    case global::Service.Types.SPXUpdateVersions.Append:
                        result = SPUpdateVersions.Append;
                        break;
                    case global::Service.Types.SPXUpdateVersions.Overwrite:
                        result = SPUpdateVersions.Overwrite;
                        break;
                    case global::Service.Types.SPXUpdateVersions.Ignore:
                        result = SPUpdateVersions.Ignore;
                        break;
                    default:
                        throw new ArgumentException(
                            "Unknown version value",
                            "version");
                }
                return result;
            } finally {
                Logger.MethodEnd(
                    methodName);
            }
        }

        /// <summary>
        /// Maps the service user-info option to SharePoint's. ReplaceUserWithSystemAccount becomes
        /// SPImportUserInfoDateTimeOption.Replace, the one pair here whose member names differ.
        /// Unlisted values throw ArgumentException.
        /// </summary>
        internal static SPImportUserInfoDateTimeOption ConvertToSharePointImportUserInfoDateTimeOption(this global::Service.Types.SPXImportUserInfoDateTimeOption dateTimeOption) {
            const string methodName = "ExtensionMethods.ConvertToSharePointImportUserInfoDateTimeOption";
            Logger.MethodStart(
                methodName);
            try {
                var result = SPImportUserInfoDateTimeOption.ImportAll;
                switch (dateTimeOption) {
                    case global::Service.Types.SPXImportUserInfoDateTimeOption.ImportAll:
                        result = SPImportUserInfoDateTimeOption.ImportAll;
                        break;
                    case global::Service.Types.SPXImportUserInfoDateTimeOption.ReplaceUserWithSystemAccount:
                        result = SPImportUserInfoDateTimeOption.Replace;
                        break;
                    case global::Service.Types.SPXImportUserInfoDateTimeOption.None:
                        result = SPImportUserInfoDateTimeOption.None;
                        break;
                    default:
                        throw new ArgumentException(
                            "Unknown version value",
                            "version");
                }
                return result;
            } finally {
                Logger.MethodEnd(
                    methodName);
            }
        }

        /// <summary>
        /// Maps a SharePoint recycle-bin item type to the service type; a value outside the seven
        /// listed members falls back to ListItem.
        /// </summary>
        internal static global::Service.Types.SPXSPRecycleBinItemType ConvertToSPXSPRecycleBinItemType(this SPRecycleBinItemType recycleBinItem) {
            const string methodName = "ExtensionMethods.ConvertToSharePointImportUserInfoDateTimeOption";
            Logger.MethodStart(
                methodName);
            try {
                global::Service.Types.SPXSPRecycleBinItemType result = global::Service.Types.SPXSPRecycleBinItemType.ListItem;
                switch (recycleBinItem) {
                    case SPRecycleBinItemType.Attachment:
                        result = global::Service.Types.SPXSPRecycleBinItemType.Attachment;
                        break;
                    case SPRecycleBinItemType.File:
                        result = global::Service.Types.SPXSPRecycleBinItemType.File;
                        break;
                    case SPRecycleBinItemType.FileVersion:
                        result = global::Service.Types.SPXSPRecycleBinItemType.FileVersion;
                        break;
                    case SPRecycleBinItemType.Folder:
                        result = global::Service.Types.SPXSPRecycleBinItemType.Folder;
                        break;
                    case SPRecycleBinItemType.FolderWithLists:
                        result = global::Service.Types.SPXSPRecycleBinItemType.FolderWithLists;
                        break;
                    case SPRecycleBinItemType.List:
                        result = global::Service.Types.SPXSPRecycleBinItemType.List;
                        break;
                    case SPRecycleBinItemType.ListItem:
                        result = global::Service.Types.SPXSPRecycleBinItemType.ListItem;
                        break;
                }
                return result;
            } finally {
                Logger.MethodEnd(
                    methodName);
            }
        }

        /// <summary>
        /// Converts back to SharePoint's recycle-bin item type. An unlisted value also yields
        /// ListItem, because the default branch leaves the preset untouched.
        /// </summary>
        internal static SPRecycleBinItemType ConvertToSPRecycleBinItemType(this global::Service.Types.SPXSPRecycleBinItemType recycleBinItem) {
            const string methodName = "ExtensionMethods.ConvertToSPRecycleBinItemType";
            Logger.MethodStart(
                methodName);
            try {
                SPRecycleBinItemType result = SPRecycleBinItemType.ListItem;
                switch (recycleBinItem) {
                    case global::Service.Types.SPXSPRecycleBinItemType.File:
                        result = SPRecycleBinItemType.File;
                        break;
                    case global::Service.Types.SPXSPRecycleBinItemType.FileVersion:
                        result = SPRecycleBinItemType.FileVersion;
                        break;
                    case global::Service.Types.SPXSPRecycleBinItemType.ListItem:
                        result = SPRecycleBinItemType.ListItem;
                        break;
                    case global::Service.Types.SPXSPRecycleBinItemType.List:
                        result = SPRecycleBinItemType.List;
                        break;
                    case global::Service.Types.SPXSPRecycleBinItemType.Folder:
                        result = SPRecycleBinItemType.Folder;
                        break;
                    case global::Service.Types.SPXSPRecycleBinItemType.FolderWithLists:
                        result = SPRecycleBinItemType.FolderWithLists;
                        break;
                    case global::Service.Types.SPXSPRecycleBinItemType.Attachment:
                        result = SPRecycleBinItemType.Attachment;
                        break;
                    default:
                        break;
                }
                return result;
            } finally {
                Logger.MethodEnd(
                    methodName);
            }
        }

    }
}
