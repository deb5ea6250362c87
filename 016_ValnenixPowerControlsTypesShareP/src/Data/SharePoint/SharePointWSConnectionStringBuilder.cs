using System;
using System.Data.Common;

namespace Valnenix.Data.SharePoint
{
    /// <summary>
    /// Connection settings of a web-service data store: the web's address and how many lookup
    /// columns one list query may carry.
    /// </summary>
    public class SharePointWSConnectionStringBuilder : DbConnectionStringBuilder
    {
        public string Url
        {
            get { object value; return TryGetValue("Url", out value) ? (string)value : null; }
            set { this["Url"] = value; }
        }

        /// <summary>The server's default list view lookup threshold is 8.</summary>
        public int LookupThreshold
        {
            get { object value; return TryGetValue("LookupThreshold", out value) ? Convert.ToInt32(value) : 8; }
            set { this["LookupThreshold"] = value; }
        }
    }
}
