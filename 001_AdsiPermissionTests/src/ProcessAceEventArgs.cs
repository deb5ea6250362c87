/*
 * Hands one access rule to ProcessAce listeners just before it is checked for the DeleteTree
 * right; the rule is set once at construction.
 */
using System;
using System.Runtime.InteropServices;
using System.DirectoryServices;

namespace AdsiPermissionTests
{
    [Guid("07FF221F-E071-406c-B37C-DAA51018206A")]
    public class ProcessAceEventArgs : EventArgs
    {
        private ActiveDirectoryAccessRule ace;


        public ProcessAceEventArgs(ActiveDirectoryAccessRule ace)
            : base()
        {
            this.ace = ace;
        }


        public ActiveDirectoryAccessRule Ace
        {
            get
            {
                return ace;
            }
        }
    }
}
