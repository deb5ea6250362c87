using System;

namespace Valnenix.PowerControls.Types.SharePoint
{
    /// <summary>
    /// Entry id of a web-service object: OpenEntryId builds the object again from what it was made
    /// of, as the content-database item entry ids do from their cached data.
    /// </summary>
    internal class SharePointWSEntryId : IEntryId<IPowerControlsObject>
    {
        private readonly Func<IPowerControlsObject> open;

        internal SharePointWSEntryId(Func<IPowerControlsObject> open)
        {
            this.open = open;
        }

        IPowerControlsObject IEntryId<IPowerControlsObject>.OpenEntryId()
        {
            return this.open();
        }
    }
}
