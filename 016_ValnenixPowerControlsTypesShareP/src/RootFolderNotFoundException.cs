/*
 * Exception derived from ApplicationException that can be raised with or without a message and
 * adds no state of its own.
 */
using System;

namespace Valnenix.PowerControls.Types.SharePoint
{
    public class RootFolderNotFoundException : ApplicationException
    {
        public RootFolderNotFoundException(string message) : base(message)
        {
        }

        public RootFolderNotFoundException()
        {
        }
    }
}
