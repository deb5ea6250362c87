namespace Valnenix.PowerControls.Types.SharePoint.CopyManager.v2007.Tables
{
    public class AllDocStreams
    {

        public const string ALL_DOC_STREAMS_CONTENT = "Content";

        public const string ALL_DOC_STREAMS_SIZE = "Size";

        /// <summary>
        /// Prevents instances to be created.
        /// </summary>
        private AllDocStreams() { }

    }
}
