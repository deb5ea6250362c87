/*
 * Keeps the values needed to build one SharePoint item and builds that item only when it is asked
 * for, with one entry type per server generation. Each subclass constructor forwards its thirteen
 * arguments unchanged to the base constructor, which stores them in private fields. A caller opens
 * the entry through IEntryId<IPowerControlsObject>.OpenEntryId. The base class then passes the
 * stored values, with no field-column list, to the abstract CreateSharePointItemInstance, and the
 * subclass override decides which SharePointItem type is created. Each open creates a new item
 * from the same stored values.
 */
using System;
using System.Collections.Generic;

using Valnenix.Data;
using Valnenix.Data.SharePoint;

namespace Valnenix.PowerControls.Types.SharePoint
{
    /// <summary>
    /// Represents the cached SharePoint item data.
    /// </summary>
    internal abstract class SharePointItemEntryId : IEntryId<IPowerControlsObject>
    {
        #region Fields (13)

        /// <summary>
        /// The dictionary reference is kept, not copied, and the same object is handed to every
        /// item built from this entry, so changes made to it before a later OpenEntryId call are
        /// seen by that call.
        /// </summary>
        private Dictionary<string, object> _itemData;
        private Guid _webId;
        private Guid _parentId;
        private String _listDirName;
        private Enumerations.ListFlags.Flag _listFlags;
        private Enumerations.SharePointListServerTemplate _listServerTemplate;
        /// <summary>
        /// The entry never calls the provider itself; it only hands the stored reference on to each
        /// item it builds.
        /// </summary>
        private ISharePointItemDataProvider _dataProvider;
        private string _displayPath;
        private String _key;
        private Enumerations.SharePointSiteWebTemplate _siteWebTemplate;
        private Boolean _containedInHiddenList;
        /// <summary>
        /// The product version and the web UI version are separate Int32 fields, so the compiler
        /// cannot catch a swap between them; the 2007 variant receives the web UI version but does
        /// not pass it on.
        /// </summary>
        private Int32 _productVersion;
        private Int32 _webUiVersion;
        #endregion Fields

        #region Major Methods (3)

        /// <summary>
        /// Creates the cache item.
        /// </summary>
        /// <param name="itemData">Item data.</param>
        /// <param name="webId">Web identifier.</param>
        /// <param name="parentId">Parent identifier.</param>
        /// <param name="listDirName">The lists directory name.</param>
        /// <param name="listFlags">List type flags.</param>
        /// <param name="listServerTemplate">List template type.</param>
        /// <param name="dataProvider">The data provider.</param>
        /// <param name="displayPath">Fully qualified path.</param>
        /// <param name="fieldsColumns">Helper list for compatibility between 2010 and 2007 (2007 compares with fieldschema stored in list order).</param>
        /// <param name="key">Item key.</param>
        /// <param name="siteWebTemplate">Site web template.</param>
        /// <param name="containedInHiddenList">Is in hidden list.</param>
        /// <param name="webUiVersion">Web UI Version</param>
        /// <param name="productVersion">SharePoint Product Version</param>
        protected abstract SharePointItem CreateSharePointItemInstance(Dictionary<string, object> itemData,
            Guid webId,
            Guid parentId,
            String listDirName,
            Enumerations.ListFlags.Flag listFlags,
            Enumerations.SharePointListServerTemplate listServerTemplate,
            ISharePointItemDataProvider dataProvider,
            string displayPath,
            System.Collections.Generic.List<FieldColumn> fieldsColumns,
            String key,
            Enumerations.SharePointSiteWebTemplate siteWebTemplate,
            Boolean containedInHiddenList,
            Int32 productVersion,
            Int32 webUiVersion);

        /// <summary>
        /// Performs no checks: null keys, empty paths or zero versions are stored exactly as given.
        /// These private fields are assigned only here, so an entry's values stay fixed for its
        /// lifetime.
        /// </summary>
        internal SharePointItemEntryId(Dictionary<string, object> itemData,
            Guid webId,
            Guid parentId,
            String listDirName,
            Enumerations.ListFlags.Flag listFlags,
            Enumerations.SharePointListServerTemplate listServerTemplate,
            ISharePointItemDataProvider dataProvider,
            string displayPath,
            String key, 
            Enumerations.SharePointSiteWebTemplate siteWebTemplate, 
            Boolean containedInHiddenList,
            Int32 productVersion,
            Int32 webUiVersion)
            {
            _itemData = itemData;
            _webId = webId;
            _parentId = parentId;
            _listDirName = listDirName;
            _listFlags = listFlags;
            _listServerTemplate = listServerTemplate;
            _dataProvider = dataProvider; 
            _displayPath = displayPath;
            _key = key;
            _siteWebTemplate = siteWebTemplate;
            _containedInHiddenList = containedInHiddenList;
            _productVersion = productVersion;
            _webUiVersion = webUiVersion;
            }

        /// <summary>
        /// This is an explicit interface implementation, so it can be reached only through a
        /// reference typed as IEntryId&lt;IPowerControlsObject&gt;, not through a variable of this
        /// class type.
        /// </summary>
        IPowerControlsObject IEntryId<IPowerControlsObject>.OpenEntryId()
            {
            // The arguments must follow the factory's parameter order. Several neighbours share a
            // type (webId and parentId are both Guid; listDirName, displayPath and key are
            // strings), so a misplaced argument still compiles. The null fills the fieldsColumns
            // slot, so items opened this way never receive a column list from the entry.
            return CreateSharePointItemInstance(
                _itemData,
                _webId,
                _parentId,
                _listDirName,
                _listFlags,
                _listServerTemplate,
                _dataProvider,
                _displayPath,
                null,
                _key,
                _siteWebTemplate,
                _containedInHiddenList,
                _productVersion,
                _webUiVersion);
            }

        #endregion Major Methods
    }

    /// <summary>
    /// Represents a SharePoint item entry in the SharePointItemCacheList.
    /// </summary>
    internal class SharePointItemEntryId2007 : SharePointItemEntryId
    {
        /// <summary>
        /// Adds no state of its own; every argument goes unchanged to the base constructor, which
        /// keeps it until the entry is opened.
        /// </summary>
        internal SharePointItemEntryId2007(Dictionary<string, object> itemData, 
            Guid webId,
            Guid parentId,
            String listDirName,
            Enumerations.ListFlags.Flag listFlags,
            Enumerations.SharePointListServerTemplate listServerTemplate,
            ISharePointItemDataProvider dataProvider,
            string displayPath,
            String key, 
            Enumerations.SharePointSiteWebTemplate siteWebTemplate,
            Boolean containedInHiddenList,
            Int32 productVersion,
            Int32 webUiVersion)
            :base(itemData, 
                  webId,
                  parentId, 
                  listDirName, 
                  listFlags, 
                  listServerTemplate, 
                  dataProvider, 
                  displayPath,
                  key, 
                  siteWebTemplate, 
                  containedInHiddenList,
                  productVersion,
                  webUiVersion)
            {
            
            }


        /// <summary>
        /// Called only by the base OpenEntryId, which supplies the stored fields and a null
        /// fieldsColumns; the override just chooses the 2007 item type.
        /// </summary>
        protected override SharePointItem CreateSharePointItemInstance(Dictionary<string, object> itemData,
            Guid webId,
            Guid parentId,
            String listDirName,
            Enumerations.ListFlags.Flag listFlags,
            Enumerations.SharePointListServerTemplate listServerTemplate,
            ISharePointItemDataProvider dataProvider,
            string displayPath,
            System.Collections.Generic.List<FieldColumn> fieldsColumns,
            String key,
            Enumerations.SharePointSiteWebTemplate siteWebTemplate, 
            Boolean containedInHiddenList,
            Int32 productVersion, 
            Int32 webUiVersion)
            {
            // The 2007 item constructor is called with thirteen values ending in productVersion.
            // The webUiVersion parameter is accepted to match the abstract signature but goes no
            // further, so an entry stored with web UI version 15 produces an item with no web UI
            // version.
            return new SharePointItem2007(itemData,
                webId,
                parentId,
                listDirName,
                listFlags,
                listServerTemplate,
                dataProvider,
                displayPath,
                fieldsColumns,
                key,
                siteWebTemplate,
                containedInHiddenList,
                productVersion);
            }

       
        }

    /// <summary>
    /// Represents a SharePoint item entry in the SharePointItemCacheList.
    /// </summary>
    internal class SharePointItemEntryId2010 : SharePointItemEntryId
        {
        /// <summary>
        /// Same forwarding as the other entry types; the only difference lies in which item type
        /// the override creates.
        /// </summary>
        internal SharePointItemEntryId2010(Dictionary<string, object> itemData, 
            Guid webId,
            Guid parentId,
            String listDirName,
            Enumerations.ListFlags.Flag listFlags,
            Enumerations.SharePointListServerTemplate listServerTemplate,
            ISharePointItemDataProvider dataProvider,
            string displayPath,
            String key, 
            Enumerations.SharePointSiteWebTemplate siteWebTemplate,
            Boolean containedInHiddenList,
            Int32 productVersion,
            Int32 webUiVersion)
            : base(itemData, 
                   webId,
                   parentId, 
                   listDirName, 
                   listFlags, 
                   listServerTemplate, 
                   dataProvider, 
                   displayPath,
                   key, 
                   siteWebTemplate, 
                   containedInHiddenList,
                   productVersion, 
                   webUiVersion)
            {
            
            }


        /// <summary>
        /// Receives the base entry's stored values in the same order the base passes them, with
        /// fieldsColumns set to null on that path.
        /// </summary>
        protected override SharePointItem CreateSharePointItemInstance(Dictionary<string, object> itemData,
            Guid webId,
            Guid parentId,
            String listDirName,
            Enumerations.ListFlags.Flag listFlags,
            Enumerations.SharePointListServerTemplate listServerTemplate,
            ISharePointItemDataProvider dataProvider,
            string displayPath,
            System.Collections.Generic.List<FieldColumn> fieldsColumns,
            String key,
            Enumerations.SharePointSiteWebTemplate siteWebTemplate, 
            Boolean containedInHiddenList,
            Int32 productVersion, 
            Int32 webUiVersion)
            {
            // Unlike the 2007 override, this one passes all fourteen values, webUiVersion
            // included, to the 2010 item constructor, in the same order as its own parameters.
            return new SharePointItem2010(itemData,
                webId,
                parentId,
                listDirName,
                listFlags,
                listServerTemplate,
                dataProvider,
                displayPath,
                fieldsColumns,
                key,
                siteWebTemplate,
                containedInHiddenList,
                productVersion,
                webUiVersion);
            }

       
        }

    /// <summary>
    /// Represents a SharePoint item entry in the SharePointItemCacheList.
    /// </summary>
    internal class SharePointItemEntryId2013 : SharePointItemEntryId
        {
        /// <summary>
        /// Holds nothing beyond what the base stores; the concrete class is chosen by whatever
        /// creates the entry, and that choice fixes the item type that opening it will build.
        /// </summary>
        internal SharePointItemEntryId2013(Dictionary<string, object> itemData, 
            Guid webId,
            Guid parentId,
            String listDirName,
            Enumerations.ListFlags.Flag listFlags,
            Enumerations.SharePointListServerTemplate listServerTemplate,
            ISharePointItemDataProvider dataProvider,
            string displayPath,
            String key, 
            Enumerations.SharePointSiteWebTemplate siteWebTemplate,
            Boolean containedInHiddenList,
            Int32 productVersion,
            Int32 webUiVersion)
            : base(itemData, 
                   webId,
                   parentId, 
                   listDirName, 
                   listFlags, 
                   listServerTemplate, 
                   dataProvider, 
                   displayPath,
                   key, 
                   siteWebTemplate, 
                   containedInHiddenList,
                   productVersion, 
                   webUiVersion)
        {
            
            }


        /// <summary>
        /// The override's signature must match the abstract declaration exactly, even though only
        /// the constructed type changes between the entry types.
        /// </summary>
        protected override SharePointItem CreateSharePointItemInstance(Dictionary<string, object> itemData,
            Guid webId,
            Guid parentId,
            String listDirName,
            Enumerations.ListFlags.Flag listFlags,
            Enumerations.SharePointListServerTemplate listServerTemplate,
            ISharePointItemDataProvider dataProvider,
            string displayPath,
            System.Collections.Generic.List<FieldColumn> fieldsColumns,
            String key,
            Enumerations.SharePointSiteWebTemplate siteWebTemplate, 
            Boolean containedInHiddenList,
            Int32 productVersion, 
            Int32 webUiVersion)
            {
            // Creates a new 2013 item on every call, so two opens of one entry give two distinct
            // objects built from the same stored dictionary and provider references.
            return new SharePointItem2013(itemData,
                webId,
                parentId,
                listDirName,
                listFlags,
                listServerTemplate,
                dataProvider,
                displayPath,
                fieldsColumns,
                key,
                siteWebTemplate,
                containedInHiddenList,
                productVersion,
                webUiVersion);
            }

       
        }

    /// <summary>
    /// Represents a SharePoint item entry in the SharePointItemCacheList.
    /// </summary>
    internal class SharePointItemEntryId2016 : SharePointItemEntryId
    {
        /// <summary>
        /// Forwards its arguments unchanged to the base constructor, like the other three entry
        /// types.
        /// </summary>
        internal SharePointItemEntryId2016(Dictionary<string, object> itemData,
            Guid webId,
            Guid parentId,
            String listDirName,
            Enumerations.ListFlags.Flag listFlags,
            Enumerations.SharePointListServerTemplate listServerTemplate,
            ISharePointItemDataProvider dataProvider,
            string displayPath,
            String key,
            Enumerations.SharePointSiteWebTemplate siteWebTemplate,
            Boolean containedInHiddenList,
            Int32 productVersion,
            Int32 webUiVersion)
            : base(itemData,
                   webId,
                   parentId,
                   listDirName,
                   listFlags,
                   listServerTemplate,
                   dataProvider,
                   displayPath,
                   key,
                   siteWebTemplate,
                   containedInHiddenList,
                   productVersion,
                   webUiVersion)
        {

        }


        /// <summary>
        /// Called through the base OpenEntryId, which never supplies a column list, so
        /// fieldsColumns is null here whenever the entry is opened.
        /// </summary>
        protected override SharePointItem CreateSharePointItemInstance(Dictionary<string, object> itemData,
            Guid webId,
            Guid parentId,
            String listDirName,
            Enumerations.ListFlags.Flag listFlags,
            Enumerations.SharePointListServerTemplate listServerTemplate,
            ISharePointItemDataProvider dataProvider,
            string displayPath,
            System.Collections.Generic.List<FieldColumn> fieldsColumns,
            String key,
            Enumerations.SharePointSiteWebTemplate siteWebTemplate,
            Boolean containedInHiddenList,
            Int32 productVersion,
            Int32 webUiVersion)
        {
            // Passes all fourteen values, webUiVersion included, in parameter order to the 2016
            // item constructor; the item receives this entry's stored values exactly as they were
            // given to its constructor.
            return new SharePointItem2016(itemData,
                webId,
                parentId,
                listDirName,
                listFlags,
                listServerTemplate,
                dataProvider,
                displayPath,
                fieldsColumns,
                key,
                siteWebTemplate,
                containedInHiddenList,
                productVersion,
                webUiVersion);
        }


    }
}
