using System;
using System.Runtime.InteropServices;

// The member of this module's Module1 that NativeBlock calls, written from its caller.
internal partial class Module1
{
	/// <summary>Frees the GCHandle that a native block holds.</summary>
	internal static void FreeGCHandle(uint handle)
	{
		GCHandle.FromIntPtr(new IntPtr(handle)).Free();
	}
}
