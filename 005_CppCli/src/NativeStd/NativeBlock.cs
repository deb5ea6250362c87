/*
 * Eight-byte native struct whose second four bytes hold a GC handle, which ReleaseHandle frees
 * unless it is zero.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace NativeStd
{
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    [NativeCppClass]
    internal struct NativeBlock
    {
        public static unsafe void ReleaseHandle(NativeBlock* block)
        {
            uint handle = *(uint*)((byte*)block + 4);
            if (handle != 0u)
            {
                Module1.FreeGCHandle(handle);
            }
        }
    }
}
