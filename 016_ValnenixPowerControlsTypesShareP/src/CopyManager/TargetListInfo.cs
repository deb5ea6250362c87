using System;
using System.Collections.Generic;

using Valnenix.PowerControls;
using Valnenix.PowerControls.Types.Enumerations;
using Valnenix.PowerControls.Types.SharePoint.CopyManager;
using Valnenix.PowerControls.Types.SharePoint.Enumerations;

namespace Valnenix.PowerControls.Types.SharePoint.CopyManager
{
    public class TargetListInfo
    {
        public TargetListInfo(SharePointWSList targetList)
        {
            this.targetList = targetList;
            this.parentWebUrl = targetList.WebFullUrl;
            this.serverTemplate = targetList.ListServerTemplate;
            this.flags = targetList.Flags;
            this.displayName = targetList.DisplayName;
            this.contentTypes = targetList.GetContentTypes();
            this.listId = targetList.Id;
            this.webId = targetList.WebId;
            this.siteId = targetList.SiteCollectionId;
            this.baseType = targetList.BaseType;
        }

        public TargetListInfo(string parentWebUrl, SharePointListBaseType baseType,
                              SharePointListServerTemplate serverTemplate, ListFlags.Flag flags, string displayName)
        {
            this.parentWebUrl = parentWebUrl;
            this.serverTemplate = serverTemplate;
            this.flags = flags;
            this.displayName = displayName;
            this.baseType = baseType;
        }

        /// <summary>
        /// Gets parent web (Subweb or Site) Url of the target list.
        /// </summary>
        public string ParentWebUrl
        {
            get
            {
                return this.parentWebUrl;
            }
        }

        /// <summary>
        /// Gets the display name of the target list.
        /// </summary>
        public string DisplayName
        {
            get
            {
                return this.displayName;
            }
        }

        public SharePointListServerTemplate ServerTemplate
        {
            get
            {
                return this.serverTemplate;
            }
        }

        public ListFlags.Flag Flags
        {
            get
            {
                return this.flags;
            }
        }

        public Dictionary<string, ContentTypeIdInfo> ContentTypes
        {
            get
            {
                return this.contentTypes;
            }
        }

        /// <summary>
        /// Gets a boolean value indicating whether the list already exists on the target.
        /// </summary>
        public bool Exists
        {
            get
            {
                return this.targetList != null;
            }
        }

        public Guid ListId
        {
            get
            {
                return this.listId;
            }
        }

        public Guid WebId
        {
            get
            {
                return this.webId;
            }
        }

        public Guid SiteId
        {
            get
            {
                return this.siteId;
            }
        }

		public Guid? FeatureId
		{
			get
			{
				if (this.targetList == null)
					return null;
				return this.targetList.FeatureId;
			}
		}

        public SharePointListBaseType BaseType
        {
            get
            {
                return this.baseType;
            }
        }

		/// <summary>
		/// Returns boolean indicating whether a ListItem exists base on its itemId.
		/// </summary>
		/// <param name="itemId">GUID</param>
		/// <returns>bool</returns>
		public bool ListItemExists(Guid itemId)
		{
			bool exists = false;

			if (this.targetList != null)
				exists = this.targetList.ListItemExists(itemId);

			return exists;
		}

		/// <summary>
		/// Returns boolean indicating whether a ListItem exists base on DIR_NAME and LEAF_NAME.
		/// </summary>
		/// <param name="dirName">String</param>
		/// <param name="leafName">String</param>
		/// <returns>bool</returns>
		public bool ListItemExists(string dirName, string leafName)
		{
			bool exists = false;

			if (this.targetList != null)
				exists = this.targetList.ListItemExists(dirName, leafName);

			return exists;
		}

        public int GetChildCount(PowerControlsObjectTypes objectTypes)
        {
            int count = 0;
            if (this.targetList != null)
                count = this.targetList.GetChildCount(objectTypes);
            return count;
        }

        private SharePointListServerTemplate serverTemplate;
        private ListFlags.Flag flags;

        /// <summary>
        /// Container for target SharePointWSList class (used for WS lookup - could be null).
        /// </summary>
        private SharePointWSList targetList;

        /// <summary>
        /// Indicates what derived types this base list may derive; e.g., workflowtask or discussion board items.
        /// </summary>
        private SharePointListBaseType baseType;

        private string parentWebUrl = string.Empty;

        private string displayName = string.Empty;

        private Dictionary<string, ContentTypeIdInfo> contentTypes = new Dictionary<string, ContentTypeIdInfo>();

        /// <summary>
        /// The Guid of the given list.
        /// </summary>
        private Guid listId = Guid.Empty;

        /// <summary>
        /// The Guid of the given web.
        /// </summary>
        private Guid webId = Guid.Empty;

        /// <summary>
        /// The Guid of the given site.
        /// </summary>
        private Guid siteId = Guid.Empty;
    }
}
