/*
 * Decides whether a domain user may delete a directory object together with its subtree. It reads
 * the object's DACL and weighs the access rules that name the user or one of the user's
 * authorization groups. ProcessPermissionsForUser drives the flow: it looks up the groups, sorts
 * the matching rules into explicit and inherited deny and allow lists, then checks them in the
 * order explicit deny, explicit allow, inherited deny, inherited allow. The first decisive result
 * wins. Every step is traced through Logger and echoed to LogStatement listeners, and each
 * evaluated rule is handed to ProcessAce listeners.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using Valnenix.Diagnostics;

namespace AdsiPermissionTests
{
    /// <summary>
    /// Exposed to COM with no class interface, so COM clients reach it only through
    /// IPermissionTest.
    /// </summary>
    [ComVisible(true)]
    [Guid("44AE759B-655F-4daa-B04D-F88901431076")]
    [ClassInterface(ClassInterfaceType.None)]
    public class DeleteTreeTest : IPermissionTest
    {
        #region Events
        /// <summary>
        /// Raised with the text of every info and error message this class logs, alongside the
        /// Logger output.
        /// </summary>
        public event LogStatmentEventHandler LogStatement;
        /// <summary>
        /// Raised once for each rule checked by ProcessDenyAces or ProcessAllowAces, before the
        /// rule is tested for the DeleteTree right; a rule that appears twice in a list is reported
        /// twice.
        /// </summary>
        public event ProcessAceEventHandler ProcessAce;
        #endregion Events


        #region Constructors
        /// <summary>
        /// A public parameterless constructor lets COM clients create the class.
        /// </summary>
        public DeleteTreeTest()
            : base()
        {
        }
        #endregion Constructors


        #region Public interface implementations
        /// <summary>
        /// Returns Allow, Deny, ImplicitDeny or ObjectNotFound for the DeleteTree right of userName
        /// on the object at lDapPathToTest. An unknown user, a user with no groups, or no matching
        /// rule all end in Deny.
        /// </summary>
        public PermissionResult ProcessPermissionsForUser(string userName, string lDapPathToTest)
        {
            const string methodName = "DeleteTreeTester.ProcessPermissionsForUser";
            Logger.MethodStart(methodName);

            try
            {
                string samAccountName;
                List<GroupPrincipal> groupsForUser = GetGroupsForUser(userName, out samAccountName);
                // A user that FindByIdentity cannot find also yields an empty list, so an unknown
                // name is denied here before the object is bound.
                if (groupsForUser.Count == 0)
                {
                    LogMessage(String.Format("{0} - User '{1}' does not belong to any groups.  Denying any delete rights.", methodName, userName));
                    return PermissionResult.Deny;
                }

                using (DirectoryEntry dirEntryToTest = new DirectoryEntry(lDapPathToTest))
                {
                    List<ActiveDirectoryAccessRule> explictDenyAces, explictAllowAces, inheritedDenyAces, inheritedAllowAces;
                    SeperateAcesIntoLists(dirEntryToTest, groupsForUser, userName, samAccountName,
                        out explictDenyAces, out explictAllowAces, out inheritedDenyAces, out inheritedAllowAces);

                    // stillProcessing turns false once a decisive result is set. The later stages
                    // still run, so ProcessAce events and helper log lines fire for every list,
                    // but they cannot overwrite that result.
                    bool stillProcessing = true;
                    PermissionResult currentResult = PermissionResult.None;
                    PermissionResult finalResult = PermissionResult.None;

                    // An explicit deny of DeleteTree outranks every other rule, so it is checked
                    // first.
                    currentResult = ProcessDenyAces(explictDenyAces);
                    if (currentResult == PermissionResult.Deny)
                    {
                        LogMessage(String.Format("{0} - DeleteTree has been explicitly denied.  Objects cannot be deleted.", methodName));
                        finalResult = currentResult;
                        stillProcessing = false;
                    }

                    // An explicit allow rule without DeleteTree gives ImplicitDeny. It is only
                    // noted here, so a later inherited deny or inherited allow can still replace
                    // it.
                    currentResult = ProcessAllowAces(explictAllowAces);
                    if (currentResult == PermissionResult.Allow)
                    {
                        if (stillProcessing)
                        {
                            LogMessage(String.Format("{0} - DeleteTree has been explicitly allowed.  Objects can be deleted.", methodName));
                            finalResult = currentResult;
                            stillProcessing = false;
                        }
                    }
                    else if (currentResult == PermissionResult.ImplicitDeny && stillProcessing)
                    {
                        LogMessage(String.Format("{0} - DeleteTree has an explicit implicit deny.  Continuing with permission processing.", methodName));
                        finalResult = currentResult;
                    }

                    // Inherited deny is weighed after both explicit lists, so an explicit Allow
                    // already set above is kept even when an inherited deny exists.
                    currentResult = ProcessDenyAces(inheritedDenyAces);
                    if (currentResult == PermissionResult.Deny)
                    {
                        if (stillProcessing)
                        {
                            LogMessage(String.Format("{0} - DeleteTree has been inheritently denied.  Objects cannot be deleted.", methodName));
                            finalResult = currentResult;
                            stillProcessing = false;
                        }
                    }

                    // Example: an explicit allow of ReadProperty only leaves finalResult at
                    // ImplicitDeny. If an inherited allow then grants DeleteTree, the answer
                    // becomes Allow; if not, ImplicitDeny is returned.
                    currentResult = ProcessAllowAces(inheritedAllowAces);
                    if (currentResult == PermissionResult.Allow)
                    {
                        if (stillProcessing)
                        {
                            LogMessage(String.Format("{0} - DeleteTree has been inheritently allowed.  Objects can be deleted.", methodName));
                            finalResult = currentResult;
                            stillProcessing = false;
                        }
                    }
                    else if (currentResult == PermissionResult.ImplicitDeny)
                    {
                        // The check on finalResult skips this branch when an explicit ImplicitDeny
                        // is already pending; both routes return ImplicitDeny.
                        if (stillProcessing && finalResult != PermissionResult.ImplicitDeny)
                        {
                            LogMessage(String.Format("{0} - DeleteTree has an inherited implicit deny.  Objects cannot be deleted.", methodName));
                            finalResult = currentResult;
                            stillProcessing = false;
                        }
                    }

                    // Reached when no list gave a decisive answer. A result still at None becomes
                    // Deny, while a pending explicit ImplicitDeny is returned as it is.
                    if (stillProcessing && finalResult != PermissionResult.ImplicitDeny)
                    {
                        LogMessage(String.Format("{0} - DeleteTree is defaulting to deny.  No permissions could be found or processed.  Objects cannot be deleted.", methodName));
                        finalResult = PermissionResult.Deny;
                    }
                    return finalResult;
                }
            }
            catch (DirectoryServicesCOMException dsCOMex)
            {
                // Any DirectoryServicesCOMException raised in the try block, for example while
                // binding to the path or reading its security descriptor, is reported as
                // ObjectNotFound rather than Deny.
                string logMessageException = String.Format("{0} - COM Exception (HRESULT = {1}) while processing permissions:  {2}'",
                    methodName, dsCOMex.ErrorCode, dsCOMex.Message);
                Logger.Write(logMessageException, System.Diagnostics.TraceLevel.Error);
                if (LogStatement != null)
                {
                    LogStatement(this, new LogStatementEventArgs(logMessageException));
                }
                return PermissionResult.ObjectNotFound;
            }
            catch (Exception ex)
            {
                // Every other exception ends in Deny.
                string logMessageException = String.Format("{0} - Exception processing permissions:  {1}'", methodName, ex);
                Logger.Write(logMessageException, System.Diagnostics.TraceLevel.Error);
                if (LogStatement != null)
                {
                    LogStatement(this, new LogStatementEventArgs(logMessageException));
                }
                return PermissionResult.Deny;
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }
        #endregion Public interface implementations


        #region Private methods
        /// <summary>
        /// Resolves userName in the current domain and returns the groups that
        /// GetAuthorizationGroups reports for the user, which include nested security groups.
        /// </summary>
        private List<GroupPrincipal> GetGroupsForUser(string userName, out string samAccountName)
        {
            const string methodName = "DeleteTreeTester.GetGroupsForUser";
            Logger.MethodStart(methodName);

            try
            {
                List<GroupPrincipal> groupsForUser = new List<GroupPrincipal>();
                // samAccountName falls back to userName so the out value is set even when the user
                // is not found; the list is then empty.
                samAccountName = userName;

                LogMessage(String.Format("{0} - Processing username '{1}'", methodName, userName));
                using (UserPrincipal foundUser = UserPrincipal.FindByIdentity(new PrincipalContext(ContextType.Domain), userName))
                {
                    if (foundUser != null)
                    {
                        samAccountName = foundUser.SamAccountName;
                        foreach (Principal p in foundUser.GetAuthorizationGroups())
                        {
                            // Principals that are not GroupPrincipal are dropped by this cast.
                            GroupPrincipal group = p as GroupPrincipal;
                            if (group != null)
                            {
                                LogMessage(String.Format("{0} - User '{1}', belongs to group '{2}'",
                                    methodName, userName, group.DistinguishedName));
                                groupsForUser.Add(group);
                            }
                        }
                    }
                }
                return groupsForUser;
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }


        /// <summary>
        /// Returns Deny when any rule in the list carries the DeleteTree right, otherwise None. The
        /// whole list is walked so that each rule reaches ProcessAce.
        /// </summary>
        private PermissionResult ProcessDenyAces(List<ActiveDirectoryAccessRule> denyAces)
        {
            const string methodName = "DeleteTreeTester.ProcessDenyAces";
            Logger.MethodStart(methodName);

            try
            {
                PermissionResult result = PermissionResult.None;
                foreach (ActiveDirectoryAccessRule ace in denyAces)
                {
                    if (ProcessAce != null)
                    {
                        ProcessAce(this, new ProcessAceEventArgs(ace));
                    }

                    // Every bit of DeleteTree must be set, so a rule with a wider set of rights
                    // that includes DeleteTree also matches.
                    if ((ace.ActiveDirectoryRights & ActiveDirectoryRights.DeleteTree) == ActiveDirectoryRights.DeleteTree)
                    {
                        LogMessage(String.Format("{0} - Group or User {1} - Deny DeleteTree found for {2} perm",
                            methodName, ace.IdentityReference.Value.ToString(), ace.IsInherited ? "Inherited" : "Explicit"));
                        result = PermissionResult.Deny;
                    }
                }
                return result;
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }


        /// <summary>
        /// Returns Allow if any rule carries DeleteTree. Otherwise a rule with other rights gives
        /// ImplicitDeny, unless its rights are exactly ExtendedRight, which is skipped. Example:
        /// [ReadProperty, DeleteTree] gives ImplicitDeny then Allow, and [ExtendedRight] alone
        /// leaves None.
        /// </summary>
        private PermissionResult ProcessAllowAces(List<ActiveDirectoryAccessRule> allowAces)
        {
            const string methodName = "DeleteTreeTester.ProcessAllowAces";
            Logger.MethodStart(methodName);

            try
            {
                PermissionResult result = PermissionResult.None;
                foreach (ActiveDirectoryAccessRule ace in allowAces)
                {
                    if (ProcessAce != null)
                    {
                        ProcessAce(this, new ProcessAceEventArgs(ace));
                    }

                    if ((ace.ActiveDirectoryRights & ActiveDirectoryRights.DeleteTree) == ActiveDirectoryRights.DeleteTree)
                    {
                        LogMessage(String.Format("{0} - Group or User {1} - Allow DeleteTree found for {2} perm",
                            methodName, ace.IdentityReference.Value.ToString(), ace.IsInherited ? "Inherited" : "Explicit"));
                        result = PermissionResult.Allow;
                    }
                    else if (result != PermissionResult.Allow && ace.ActiveDirectoryRights != ActiveDirectoryRights.ExtendedRight)
                    {
                        LogMessage(String.Format("{0} - Group or User {1} - Implicit Deny DeleteTree found for {2} perm",
                            methodName, ace.IdentityReference.Value.ToString(), ace.IsInherited ? "Inherited" : "Explicit"));
                        result = PermissionResult.ImplicitDeny;
                    }
                }
                return result;
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }


        /// <summary>
        /// Reads only the DACL of directoryEntry and puts each rule whose identity is the user or
        /// one of groupsForUser into one of four lists, by inherited flag and by allow or deny. The
        /// out lists are always created, so the caller gets empty lists when nothing matches.
        /// </summary>
        private void SeperateAcesIntoLists(DirectoryEntry directoryEntry, 
            List<GroupPrincipal> groupsForUser, string samAccountName, string userName,
            out List<ActiveDirectoryAccessRule> explictDenyAces, out List<ActiveDirectoryAccessRule> explictAllowAces,
            out List<ActiveDirectoryAccessRule> inheritedDenyAces, out List<ActiveDirectoryAccessRule> inheritedAllowAces)
        {
            const string methodName = "DeleteTreeTester.SeperateAcesIntoLists";
            Logger.MethodStart(methodName);

            explictDenyAces = new List<ActiveDirectoryAccessRule>();
            explictAllowAces = new List<ActiveDirectoryAccessRule>();
            inheritedDenyAces = new List<ActiveDirectoryAccessRule>();
            inheritedAllowAces = new List<ActiveDirectoryAccessRule>();

            try
            {
                // Setting the mask to Dacl before RefreshCache makes ObjectSecurity request only
                // the access-control part of the security descriptor.
                directoryEntry.Options.SecurityMasks = SecurityMasks.Dacl;
                directoryEntry.RefreshCache();
                ActiveDirectorySecurity activeDirectorySecurity = directoryEntry.ObjectSecurity;
                // Includes both explicit and inherited rules and translates identities to
                // NTAccount names such as DOMAIN\name, the form that IdentityMatchesName compares.
                AuthorizationRuleCollection authCollection = activeDirectorySecurity.GetAccessRules(true, true, typeof(NTAccount));

                foreach (ActiveDirectoryAccessRule ace in authCollection)
                {
                    if (IdentityMatchesName(ace.IdentityReference.Value, userName) ||
                        IdentityMatchesName(ace.IdentityReference.Value, samAccountName))
                    {
                        AddRuleToAppropriateList(ace, ref explictDenyAces, ref explictAllowAces, ref inheritedDenyAces, ref inheritedAllowAces);
                    }
                    else
                    {
                        // A rule whose identity matches more than one group is added once per
                        // match. Later checks look only for any match, so the repeats do not
                        // change the result, but ProcessAce fires for each copy.
                        foreach (GroupPrincipal groupPrincipal in groupsForUser)
                        {
                            if (IdentityMatchesName(ace.IdentityReference.Value, groupPrincipal.SamAccountName))
                            {
                                AddRuleToAppropriateList(ace, ref explictDenyAces, ref explictAllowAces, ref inheritedDenyAces, ref inheritedAllowAces);
                            }
                        }
                    }
                }
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }


        /// <summary>
        /// Any AccessControlType other than Allow goes into a deny list.
        /// </summary>
        private void AddRuleToAppropriateList(ActiveDirectoryAccessRule ace, 
            ref List<ActiveDirectoryAccessRule> explictDenyAces, ref List<ActiveDirectoryAccessRule> explictAllowAces, 
            ref List<ActiveDirectoryAccessRule> inheritedDenyAces, ref List<ActiveDirectoryAccessRule> inheritedAllowAces)
        {
            const string methodName = "DeleteTreeTester.AddRuleToAppropriateList";
            Logger.MethodStart(methodName);
            try
            {
                if (ace.IsInherited)
                {
                    if (ace.AccessControlType == AccessControlType.Allow)
                    {
                        inheritedAllowAces.Add(ace);
                    }
                    else
                    {
                        inheritedDenyAces.Add(ace);
                    }
                }
                else
                {
                    if (ace.AccessControlType == AccessControlType.Allow)
                    {
                        explictAllowAces.Add(ace);
                    }
                    else
                    {
                        explictDenyAces.Add(ace);
                    }
                }
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }


        private static bool IdentityMatchesName(string identity, string name)
        {
            if (String.IsNullOrEmpty(identity) || String.IsNullOrEmpty(name))
            {
                return false;
            }
            return String.Equals(identity, name, StringComparison.OrdinalIgnoreCase) ||
                identity.EndsWith("\\" + name, StringComparison.OrdinalIgnoreCase);
        }


        /// <summary>
        /// Sends an info-level message to Logger and to any LogStatement listeners.
        /// </summary>
        private void LogMessage(string messageToLog)
        {
            Logger.Write(messageToLog, System.Diagnostics.TraceLevel.Info);
            if (LogStatement != null)
            {
                LogStatement(this, new LogStatementEventArgs(messageToLog));
            }
        }
        #endregion Private methods
    }
}
