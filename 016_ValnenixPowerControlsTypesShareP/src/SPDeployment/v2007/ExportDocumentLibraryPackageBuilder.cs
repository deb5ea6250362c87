// A document library of the v2007 target: the v2007 list builder writing a DocumentLibrary element (as v2013.ExportDocumentLibraryPackageBuilder).
using System;

namespace Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2007
{
	using Valnenix.PowerControls.Types.SharePoint.Enumerations;
	using Manifest = Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2010.Manifest;

	/// <summary>
	/// Adds no members of its own. Its only difference from the v2007 list builder is the manifest
	/// object it passes to the base, so the list is written as a document library rather than a
	/// plain list.
	/// </summary>
	internal class ExportDocumentLibraryPackageBuilder : ExportListPackageBuilder, IExportDocumentLibraryPackageBuilder
	{
		/// <summary>
		/// Every argument is passed on to the base in order. origTemplateId only fills
		/// DocumentTemplateId: null stays null, and a Guid becomes its default hyphenated string.
		/// Unlike the v2010 builder, this v2007 signature has no title/description resource, data
		/// source or validation arguments to forward.
		/// </summary>
		internal ExportDocumentLibraryPackageBuilder(
			Service.Types.TargetInformation targetInformation, string temporaryFolder, Guid listId, Guid rootFolderId,
			Guid parentFolderId, string title, Guid parentWebId, string parentWebUrl, string leafName,
			SharePointListServerTemplate baseTemplate, string siteUrl, Guid? templateFeatureId, string imageUrl,
			SPBaseType listBaseType, long flags, string dirLocationName, DateTime timeCreated, int? authorId,
			int listDirection, string listDescription, int listReadSecurity, int listWriteSecurity,
			int listVersion, Guid? origTemplateId, string welcomePageUrl,
			string metaInfo, int? maxMajorVersions, int? maxMajorWithMinorVersions,
			IManifestObjectCache cache
		)
			: base(targetInformation, temporaryFolder, listId, rootFolderId, parentFolderId, title, parentWebId, parentWebUrl, leafName, baseTemplate, siteUrl,
					templateFeatureId, imageUrl, listBaseType, flags, dirLocationName, timeCreated, authorId, listDirection, listDescription, listReadSecurity,
					listWriteSecurity, listVersion, welcomePageUrl, metaInfo, maxMajorVersions, maxMajorWithMinorVersions, cache,
					new Manifest.SPDocumentLibrary { DocumentTemplateId = origTemplateId?.ToString() })
		{
		}
	}
}
