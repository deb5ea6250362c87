using System;
namespace CppCli.interop
{
    /// <summary>
    /// Copies a managed string into the unmanaged heap as a wide character string.
    /// </summary>
    /// <remarks>
    /// The unmanaged copy is released when the object is disposed.
    /// </remarks>
    internal class WideStringContextNode : context_node_base, IDisposable
    {
        private IntPtr _ip;
        /// <summary>
        /// Constructor. It copies the string to the unmanaged heap and hands out a pointer to the copy.
        /// </summary>
        public unsafe WideStringContextNode(ushort** _to_object, String _from_object)
        {
            this._ip = System.Runtime.InteropServices.Marshal.StringToHGlobalUni(_from_object);
            *_to_object = (ushort *)this._ip.ToPointer();
        }

        /// <summary>
        /// Releases string allocated in the unmanaged heap.
        /// </summary>
        private void FreeString()
        {
            if (this._ip != IntPtr.Zero)
            {
                System.Runtime.InteropServices.Marshal.FreeHGlobal(this._ip);
                this._ip = IntPtr.Zero;
            }
        }
        #region IDisposable Members
        /// <summary>
        /// Releases the unmanaged copy of the string.
        /// </summary>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]        
        protected virtual void Dispose(bool disposing)
        {
            this.FreeString();
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
