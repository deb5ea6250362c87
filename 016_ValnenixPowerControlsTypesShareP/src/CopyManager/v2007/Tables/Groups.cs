/*
 * Holds the column names for Groups, Perms, RoleAssignment and Roles, each a set of string
 * constants behind a private constructor. PermsInfo is a small mutable record that pairs a new
 * scope id with an old and a new path. Roles also declares an enum of role types.
 */
using System;

namespace Valnenix.PowerControls.Types.SharePoint.CopyManager.v2007.Tables
{
    public class Groups
    {
        public const string TITLE = "Title";

        public const string DESCRIPTION = "Description";

        public const string OWNER = "Owner";

        public const string OWNER_IS_USER = "OwnerIsUser";

        public const string DL_ALIAS = "DLAlias";

        public const string DL_ERROR_MESSAGE = "DLErrorMessage";

        /// <summary>
        /// Spelt "ID" in capitals, unlike the "Id" ending used by other constants here; the value
        /// stands as written.
        /// </summary>
        public const string ID = "ID";

        public const string DL_FLAGS = "DLFlags";

        public const string DL_JOB_ID = "DLJobId";

        public const string DL_ARCHIVES = "DLArchives";

        public const string REQUEST_EMAIL = "RequestEmail";

        public const string FLAGS = "Flags";

        private Groups()
        {
        }
    }

    /// <summary>
    /// The constructor sets all three values, and each property setter can change them later, so
    /// anyone holding a PermsInfo can see its values change.
    /// </summary>
    public class PermsInfo
    {
        private Guid newScopeId;
        private string oldPath;
        private string newPath;

        public PermsInfo(Guid newScopeId, string oldPath, string newPath)
        {
            this.newScopeId = newScopeId;
            this.oldPath = oldPath;
            this.newPath = newPath;
        }

        public Guid NewScopeId
        {
            get { return newScopeId; }
            set { newScopeId = value; }
        }

        public string OldPath
        {
            get { return oldPath; }
            set { oldPath = value; }
        }

        public string NewPath
        {
            get { return newPath; }
            set { newPath = value; }
        }
    }

    public class Perms
    {
        public const string ANONYMOUS_PERM_MASK = "AnonymousPermMask";

        public const string SITE_ID = "SiteId";

        public const string SCOPE_URL = "ScopeUrl";

        public const string SCOPE_ID = "ScopeId";

        /// <summary>
        /// The value is "RoleDefWebId", which differs from the constant name ROLES_DEF_WEB_ID; the
        /// string value is what acts as the key.
        /// </summary>
        public const string ROLES_DEF_WEB_ID = "RoleDefWebId";

        public const string WEB_ID = "WebId";

        /// <summary>
        /// Prevents instances to be created.
        /// </summary>
        private Perms() { }
    }

    public class RoleAssignment
    {
        public const string ROLE_ID = "RoleId";

        public const string PRINCIPAL_ID = "PrincipalId";

        public const string SCOPE_ID = "ScopeId";

        public const string SITE_ID = "SiteId";

        private RoleAssignment()
        {
        }
    }

    public class Roles
    {
        public const string TYPE = "Type";

        public const string TITLE = "Title";

        public const string DESCRIPTION = "Description";

        public const string PERM_MASK = "PermMask";

        public const string HIDDEN = "Hidden";

        public const string ROLE_ORDER = "RoleOrder";

        public const string ROLE_ID = "RoleId";

        /// <summary>
        /// Prevents instances to be created.
        /// </summary>
        private Roles() { }

        /// <summary>
        /// Members take the implicit values 0 to 5 in order, UserDefined = 0 through Fullcontrol =
        /// 5. Casting an int outside that range gives an unnamed value rather than an error.
        /// </summary>
        public enum Types : int { UserDefined, LimitedAccess, Read, Contribute, Design, Fullcontrol };
    }
}
