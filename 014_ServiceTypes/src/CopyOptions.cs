/*
 * Groups four import settings, a flag to ignore web parts plus three SPX enum choices, which
 * ImportRequest sends as a required message header. The parameterless constructor gives the
 * defaults used when a caller sets nothing, and the other constructor sets all four at once.
 */
using System.Runtime.Serialization;

namespace Service.Types
{
    [DataContract]
    public class CopyOptions
    {
        [DataMember]
        public bool IgnoreWebParts;

        [DataMember]
        public SPXIncludeSecurity IncludeSecurity;

        [DataMember]
        public SPXUpdateVersions UpdateVersions;

        [DataMember]
        public SPXImportUserInfoDateTimeOption UserInfoDateTime;

        public CopyOptions()
        {
            IgnoreWebParts = false;
            IncludeSecurity = SPXIncludeSecurity.None;
            UpdateVersions = SPXUpdateVersions.Ignore;
            UserInfoDateTime = SPXImportUserInfoDateTimeOption.None;
        }

        public CopyOptions(bool ignoreWebParts, SPXIncludeSecurity includeSecurity, SPXUpdateVersions updateVersions, SPXImportUserInfoDateTimeOption userInfoDateTime)
        {
            IgnoreWebParts = ignoreWebParts;
            IncludeSecurity = includeSecurity;
            UpdateVersions = updateVersions;
            UserInfoDateTime = userInfoDateTime;
        }
    }
}
