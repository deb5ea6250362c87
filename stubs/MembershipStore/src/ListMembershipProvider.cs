// Stand-in for the ASP.NET membership store that a SharePoint web application's forms zone names (e.g. a SQL membership
// database): a membership provider whose users and passwords are listed in its configuration entry,
//   <add name="..." type="MembershipStore.ListMembershipProvider, MembershipStore" users="login:password;login:password" />.
// The transfer service only validates users; the other members of the provider contract are not supported.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Web.Security;

namespace MembershipStore
{
    public class ListMembershipProvider : MembershipProvider
    {
        private Dictionary<string, string> users = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public override void Initialize(string name, NameValueCollection config)
        {
            users = (config["users"] ?? "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(u => u.Split(new[] { ':' }, 2))
                .ToDictionary(u => u[0].Trim(), u => u.Length > 1 ? u[1] : "", StringComparer.OrdinalIgnoreCase);
            config.Remove("users");
            base.Initialize(name, config);
        }

        public override bool ValidateUser(string username, string password)
        {
            string expected;
            // Logins match ignoring case and passwords by exact clear-text equality. Failed
            // attempts are not counted and no user is ever locked out, unlike
            // SqlMembershipProvider, which locks a user after too many failed attempts.
            return username != null && users.TryGetValue(username, out expected) && expected == password;
        }

        public override string ApplicationName { get; set; }
        public override bool EnablePasswordReset => false;
        public override bool EnablePasswordRetrieval => false;
        public override int MaxInvalidPasswordAttempts => int.MaxValue;
        public override int MinRequiredNonAlphanumericCharacters => 0;
        public override int MinRequiredPasswordLength => 0;
        public override int PasswordAttemptWindow => 0;
        public override MembershipPasswordFormat PasswordFormat => MembershipPasswordFormat.Clear;
        public override string PasswordStrengthRegularExpression => "";
        public override bool RequiresQuestionAndAnswer => false;
        public override bool RequiresUniqueEmail => false;
        /// <summary>
        /// From here to the end, every member throws NotSupportedException, where
        /// SqlMembershipProvider carries these operations out against its database.
        /// </summary>
        public override bool ChangePassword(string username, string oldPassword, string newPassword) => throw new NotSupportedException();
        public override bool ChangePasswordQuestionAndAnswer(string username, string password, string newPasswordQuestion, string newPasswordAnswer) => throw new NotSupportedException();
        public override MembershipUser CreateUser(string username, string password, string email, string passwordQuestion, string passwordAnswer, bool isApproved, object providerUserKey, out MembershipCreateStatus status) => throw new NotSupportedException();
        public override bool DeleteUser(string username, bool deleteAllRelatedData) => throw new NotSupportedException();
        public override MembershipUserCollection FindUsersByEmail(string emailToMatch, int pageIndex, int pageSize, out int totalRecords) => throw new NotSupportedException();
        public override MembershipUserCollection FindUsersByName(string usernameToMatch, int pageIndex, int pageSize, out int totalRecords) => throw new NotSupportedException();
        public override MembershipUserCollection GetAllUsers(int pageIndex, int pageSize, out int totalRecords) => throw new NotSupportedException();
        public override int GetNumberOfUsersOnline() => throw new NotSupportedException();
        public override string GetPassword(string username, string answer) => throw new NotSupportedException();
        public override MembershipUser GetUser(string username, bool userIsOnline) => throw new NotSupportedException();
        public override MembershipUser GetUser(object providerUserKey, bool userIsOnline) => throw new NotSupportedException();
        public override string GetUserNameByEmail(string email) => throw new NotSupportedException();
        public override string ResetPassword(string username, string answer) => throw new NotSupportedException();
        public override bool UnlockUser(string userName) => throw new NotSupportedException();
        public override void UpdateUser(MembershipUser user) => throw new NotSupportedException();
    }
}
