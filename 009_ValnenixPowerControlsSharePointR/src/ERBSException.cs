using System;

namespace Valnenix.PowerControls.SharePoint.RBS.Framework.RBSPluginSystem
{
    /// <summary>
    /// An RBS provider could not serve a request; RBSDiagnosticsMessage says why.
    /// </summary>
    public class ERBSException : Exception
    {
        public ERBSException(string rbsDiagnosticsMessage)
            : base(rbsDiagnosticsMessage)
        {
            RBSDiagnosticsMessage = rbsDiagnosticsMessage;
        }

        public string RBSDiagnosticsMessage { get; private set; }
    }

    /// <summary>
    /// A blob stream could not be read from its external store.
    /// </summary>
    public class ERBSIOError : ERBSException
    {
        public ERBSIOError(string blobStreamIdentifier, string error)
            : base(string.Format("RBS I/O error on blob '{0}': {1}", blobStreamIdentifier, error))
        {
            BlobStreamIdentifier = blobStreamIdentifier;
            Error = error;
        }

        public string BlobStreamIdentifier { get; private set; }

        public string Error { get; private set; }
    }

    /// <summary>
    /// No configured provider could be found or set up for a database's blob store.
    /// </summary>
    public class ERBSUnableToObtainProviderInformation : ERBSException
    {
        public ERBSUnableToObtainProviderInformation(string dbNameOrMessage)
            : base(string.Format("Unable to obtain RBS provider information: {0}", dbNameOrMessage))
        {
        }
    }
}
