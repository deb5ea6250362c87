/*
 * Holds the EventReceivers column names as string constants, each prefixed EVENT_RECEIVERS_, in a
 * class whose private constructor prevents instances.
 */
using System;

namespace Valnenix.PowerControls.Types.SharePoint.CopyManager.v2007.Tables
{
    public class EventReceivers
    {
        /// <summary>
        /// Several values, such as "Name", "Type", "DirName" and "LeafName", are plain words that
        /// other table classes here also use. The prefix in the constant name is what tells them
        /// apart in code.
        /// </summary>
        public const string EVENT_RECEIVERS_NAME = "Name";

        public const string EVENT_RECEIVERS_HOST_TYPE = "HostType";

        public const string EVENT_RECEIVERS_DIR_NAME = "DirName";

        public const string EVENT_RECEIVERS_LEAF_NAME = "LeafName";

        public const string EVENT_RECEIVERS_TYPE = "Type";

        public const string EVENT_RECEIVERS_SEQUENCE_NUMBER = "SequenceNumber";

        public const string EVENT_RECEIVERS_ASSEMBLY = "Assembly";

        public const string EVENT_RECEIVERS_CLASS = "Class";

        public const string EVENT_RECEIVERS_DATA = "Data";

        public const string EVENT_RECEIVERS_FILTER = "Filter";

        public const string EVENT_RECEIVERS_SOURCE_ID = "SourceId";

        public const string EVENT_RECEIVERS_SOURCE_TYPE = "SourceType";

        public const string EVENT_RECEIVERS_CREDENTIAL = "Credential";

        public const string EVENT_RECEIVERS_CONTEXT_TYPE = "ContextType";

        public const string EVENT_RECEIVERS_CONTEXT_EVENT_TYPE = "ContextEventType";

        public const string EVENT_RECEIVERS_CONTEXT_ID = "ContextId";

        public const string EVENT_RECEIVERS_CONTEXT_OBJECT_ID = "ContextObjectId";

        public const string EVENT_RECEIVERS_CONTEXT_COLLECTION_ID = "ContextCollectionId";

        /// <summary>
        /// This is private and the only constructor, so no instance can be created.
        /// </summary>
        private EventReceivers()
        {
        }
    }
}
