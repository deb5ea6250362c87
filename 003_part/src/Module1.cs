/*
 * Bridges native job, output and input-stream structures with managed objects, and tracks module
 * start-up and shutdown. Native structures are read and written at fixed byte offsets. Managed
 * objects (streams, byte arrays, extracted-text streams, strings) are reached through GCHandles
 * stored as 32-bit ints in the first slot of a "root" structure. Each kind has Get, Set and Free
 * helpers; a slot must hold a live handle (AllocHandle) before Get or Set, and Free zeroes it.
 * Read, seek and tell callbacks serve native reads from either a managed Stream or a memory block.
 * InitializeModule increments domainCount, and OnDomainUnload or CleanupAfterFailure decrement it,
 * so only the last domain to leave runs the process-wide exit callback.
 */
using System;

internal partial class Module1
{
	/// <summary>
	/// Win32 pair: EncodePointer transforms a pointer with a per-process secret and DecodePointer
	/// reverses it. _initatexit_m and _initatexit_app_domain store their exit-list blocks only in
	/// encoded form, so a reader needs DecodePointer to get a usable address back.
	/// </summary>
	[System.Runtime.InteropServices.DllImport("KERNEL32.dll", EntryPoint = "DecodePointer")]
	[System.Runtime.ConstrainedExecution.ReliabilityContract(System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState, System.Runtime.ConstrainedExecution.Cer.Success)]
	[System.Security.SecurityCritical]
	[System.Security.SuppressUnmanagedCodeSecurity]
	public static unsafe extern void* DecodePointer(
		void* _Ptr);

	[System.Runtime.InteropServices.DllImport("KERNEL32.dll", EntryPoint = "EncodePointer")]
	[System.Runtime.ConstrainedExecution.ReliabilityContract(System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState, System.Runtime.ConstrainedExecution.Cer.Success)]
	[System.Security.SecurityCritical]
	[System.Security.SuppressUnmanagedCodeSecurity]
	public static unsafe extern void* EncodePointer(
		void* _Ptr);

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void* AllocateMemory(
		uint p0,
		std.nothrow_t *p1);
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void ReleaseMemory(void* p0);
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void ReleaseMemory(
		void* p0,
		uint p1);
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void delete(
		void* p0,
		uint p1);
	/// <summary>
	/// Win32 CreateFileW: file name, desired access, share mode, security attributes, creation
	/// disposition, flags and attributes, template handle; it returns the new handle.
	/// </summary>
	[System.Runtime.InteropServices.DllImport("KERNEL32.dll", EntryPoint = "CreateFileW", SetLastError=true, CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)]
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void* CreateFileW(
		char *p0,
		uint p1,
		uint p2,
		_SECURITY_ATTRIBUTES *p3,
		uint p4,
		uint p5,
		void* p6);
	[System.Runtime.InteropServices.DllImport("KERNEL32.dll", EntryPoint = "Sleep", SetLastError=true, CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)]
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern void Sleep(
		uint p0);
	[System.Runtime.InteropServices.DllImport("KERNEL32.dll", EntryPoint = "__std_exception_destroy", SetLastError=true, CallingConvention=System.Runtime.InteropServices.CallingConvention.Cdecl)]
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void __std_exception_destroy(
		__std_exception_data *p0);
	[System.Runtime.InteropServices.DllImport("KERNEL32.dll", EntryPoint = "__std_exception_copy", SetLastError=true, CallingConvention=System.Runtime.InteropServices.CallingConvention.Cdecl)]
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void __std_exception_copy(
		__std_exception_data *p0,
		__std_exception_data *p1);
	[System.Runtime.InteropServices.DllImport("KERNEL32.dll", EntryPoint = "_CxxThrowException", SetLastError=true, CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)]
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void _CxxThrowException(
		void* p0,
		_s__ThrowInfo *p1);
	/// <summary>
	/// C memmove copies p2 bytes from p1 to p0 and handles overlapping ranges. ReadMemory and
	/// CopyInputStreamFields rely on it.
	/// </summary>
	[System.Runtime.InteropServices.DllImport("KERNEL32.dll", EntryPoint = "memmove", SetLastError=true, CallingConvention=System.Runtime.InteropServices.CallingConvention.Cdecl)]
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void* memmove(
		void* p0,
		void* p1,
		uint p2);
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void* @new(
		uint p0);
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void* AllocateMemory(
		uint p0);
	/// <summary>
	/// C strncmp compares at most p2 bytes and returns 0 on a match. FindSubstring calls it once
	/// for each candidate offset.
	/// </summary>
	[System.Runtime.InteropServices.DllImport("KERNEL32.dll", EntryPoint = "strncmp", SetLastError=true, CallingConvention=System.Runtime.InteropServices.CallingConvention.Cdecl)]
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern unsafe int strncmp(
		sbyte *p0,
		sbyte *p1,
		uint p2);
	[System.Runtime.InteropServices.DllImport("KERNEL32.dll", EntryPoint = "_invalid_parameter_noinfo_noreturn", SetLastError=true, CallingConvention=System.Runtime.InteropServices.CallingConvention.Cdecl)]
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern void _invalid_parameter_noinfo_noreturn();
	[System.Runtime.InteropServices.DllImport("KERNEL32.dll", EntryPoint = "__CxxUnregisterExceptionObject", SetLastError=true, CallingConvention=System.Runtime.InteropServices.CallingConvention.Cdecl)]
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void __CxxUnregisterExceptionObject(
		void* p0,
		int p1);
	[System.Runtime.InteropServices.DllImport("KERNEL32.dll", EntryPoint = "__CxxQueryExceptionSize", SetLastError=true, CallingConvention=System.Runtime.InteropServices.CallingConvention.Cdecl)]
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern int __CxxQueryExceptionSize();
	[System.Runtime.InteropServices.DllImport("KERNEL32.dll", EntryPoint = "__CxxDetectRethrow", SetLastError=true, CallingConvention=System.Runtime.InteropServices.CallingConvention.Cdecl)]
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern unsafe int __CxxDetectRethrow(
		void* p0);
	[System.Runtime.InteropServices.DllImport("KERNEL32.dll", EntryPoint = "__CxxRegisterExceptionObject", SetLastError=true, CallingConvention=System.Runtime.InteropServices.CallingConvention.Cdecl)]
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern unsafe int __CxxRegisterExceptionObject(
		void* p0,
		void* p1);
	[System.Runtime.InteropServices.DllImport("KERNEL32.dll", EntryPoint = "__CxxExceptionFilter", SetLastError=true, CallingConvention=System.Runtime.InteropServices.CallingConvention.Cdecl)]
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern unsafe int __CxxExceptionFilter(
		void* p0,
		void* p1,
		int p2,
		void* p3);
	/// <summary>
	/// Win32 WideCharToMultiByte: code page, flags, UTF-16 source, source length, byte buffer,
	/// buffer size, default character, and a flag reporting whether the default was used. It
	/// returns the number of bytes written, or 0 on failure.
	/// </summary>
	[System.Runtime.InteropServices.DllImport("KERNEL32.dll", EntryPoint = "WideCharToMultiByte", SetLastError=true, CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)]
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern unsafe int WideCharToMultiByte(
		uint p0,
		uint p1,
		char *p2,
		int p3,
		sbyte *p4,
		int p5,
		sbyte *p6,
		int *p7);
	[System.Runtime.InteropServices.DllImport("KERNEL32.dll", EntryPoint = "dtssConvertFile2", SetLastError=true, CallingConvention=System.Runtime.InteropServices.CallingConvention.Cdecl)]
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void dtssConvertFile2(
		dtsFileConvertJob2 *p0,
		short *p1);
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void delete(
		void* p0);
	[System.Runtime.InteropServices.DllImport("KERNEL32.dll", EntryPoint = "ReleaseText", SetLastError=true, CallingConvention=System.Runtime.InteropServices.CallingConvention.Cdecl)]
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void ReleaseText(
		sbyte *p0);
	/// <summary>
	/// Win32 GetTempFileNameW: directory, prefix, unique number and output buffer. It returns the
	/// unique number used, or 0 on failure.
	/// </summary>
	[System.Runtime.InteropServices.DllImport("KERNEL32.dll", EntryPoint = "GetTempFileNameW", SetLastError=true, CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)]
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern unsafe uint GetTempFileNameW(
		char *p0,
		char *p1,
		uint p2,
		char *p3);
	[System.Runtime.InteropServices.DllImport("KERNEL32.dll", EntryPoint = "ferror", SetLastError=true, CallingConvention=System.Runtime.InteropServices.CallingConvention.Cdecl)]
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern unsafe int ferror(
		_iobuf *p0);
	/// <summary>
	/// C fwrite returns the number of whole items written, which is below p2 on error. fflush and
	/// fclose return 0 on success.
	/// </summary>
	[System.Runtime.InteropServices.DllImport("KERNEL32.dll", EntryPoint = "fwrite", SetLastError=true, CallingConvention=System.Runtime.InteropServices.CallingConvention.Cdecl)]
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern unsafe uint fwrite(
		void* p0,
		uint p1,
		uint p2,
		_iobuf *p3);
	[System.Runtime.InteropServices.DllImport("KERNEL32.dll", EntryPoint = "fflush", SetLastError=true, CallingConvention=System.Runtime.InteropServices.CallingConvention.Cdecl)]
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern unsafe int fflush(
		_iobuf *p0);
	[System.Runtime.InteropServices.DllImport("KERNEL32.dll", EntryPoint = "fclose", SetLastError=true, CallingConvention=System.Runtime.InteropServices.CallingConvention.Cdecl)]
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern unsafe int fclose(
		_iobuf *p0);
	[System.Runtime.InteropServices.DllImport("KERNEL32.dll", EntryPoint = "_fdopen", SetLastError=true, CallingConvention=System.Runtime.InteropServices.CallingConvention.Cdecl)]
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern unsafe _iobuf* _fdopen(
		int p0,
		sbyte *p1);
	/// <summary>
	/// C runtime _open_osfhandle turns an OS handle into a file descriptor, which _fdopen can then
	/// wrap as a FILE stream.
	/// </summary>
	[System.Runtime.InteropServices.DllImport("KERNEL32.dll", EntryPoint = "_open_osfhandle", SetLastError=true, CallingConvention=System.Runtime.InteropServices.CallingConvention.Cdecl)]
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern int _open_osfhandle(
		int p0,
		int p1);
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void* _getFiberPtrId();
	[System.Runtime.InteropServices.DllImport("KERNEL32.dll", EntryPoint = "_cexit", SetLastError=true, CallingConvention=System.Runtime.InteropServices.CallingConvention.Cdecl)]
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern void _cexit();
	[System.Runtime.InteropServices.DllImport("KERNEL32.dll", EntryPoint = "abort", SetLastError=true, CallingConvention=System.Runtime.InteropServices.CallingConvention.Cdecl)]
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern void abort();
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern void __security_init_cookie();
	[System.Runtime.InteropServices.DllImport("KERNEL32.dll", EntryPoint = "__FrameUnwindFilter", SetLastError=true, CallingConvention=System.Runtime.InteropServices.CallingConvention.Cdecl)]
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern unsafe int __FrameUnwindFilter(
		_EXCEPTION_POINTERS *p0);
	[System.Runtime.InteropServices.DllImport("KERNEL32.dll", EntryPoint = "terminate", SetLastError=true, CallingConvention=System.Runtime.InteropServices.CallingConvention.Cdecl)]
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern void terminate();

	/// <summary>
	/// FixedAddressValueType keeps each of these statics at one address for its whole lifetime, so
	/// native code can hold pointers to them.
	/// </summary>
	[System.Runtime.CompilerServices.FixedAddressValueType]
	internal static CrtImplementationDetails.Progress nativeInitProgress;
	/// <summary>
	/// OnDomainUnload flips this from 0 to 1 with Interlocked.Exchange, so its teardown runs at
	/// most once until ResetUninitialized clears it.
	/// </summary>
	[System.Runtime.CompilerServices.FixedAddressValueType]
	internal static int uninitialized;
	[System.Runtime.CompilerServices.FixedAddressValueType]
	internal static CrtImplementationDetails.Progress vtableInitProgress;
	/// <summary>
	/// OnDomainUnload does nothing while this is 0. ResetInitialized puts it back to 0.
	/// </summary>
	[System.Runtime.CompilerServices.FixedAddressValueType]
	internal static int initialized;
	[System.Runtime.CompilerServices.FixedAddressValueType]
	internal static CrtImplementationDetails.Progress processInitProgress;
	[System.Runtime.CompilerServices.FixedAddressValueType]
	internal static bool isDefaultDomain;
	[System.Runtime.CompilerServices.FixedAddressValueType]
	internal static CrtImplementationDetails.Progress domainInitProgress;
	/// <summary>
	/// End of the app-domain exit list. _initatexit_app_domain sets it equal to the begin pointer,
	/// which means the list is empty.
	/// </summary>
	[System.Runtime.CompilerServices.FixedAddressValueType]
	internal unsafe static delegate*<void>* __onexitend_app_domain;
	/// <summary>
	/// Raw GCHandle value of the lock object. Null means no lock exists; GetLockObject rebuilds a
	/// GCHandle from it.
	/// </summary>
	[System.Runtime.CompilerServices.FixedAddressValueType]
	internal unsafe static void* lockHandle;
	/// <summary>
	/// Nesting depth of the lock. AcquireLock adds one and ReleaseLock removes one; reaching 0
	/// releases the lock handle.
	/// </summary>
	[System.Runtime.CompilerServices.FixedAddressValueType]
	internal static int lockCount;
	/// <summary>
	/// Capacity of the app-domain exit list in entries. A 128-byte block holding 32 entries gives 4
	/// bytes per function pointer.
	/// </summary>
	[System.Runtime.CompilerServices.FixedAddressValueType]
	internal static uint __exit_list_size_app_domain;
	[System.Runtime.CompilerServices.FixedAddressValueType]
	internal unsafe static delegate*<void>* __onexitbegin_app_domain;
	/// <summary>
	/// The ExtractedTextStream handle sits in a TextStreamRoot 3252 bytes into the ConvertJob. The
	/// text and its length are passed through unchanged.
	/// </summary>
	internal unsafe static void WriteConvertedText(DtSearch.Wrapper.ConvertJob *p, sbyte *pText, int len)
	{
		Module1.GetTextStream((TextStreamRoot*)((byte *)p + 3252)).WriteText(pText, 1U, len);
	}
	/// <summary>
	/// The root's first four bytes hold a GCHandle as an int. Converting a zero value, as left by
	/// FreeTextStream, throws InvalidOperationException, and a target of another type throws
	/// InvalidCastException.
	/// </summary>
	[System.Security.SecuritySafeCritical]
	internal unsafe static DtSearch.Wrapper.ExtractedTextStream GetTextStream(TextStreamRoot *p)
	{
		IntPtr s = new IntPtr(*(int*)p);
		System.Runtime.InteropServices.GCHandle t = (System.Runtime.InteropServices.GCHandle)s;
		return (DtSearch.Wrapper.ExtractedTextStream)t.Target;
	}
	/// <summary>
	/// Frees the handle and then zeroes the slot, so a later Get fails instead of reusing a freed
	/// handle value. Calling this twice throws on the second call.
	/// </summary>
	[System.Diagnostics.DebuggerStepThrough]
	[System.Security.SecurityCritical]
	internal unsafe static void FreeTextStream(TextStreamRoot *p)
	{
		IntPtr s = new IntPtr(*(int*)p);
		System.Runtime.InteropServices.GCHandle t = (System.Runtime.InteropServices.GCHandle)s;
		t.Free();
		*(int*)p = 0;
	}
	/// <summary>
	/// The Ignore* methods are no-op callbacks for the output and job hooks. IgnoreJobError always
	/// reports 0.
	/// </summary>
	internal unsafe static void IgnoreOutputValue(dtSearch.DOutputBase *p, int A_0) {}

	internal unsafe static int IgnoreJobError(dtSearch.DJobBase *p, int A_0, sbyte *A_1, sbyte *A_2, sbyte *A_3)
	{
		return 0;
	}

	internal unsafe static void IgnoreOutputError(dtSearch.DOutputBase *p, int A_0, sbyte *A_1, sbyte *A_2, sbyte *A_3) {}
	internal unsafe static void IgnoreOutputEvent(dtSearch.DOutputBase *p) {}
	/// <summary>
	/// Returns true for a null pointer, an empty string, or a string of only spaces and characters
	/// 9 to 13 (tab through carriage return).
	/// </summary>
	[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
	internal unsafe static bool IsBlank(sbyte *p)
	{
		if (p != null)
		{
			sbyte c = *p;
			if (c != 0)
			{
				// A first character above 32, or a negative one (byte 0x80 or higher), means the
				// string is not blank. Characters 1 to 8 pass this test but fail the loop
				// condition below, which also gives false.
				if (c <= 32 && c >= 0)
				{
					// Walks forward while the characters are whitespace. Reaching the terminator
					// proves the string is blank. For " \t" this returns true; for " a" it stops
					// at 'a' and returns false.
					while (c <= 32 && (c == 32 || (c >= 9 && c <= 13)))
					{
						p++;
						c = *p;
						if (c == 0)
						{
							return true;
						}
					}
					return false;
				}
				return false;
			}
		}
		return true;
	}
	/// <summary>
	/// Copies the 7 bytes of a file date (a short at offset 0, then bytes 2 to 6) field by field.
	/// It returns the destination so calls can be chained.
	/// </summary>
	internal unsafe static dtsFileDate* CopyFileDate(dtsFileDate *p, dtsFileDate *other)
	{
		*(short*)p = *(short*)other;
		*((byte*)p + 2) = *((byte*)other + 2);
		*((byte*)p + 3) = *((byte*)other + 3);
		*((byte*)p + 4) = *((byte*)other + 4);
		*((byte*)p + 5) = *((byte*)other + 5);
		*((byte*)p + 6) = *((byte*)other + 6);
		return p;
	}
	/// <summary>
	/// The buffer pointer is at offset 12 and an ownership byte at 16. Memory is freed only when
	/// both are set. The pointer is zeroed either way, so a borrowed buffer is detached without
	/// being freed.
	/// </summary>
	internal unsafe static void ReleaseStringBuffer(dtSearch.DString *p)
	{
		if (*(uint*)((byte*)p + 12) != 0U && *((byte*)p + 16) != 0)
		{
			Module1.ReleaseMemory((void*)(*(uint*)((byte*)p + 12)));
			*((byte*)p + 16) = 0;
		}
		*(int*)((byte*)p + 12) = 0;
	}
	/// <summary>
	/// Fills a packed dtsInputStream (fields at odd offsets such as 26 and 30) from a
	/// DInputStreamBase. It stores p itself at 26, the addresses of five callbacks, the name, a
	/// blank-or-not string, the size, two file dates and three more ints taken from p.
	/// </summary>
	internal unsafe static void FillInputStream(dtSearch.DInputStreamBase *p, dtsInputStream *dest)
	{
		*(int*)((byte*)dest + 26) = (int)p;
		*(int*)((byte*)dest + 30) = (int)dr;
		*(int*)((byte*)dest + 94) = (int)dp;
		*(int*)((byte*)dest + 38) = (int)dq;
		*(int*)((byte*)dest + 78) = (int)dn;
		*(int*)((byte*)dest + 34) = (int)dm;
		// The block 48 bytes into p is stored at dest+0 and is also read as a dtsFileInfo below to
		// get the file size.
		dtSearch.DInputStreamBase *ptr = (dtSearch.DInputStreamBase*)((byte*)p + 48);
		*(int*)dest = (int)ptr;
		*(int*)((byte*)dest + 42) = (int)((byte*)p + 560);
		*(int*)((byte*)dest + 4) = (Module1.IsBlank(*(sbyte**)((byte*)p + 1824)) ? 0 : *(int*)((byte*)p + 1824));
		dtsFileInfo *info = (dtsFileInfo*)ptr;
		long num = *(long*)((byte*)info + 1606);
		long num2;
		// A nonzero 64-bit size at offset 1606 wins. Otherwise the 32-bit size at 1024 is used: a
		// 64-bit value of 0 with 5000 at 1024 gives a size of 5000.
		if (num != 0L)
		{
			num2 = num;
		}
		else
		{
			num2 = (long)(*(int*)((byte*)info + 1024));
		}
		Module1.SetInputStreamSize(dest, num2);
		Module1.CopyFileDate((dtsFileDate*)((byte*)dest + 12), (dtsFileDate*)((byte*)p + 1076));
		Module1.CopyFileDate((dtsFileDate*)((byte*)dest + 19), (dtsFileDate*)((byte*)p + 1083));
		*(int*)((byte*)dest + 46) = (int)Module1.GetStringSetBuffer((dtSearch.DStringSet*)((byte*)p + 4));
		*(int*)((byte*)dest + 50) = *(int*)((byte*)p + 1856);
		*(int*)((byte*)dest + 58) = *(int*)((byte*)p + 1848);
		*(int*)((byte*)dest + 62) = *(int*)((byte*)p + 1832);
	}
	/// <summary>
	/// The current position is at offset 1896, the data size at 1900 and the base address at 1888.
	/// The method returns how many bytes were actually copied.
	/// </summary>
	internal unsafe static int ReadMemory(dtSearch.DMemoryInputStream *p, void *dest, int bytes)
	{
		int position = *(int*)((byte*)p + 1896);
		int size = *(int*)((byte*)p + 1900);
		// Clamps the request to the bytes left. With size 100, position 90 and a request of 20, it
		// copies 10 bytes and the position becomes 100; the next call returns 0.
		if (position + bytes >= size)
		{
			bytes = size - position;
		}
		if (bytes > 0)
		{
			Module1.memmove(dest, (void*)(*(int*)((byte*)p + 1888) + position), (uint)bytes);
		}
		*(int*)((byte*)p + 1896) = *(int*)((byte*)p + 1896) + bytes;
		return bytes;
	}
	/// <summary>
	/// Stores the low 32 bits of the offset as the position that ReadMemory and TellMemory use. No
	/// range check is made here.
	/// </summary>
	internal unsafe static void SeekMemory(dtSearch.DMemoryInputStream *p, long @where)
	{
		*(int*)((byte*)p + 1896) = (int)@where;
	}
	internal unsafe static void ReleaseBuffer(dtSearch.ah *p)
	{
		Module1.ClearBuffer(p);
	}
	internal unsafe static long TellMemory(dtSearch.DMemoryInputStream *p)
	{
		return (long)(*(int*)((byte*)p + 1896));
	}
	/// <summary>
	/// Frees the five blocks whose addresses are at offsets 8, 12, 16, 20 and 24, in that order.
	/// The pointer fields keep their values.
	/// </summary>
	internal unsafe static void ReleaseErrorInfo(dtsErrorInfo *p)
	{
		Module1.ReleaseMemory((void*)(*(int*)((byte*)p + 8)));
		Module1.ReleaseMemory((void*)(*(int*)((byte*)p + 12)));
		Module1.ReleaseMemory((void*)(*(int*)((byte*)p + 16)));
		Module1.ReleaseMemory((void*)(*(int*)((byte*)p + 20)));
		Module1.ReleaseMemory((void*)(*(int*)((byte*)p + 24)));
	}
	/// <summary>
	/// Unlike ClearArray, this frees the data at offset 4 only when the ownership byte at 8 is set.
	/// It then zeroes the pointer, the flag and the int at offset 0 in every case.
	/// </summary>
	internal unsafe static void ClearBuffer(dtSearch.ah *p)
	{
		if (*(uint*)((byte*)p + 4) != 0U && *((byte*)p + 8) != 0)
		{
			Module1.ReleaseMemory((void*)(*(uint*)((byte*)p + 4)));
		}
		*(int*)((byte*)p + 4) = 0;
		*((byte*)p + 8) = 0;
		*(int*)p = 0;
	}
	/// <summary>
	/// Returns the first index at or after offset where the C string s occurs in the string's text,
	/// or -1. The text length is at offset 4 and its data pointer at offset 12.
	/// </summary>
	internal unsafe static int FindSubstring(dtSearch.DString *p, sbyte *s, int offset)
	{
		if (s == null)
		{
			return -1;
		}
		// Measures s by hand. A null or empty pattern never matches and gives -1.
		sbyte *ptr = s;
		if (*s != 0)
		{
			do
			{
				ptr += 1;
			}
			while (*ptr != 0);
		}
		int num = (int)(ptr - s);
		if (num == 0)
		{
			return -1;
		}
		int num2 = offset;
		// The last possible start is length minus pattern length. For text "abcabc" and pattern
		// "ca", offsets above 4 give -1 at once.
		if (offset > *(int*)((byte*)p + 4) - num)
		{
			return -1;
		}
		byte* ptr2 = unchecked((byte*)p + 12);
		// Scans one byte at a time. With offset 0, "ab" at 0 and "bc" at 1 fail, and "ca" at 2
		// matches, so the result is 2.
		while (Module1.strncmp(s, (sbyte *)(*(uint*)ptr2 + (uint)num2), (uint)num) != 0)
		{
			num2++;
			if (num2 > *(int*)((byte*)p + 4) - num)
			{
				return -1;
			}
		}
		return num2;
	}
	/// <summary>
	/// Returns the raw buffer pointer stored at offset 12 of the string set. FillInputStream stores
	/// it in the input stream.
	/// </summary>
	internal unsafe static sbyte* GetStringSetBuffer(dtSearch.DStringSet *p)
	{
		return *(sbyte**)((byte*)p + 12);
	}
	/// <summary>
	/// Copies at most len - 1 characters from t into s and always ends s with a terminator when
	/// both pointers are set. A null t with len above 0 makes s an empty string.
	/// </summary>
	internal unsafe static void CopyText(sbyte *s, sbyte *t, int len)
	{
		if (t != null)
		{
			if (s != null)
			{
				sbyte b = *t;
				if (b != 0)
				{
					// num is the distance from s to t, so *(s + num) reads the source character
					// that lines up with the current destination slot as s advances.
					int num = (int)(t - s);
					for (;;)
					{
						// The count is tested before each character is written. For t = "hello"
						// and len 4 it copies "hel" and then writes the terminator; for len 1 or
						// less only the terminator is written.
						int num2 = len;
						len--;
						if (num2 <= 1)
						{
							break;
						}
						*s = b;
						s++;
						b = *(s + num);
						if (b == 0)
						{
							break;
						}
					}
				}
				*s = 0;
				return;
			}
		}
		else if (s != null && len > 0)
		{
			*s = 0;
		}
	}
	/// <summary>
	/// Computes scale * num / denom in 64-bit arithmetic and truncates the result to int. A zero in
	/// any argument gives 0, which also avoids dividing by zero. For num 250, denom 1000 and scale
	/// 100 the result is 25.
	/// </summary>
	internal static int ScaleRatio(long num, long denom, int scale)
	{
		if (denom != 0L && scale != 0 && num != 0L)
		{
			return (int)((long)scale * num / denom);
		}
		return 0;
	}

	internal unsafe static void debugLogIgnore(sbyte *A_0) {}

	/// <summary>
	/// Frees the buffer at offset 8 whenever it is non-null; there is no ownership flag here. It
	/// then zeroes the two ints at offsets 0 and 4. ClearList does the same steps.
	/// </summary>
	internal unsafe static void ClearArray(dtSearch.am *p)
	{
		if (*(uint*)((byte*)p + 8) != 0U)
		{
			Module1.ReleaseMemory((void*)(*(uint*)((byte*)p + 8)));
			*(int*)((byte*)p + 8) = 0;
		}
		*(int*)p = 0;
		*(int*)((byte*)p + 4) = 0;
	}
	/// <summary>
	/// Returns a 32-byte-aligned block and keeps the raw allocation address in the 4 bytes just
	/// before it.
	/// </summary>
	internal unsafe static void* AllocateAligned(uint _Bytes)
	{
		// The 35 extra bytes are 31 bytes of alignment slack plus 4 for the stored raw pointer. If
		// the addition wraps, uint.MaxValue is requested instead so the allocation cannot come
		// back too small.
		uint num = _Bytes + 35U;
		if (num <= _Bytes)
		{
			num = uint.MaxValue;
		}
		uint num2 = (uint)Module1.@new(num);
		if (num2 != 0U)
		{
			// Adding 35 and clearing the low five bits gives an address that is a multiple of 32
			// and at least 4 bytes past the raw start. For raw 0x1004, this gives 0x1020, and
			// 0x1004 is stored at 0x101C.
			void* ptr = (void*)(num2 + 35U & 4294967264U);
			*(int*)((byte*)ptr - 4) = (int)num2;
			return ptr;
		}
		// A failed allocation goes to _invalid_parameter_noinfo_noreturn. The null return is
		// reached only if that call comes back.
		Module1._invalid_parameter_noinfo_noreturn();
		return null;
	}
	/// <summary>
	/// Takes the object pointer at offset 4 of the error info and treats it as a DJobBase only when
	/// its own offset-4 int equals the marker 1126240820. In any other case no handler runs and the
	/// result is 0.
	/// </summary>
	internal unsafe static int DispatchError(dtsErrorInfo *pErrorInfo)
	{
		if (pErrorInfo == null)
		{
			return 0;
		}
		void* ptr = *(void* *)((byte*)pErrorInfo + 4);
		dtSearch.DJobBase *p;
		if (ptr != null && *(int*)((byte*)ptr + 4) == 1126240820)
		{
			p = (dtSearch.DJobBase *)ptr;
		}
		else
		{
			p = null;
		}
		int result = 0;
		if (p != null)
		{
			result = Module1.DispatchJobError(p, pErrorInfo);
		}
		return result;
	}
	/// <summary>
	/// Uses the same marker test as DispatchError, applied directly to pData. Data that fails the
	/// test gets 0 with no dispatch.
	/// </summary>
	internal unsafe static int DispatchMessage(void *pData, dtsMessage *msg)
	{
		dtSearch.DJobBase *p;
		if (pData != null && *(int*)((byte*)pData + 4) == 1126240820)
		{
			p = (dtSearch.DJobBase *)pData;
		}
		else
		{
			p = null;
		}
		int result = 0;
		if (p != null)
		{
			result = Module1.DispatchJobMessage(p, msg);
		}
		return result;
	}
	/// <summary>
	/// A non-blank string at offset 380 forces the output mode at offset 556 to 0. Any nonzero mode
	/// installs the callback el at 436 with p itself at 440 as its context.
	/// </summary>
	internal unsafe static void ConfigureOutput(dtSearch.DOutputBase *p)
	{
		if (!Module1.IsBlank(*(sbyte* *)((byte*)p + 380)))
		{
			*(int*)((byte*)p + 556) = 0;
		}
		int outputMode = *(int*)((byte*)p + 556);
		if (outputMode != 0)
		{
			*(int*)((byte*)p + 436) = (int)Module1.el;
			*(int*)((byte*)p + 440) = (int)p;
		}
		// Mode 1 also gets a string buffer at offset 400, capped at 65536 bytes. A buffer size of
		// 1000 gives 1000, 200000 gives 65536, and 0 or a negative value falls back to 65536.
		if (outputMode == 1)
		{
			int bufferSize = *(int*)((byte*)p + 560);
			if (bufferSize > 0)
			{
				int len;
				if (65536 <= bufferSize)
				{
					len = 65536;
				}
				else
				{
					len = bufferSize;
				}
				Module1.AllocateStringBuffer((dtSearch.DString *)((byte*)p + 400), len);
				return;
			}
			Module1.AllocateStringBuffer((dtSearch.DString *)((byte*)p + 400), 65536);
		}
	}
	/// <summary>
	/// Selects mode 2, which installs the callback but allocates no buffer. A non-blank string at
	/// offset 380 still overrides this back to mode 0 inside ConfigureOutput.
	/// </summary>
	internal unsafe static void ConfigureBufferedOutput(dtSearch.DOutputBase *p)
	{
		*(int*)((byte*)p + 556) = 2;
		Module1.ConfigureOutput(p);
	}
	internal unsafe static void SetOutputFormat(dtSearch.DOutputBase *p, int fmtId)
	{
		*(int*)((byte*)p + 444) = fmtId;
	}
	internal unsafe static void ClearList(dtSearch.ap *p)
	{
		if (*(uint*)((byte*)p + 8) != 0U)
		{
			Module1.ReleaseMemory((void*)(*(uint*)((byte*)p + 8)));
			*(int*)((byte*)p + 8) = 0;
		}
		*(int*)p = 0;
		*(int*)((byte*)p + 4) = 0;
	}

	internal unsafe static void IgnoreOutputFlush(dtSearch.DOutputBase *p) {}
	internal unsafe static void IgnoreOutputText(dtSearch.DOutputBase *p, sbyte *A_0, int A_1) {}

	internal unsafe static void IgnoreJobEvent(dtSearch.DJobBase *p) {}

	internal unsafe static void IgnoreJobMessage(dtSearch.DJobBase *p, dtsMessage *A_0) {}

	internal unsafe static void IgnoreJobReport(dtSearch.DJobBase *p, int A_0, sbyte *A_1, sbyte *A_2, sbyte *A_3) {}
	/// <summary>
	/// 74 is the size used for a dtsInputStream whose size field at offset 54 is 0.
	/// </summary>
	internal unsafe static dtsInputStream* CopyInputStream(dtsInputStream *p, dtsInputStream *other)
	{
		Module1.CopyInputStreamFields(p, other, 74);
		return p;
	}
	/// <summary>
	/// The full 64-bit size goes at offset 86. The 32-bit field at offset 8 gets the same value
	/// only when it fits: a size of 3,000,000,000 stores 0 there.
	/// </summary>
	internal unsafe static void SetInputStreamSize(dtsInputStream *p, long s)
	{
		*(long*)((byte*)p + 86) = s;
		if (s > (long)int.MaxValue)
		{
			*(int*)((byte*)p + 8) = 0;
			return;
		}
		*(int*)((byte*)p + 8) = (int)s;
	}
	/// <summary>
	/// Each side's size field at offset 54 gives its struct size, and 0 means defaultSize. Only the
	/// smaller size is copied, so neither struct is read or written past its end.
	/// </summary>
	internal unsafe static void CopyInputStreamFields(dtsInputStream *dest, dtsInputStream *source, int defaultSize)
	{
		int destStructSize = *(int*)((byte*)dest + 54);
		int destSize;
		if (destStructSize == 0)
		{
			destSize = defaultSize;
		}
		else
		{
			destSize = destStructSize;
		}
		int sourceStructSize = *(int*)((byte*)source + 54);
		int sourceSize;
		if (sourceStructSize == 0)
		{
			sourceSize = defaultSize;
		}
		else
		{
			sourceSize = sourceStructSize;
		}
		int copySize = ((destSize <= sourceSize) ? destSize : sourceSize);
		// With dest at 74 bytes (field 0) and source at 100, 74 bytes are copied. The copy
		// overwrites dest's size field with the source's, so the next line puts dest's own value
		// back.
		Module1.memmove((void*)dest, (void*)source, (uint)copySize);
		*(int*)((byte*)dest + 54) = destStructSize;
	}
	/// <summary>
	/// The managed Stream is reached through the StreamRoot 1884 bytes into the DataStream.
	/// Positions are always taken from the start of the stream.
	/// </summary>
	internal unsafe static void SeekDataStream(DtSearch.Wrapper.DataStream *p, long pos)
	{
		Module1.GetStream((StreamRoot*)((byte*)p + 1884)).Seek(pos, System.IO.SeekOrigin.Begin);
	}
	internal unsafe static long TellDataStream(DtSearch.Wrapper.DataStream *p)
	{
		return Module1.GetStream((StreamRoot*)((byte*)p + 1884)).Position;
	}
	/// <summary>
	/// Serves a native read from the managed Stream through a reusable byte array whose handle sits
	/// at offset 1888.
	/// </summary>
	internal unsafe static int ReadDataStream(DtSearch.Wrapper.DataStream *p, void *destination, int bytesToRead)
	{
		DtSearch.Wrapper.DataStream *p2 = (DtSearch.Wrapper.DataStream*)((byte*)p + 1888);
		// The staging array grows to the largest request seen and never shrinks. It is replaced in
		// place through SetByteBuffer, so the handle value in the slot stays the same.
		if (bytesToRead > Module1.GetByteBuffer((ByteArrayRoot*)p2).Length)
		{
			Module1.SetByteBuffer((ByteArrayRoot*)p2, new byte[bytesToRead]);
		}
		// Stream.Read may return fewer bytes than requested. That count is what the native caller
		// gets back, but bytesToRead bytes of the array are copied to destination.
		int result = Module1.GetStream((StreamRoot*)((byte*)p + 1884)).Read(Module1.GetReadBuffer((ByteArrayRoot*)p2), 0, bytesToRead);
		IntPtr intPtr = (IntPtr)destination;
		System.Runtime.InteropServices.Marshal.Copy(Module1.GetReadBuffer((ByteArrayRoot*)p2), 0, intPtr, bytesToRead);
		return result;
	}
	internal unsafe static void ReleaseMarshalBuffer(msclr.interop.details.az *p)
	{
		Module1.ReleaseMemory(*(void* *)p);
	}
	/// <summary>
	/// Same handle lookup as GetReadBuffer: the int in the root's first slot is turned back into a
	/// GCHandle and its target is cast to byte[].
	/// </summary>
	[System.Security.SecuritySafeCritical]
	internal unsafe static byte[] GetByteBuffer(ByteArrayRoot *p)
	{
		IntPtr s = new IntPtr(*(int*)p);
		System.Runtime.InteropServices.GCHandle t = (System.Runtime.InteropServices.GCHandle)s;
		return (byte[])t.Target;
	}
	[System.Security.SecuritySafeCritical]
	internal unsafe static byte[] GetReadBuffer(ByteArrayRoot *p)
	{
		IntPtr s = new IntPtr(*(int*)p);
		System.Runtime.InteropServices.GCHandle t = (System.Runtime.InteropServices.GCHandle)s;
		return (byte[])t.Target;
	}
	/// <summary>
	/// Changes only the target of the existing handle, so the int stored in the slot stays valid.
	/// It returns p for chaining.
	/// </summary>
	[System.Diagnostics.DebuggerStepThrough]
	[System.Security.SecurityCritical]
	internal unsafe static ByteArrayRoot* SetByteBuffer(ByteArrayRoot *p, byte[] t)
	{
		IntPtr s = new IntPtr(*(int*)p);
		System.Runtime.InteropServices.GCHandle t2 = (System.Runtime.InteropServices.GCHandle)s;
		t2.Target = t;
		return p;
	}
	[System.Diagnostics.DebuggerStepThrough]
	[System.Security.SecurityCritical]
	internal unsafe static void FreeByteBuffer(ByteArrayRoot *p)
	{
		IntPtr s = new IntPtr(*(int*)p);
		System.Runtime.InteropServices.GCHandle t = (System.Runtime.InteropServices.GCHandle)s;
		t.Free();
		*(int*)p = 0;
	}
	[System.Security.SecuritySafeCritical]
	internal unsafe static System.IO.Stream GetStream(StreamRoot *p)
	{
		IntPtr s = new IntPtr(*(int*)p);
		System.Runtime.InteropServices.GCHandle t = (System.Runtime.InteropServices.GCHandle)s;
		return (System.IO.Stream)t.Target;
	}
	[System.Diagnostics.DebuggerStepThrough]
	[System.Security.SecurityCritical]
	internal unsafe static void FreeStream(StreamRoot *p)
	{
		IntPtr s = new IntPtr(*(int*)p);
		System.Runtime.InteropServices.GCHandle t = (System.Runtime.InteropServices.GCHandle)s;
		t.Free();
		*(int*)p = 0;
	}
	internal unsafe static uint MaxStringSize(std.n *p)
	{
		return 2147483646U;
	}
	/// <summary>
	/// Allocates room for _Count UTF-16 characters, which is 2 bytes each.
	/// </summary>
	internal unsafe static char* AllocateChars(std.av *p, uint _Count)
	{
		uint num = _Count << 1;
		void* ptr;
		// Counts above 2147483647 would overflow the doubling. They request uint.MaxValue so the
		// allocation fails instead of coming back too small.
		if (2147483647U < _Count)
		{
			num = uint.MaxValue;
			ptr = Module1.AllocateAligned(num);
		}
		else if (num < 4096U)
		{
			if (num != 0U)
			{
				ptr = (void*)Module1.@new(num);
			}
			else
			{
				ptr = null;
			}
		}
		else
		{
			ptr = Module1.AllocateAligned(num);
		}
		return (char*)ptr;
	}
	/// <summary>
	/// When the value at offset 20 is 8 or more, the first field holds a pointer to the characters.
	/// Below 8, the characters are stored in place starting at p.
	/// </summary>
	internal unsafe static char* GetCharPointer(std.n *p)
	{
		char *result = (char*)p;
		if (8U <= *(uint*)((byte*)p + 20))
		{
			result = (char*)*(void* *)p;
		}
		return result;
	}
	internal unsafe static void ClearStringStorage(std.au._Bxty *p) {}

	internal unsafe static void ClearAllocator(std.at *p) {}

	/// <summary>
	/// Keeps both the exception that stopped the load and the one raised while cleaning up after
	/// it.
	/// </summary>
	internal static void ThrowNestedLoadException(Exception innerException, Exception nestedException)
	{
		throw new CrtImplementationDetails.ModuleLoadExceptionHandlerException("A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n", innerException, nestedException);
	}
	internal static void ThrowLoadException(string errorMessage)
	{
		throw new CrtImplementationDetails.ModuleLoadException(errorMessage);
	}
	internal static void ThrowLoadException(string errorMessage, Exception innerException)
	{
		throw new CrtImplementationDetails.ModuleLoadException(errorMessage, innerException);
	}
	internal static void RegisterUnloadHandler(EventHandler handler)
	{
		CrtImplementationDetails.ModuleUninitializer._ModuleUninitializer.AddHandler(handler);
	}
	/// <summary>
	/// Reads the 16-byte GUID layout: a uint at offset 0, ushorts at 4 and 6, then eight single
	/// bytes. Multi-byte fields use the machine's byte order.
	/// </summary>
	[System.Security.SecuritySafeCritical]
	internal unsafe static Guid ToGuid(_GUID *guid)
	{
		return new Guid(*(uint *)guid, *(ushort *)((byte *)guid + 4), *(ushort *)((byte *)guid + 6), *((byte *)guid + 8), *((byte *)guid + 9), *((byte *)guid + 10), *((byte *)guid + 11), *((byte *)guid + 12), *((byte *)guid + 13), *((byte *)guid + 14), *((byte *)guid + 15));
	}
	/// <summary>
	/// Returns true only when __scrt_native_dllmain_reason is above 1.
	/// </summary>
	[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
	internal static bool __scrt_is_safe_for_managed_code()
	{
		bool result;
		if (__scrt_native_dllmain_reason > 1U)
		{
			result = true;
		}
		else
		{
			result = false;
		}
		return result;
	}
	/// <summary>
	/// Always returns 0. The KeepAlive call changes none of this module's state.
	/// </summary>
	[System.Security.SecuritySafeCritical]
	internal unsafe static int KeepAliveCallback(void *cookie)
	{
		GC.KeepAlive((object)int.MaxValue);
		return 0;
	}
	/// <summary>
	/// True when managed code is allowed and per-process setup has not run yet, or when this is the
	/// default domain with native setup not yet done and the startup state still uninitialized.
	/// </summary>
	[System.Security.SecuritySafeCritical]
	[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
	internal static bool CanManagedInitialize()
	{
		bool result;
		if (Module1.IsSafeForManagedCode() && !Module1.perProcessInitialized || Module1.IsDefaultAppDomain() && !Module1.nativeInitialized && Module1.__scrt_current_native_startup_state == __scrt_native_startup_state.uninitialized)
		{
			result = true;
		}
		else
		{
			result = false;
		}
		return result;
	}
	[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
	internal static bool GetInitializedFlag()
	{
		return Module1.languageSupportInitialized;
	}
	/// <summary>
	/// The Reset* methods put the flags and progress markers back to their starting values, so the
	/// matching step can run again.
	/// </summary>
	internal static void ResetInitialized()
	{
		Module1.initialized = 0;
	}
	internal static void ResetUninitialized()
	{
		Module1.uninitialized = 0;
	}
	internal static void ResetDefaultDomain()
	{
		Module1.isDefaultDomain = false;
	}
	internal static void ResetDomainProgress()
	{
		Module1.domainInitProgress = CrtImplementationDetails.Progress.NotStarted;
	}
	internal static void ResetProcessProgress()
	{
		Module1.processInitProgress = CrtImplementationDetails.Progress.NotStarted;
	}
	internal static void ResetNativeProgress()
	{
		Module1.nativeInitProgress = CrtImplementationDetails.Progress.NotStarted;
	}
	internal static void ResetVtableProgress()
	{
		Module1.vtableInitProgress = CrtImplementationDetails.Progress.NotStarted;
	}
	/// <summary>
	/// The message is stored before the work starts, so that if the next call fails the handle
	/// describes this step. InitializeModule's catch blocks pass the handle's text to
	/// ModuleLoadException.
	/// </summary>
	[System.Security.SecuritySafeCritical]
	internal unsafe static void InitializeDefaultDomain(CrtImplementationDetails.LanguageSupport *p)
	{
		Module1.SetHandleString((StringRoot*)p, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
		Module1.InitializeDefaultDomainCore();
	}
	[System.Diagnostics.DebuggerStepThrough]
	[System.Security.SecurityCritical]
	internal unsafe static void RegisterUnload(CrtImplementationDetails.LanguageSupport *p)
	{
		// Changes the failure text before hooking OnDomainUnload, so a failure while registering
		// is reported with this message.
		Module1.SetHandleString((StringRoot*)p, "The C++ module failed to load during registration for the unload events.\n");
		Module1.RegisterUnloadHandler(new EventHandler(Module1.OnDomainUnload));
	}
	[System.Security.SecurityCritical]
	internal static void RunAppExitCallback()
	{
		_app_exit_callback();
	}
	/// <summary>
	/// Runs the exit callback and clears perProcessInitialized. C runtime teardown (_cexit) and the
	/// startup-state reset happen only if native startup took place. nativeInitialized is cleared
	/// in every case, and the method always returns 0.
	/// </summary>
	[System.Security.SecurityCritical]
	internal unsafe static int ExitCallback(void *cookie)
	{
		_exit_callback();
		Module1.perProcessInitialized = false;
		if (Module1.nativeStarted)
		{
			Module1._cexit();
			Module1.__scrt_current_native_startup_state = __scrt_native_startup_state.uninitialized;
			Module1.nativeStarted = false;
		}
		Module1.nativeInitialized = false;
		return 0;
	}

	/// <summary>
	/// Each domain passes this guard at most once. With two domains loaded, the first unload takes
	/// domainCount from 2 to 1 and runs only the app callback; the second takes it from 1 to 0 and
	/// also runs the process-wide exit callback.
	/// </summary>
	[System.Security.SecurityCritical]
	[System.Runtime.ConstrainedExecution.ReliabilityContract(System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState, System.Runtime.ConstrainedExecution.Cer.Success)]
	[System.Runtime.ConstrainedExecution.PrePrepareMethod]
	internal static void OnDomainUnload(object sender, EventArgs e)
	{
		if (Module1.initialized != 0 && System.Threading.Interlocked.Exchange(ref Module1.uninitialized, 1) == 0)
		{
			bool flag = System.Threading.Interlocked.Decrement(ref Module1.domainCount) == 0;
			Module1.RunAppExitCallback();
			if (flag)
			{
				Module1.RunExitCallback();
			}
		}
	}
	/// <summary>
	/// Undoes InitializeModule's domainCount increment with the same rule as OnDomainUnload. Any
	/// failure here is reported as a nested load exception that also carries the original one.
	/// </summary>
	[System.Security.SecurityCritical]
	[System.Runtime.ConstrainedExecution.ReliabilityContract(System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState, System.Runtime.ConstrainedExecution.Cer.Success)]
	[System.Diagnostics.DebuggerStepThrough]
	internal unsafe static void CleanupAfterFailure(CrtImplementationDetails.LanguageSupport *p, Exception innerException)
	{
		try
		{
			bool flag = System.Threading.Interlocked.Decrement(ref Module1.domainCount) == 0;
			Module1.RunAppExitCallback();
			if (flag)
			{
				Module1.RunExitCallback();
			}
		}
		catch (Exception nestedException)
		{
			Module1.ThrowNestedLoadException(innerException, nestedException);
		}
		catch
		{
			Module1.ThrowNestedLoadException(innerException, null);
		}
	}
	/// <summary>
	/// Gives the root's first slot an empty GCHandle. This must run before SetHandleString or
	/// GetHandleString, and DestroyLanguageSupport frees the handle.
	/// </summary>
	[System.Security.SecurityCritical]
	internal unsafe static CrtImplementationDetails.LanguageSupport* InitLanguageSupport(CrtImplementationDetails.LanguageSupport *p)
	{
		Module1.AllocHandle((StringRoot*)p);
		return p;
	}
	[System.Security.SecurityCritical]
	internal unsafe static void DestroyLanguageSupport(CrtImplementationDetails.LanguageSupport *p)
	{
		Module1.FreeHandle((StringRoot*)p);
	}
	[System.Security.SecurityCritical]
	[System.Diagnostics.DebuggerStepThrough]
	[System.Runtime.ConstrainedExecution.ReliabilityContract(System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState, System.Runtime.ConstrainedExecution.Cer.Success)]
	internal unsafe static void InitializeModule(CrtImplementationDetails.LanguageSupport *p)
	{
		// flag records whether domainCount was incremented, so the catch blocks undo it only in
		// that case.
		bool flag = false;
		System.Runtime.CompilerServices.RuntimeHelpers.PrepareConstrainedRegions();
		try
		{
			Module1.SetHandleString((StringRoot*)p, "The C++ module failed to load.\n");
			// Doing the increment and the flag assignment in a finally block under
			// PrepareConstrainedRegions keeps them together, so a thread abort cannot leave the
			// count raised with the flag still false.
			System.Runtime.CompilerServices.RuntimeHelpers.PrepareConstrainedRegions();
			try
			{
			}
			finally
			{
				System.Threading.Interlocked.Increment(ref Module1.domainCount);
				flag = true;
			}
			Module1.InitializeLanguageSupport(p);
		}
		catch (Exception ex)
		{
			if (flag)
			{
				Module1.CleanupAfterFailure(p, ex);
			}
			// Reports whatever failure message the last completed step stored in the handle,
			// wrapped in ModuleLoadException with the caught exception as its inner exception.
			Module1.ThrowLoadException(Module1.GetHandleString((StringRoot*)p), ex);
		}
		catch
		{
			if (flag)
			{
				Module1.CleanupAfterFailure(p, null);
			}
			Module1.ThrowLoadException(Module1.GetHandleString((StringRoot*)p), (Exception)null);
		}
	}
	[System.Security.SecuritySafeCritical]
	internal unsafe static string GetHandleString(StringRoot *p)
	{
		IntPtr s = new IntPtr(*(int*)p);
		System.Runtime.InteropServices.GCHandle t = (System.Runtime.InteropServices.GCHandle)s;
		return (string)t.Target;
	}
	/// <summary>
	/// Replaces the target of the existing handle, which is why AllocHandle must have filled the
	/// slot first. It returns p for chaining.
	/// </summary>
	[System.Diagnostics.DebuggerStepThrough]
	[System.Security.SecurityCritical]
	internal unsafe static StringRoot* SetHandleString(StringRoot *p, string t)
	{
		IntPtr s = new IntPtr(*(int*)p);
		System.Runtime.InteropServices.GCHandle t2 = (System.Runtime.InteropServices.GCHandle)s;
		t2.Target = t;
		return p;
	}
	[System.Diagnostics.DebuggerStepThrough]
	[System.Security.SecurityCritical]
	internal unsafe static void FreeHandle(StringRoot *p)
	{
		IntPtr s = new IntPtr(*(int*)p);
		System.Runtime.InteropServices.GCHandle t = (System.Runtime.InteropServices.GCHandle)s;
		t.Free();
		*(int*)p = 0;
	}
	/// <summary>
	/// Allocates a normal handle with a null target and stores it as a 32-bit int. The rest of this
	/// module reads handles back from that int.
	/// </summary>
	[System.Diagnostics.DebuggerStepThrough]
	[System.Security.SecuritySafeCritical]
	internal unsafe static StringRoot* AllocHandle(StringRoot *p)
	{
		IntPtr intPtr = (IntPtr)System.Runtime.InteropServices.GCHandle.Alloc(null);
		*(int*)p = (int)intPtr.ToPointer();
		return p;
	}
	/// <summary>
	/// Returns the boxed GCHandle rebuilt from lockHandle, or null when no lock handle exists.
	/// </summary>
	[System.Diagnostics.DebuggerStepThrough]
	[System.Security.SecurityCritical]
	internal unsafe static ValueType GetLockObject()
	{
		if (Module1.lockHandle != null)
		{
			IntPtr intPtr = new IntPtr(Module1.lockHandle);
			return (ValueType)System.Runtime.InteropServices.GCHandle.FromIntPtr(intPtr);
		}
		return null;
	}
	[System.Diagnostics.DebuggerStepThrough]
	[System.Security.SecurityCritical]
	internal unsafe static void SetLockObject(object value)
	{
		Module1.lockHandle = null;
		Module1.SetLockHandle(value);
	}
	[System.Diagnostics.DebuggerStepThrough]
	[System.Security.SecurityCritical]
	[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
	internal static bool HasLock()
	{
		bool result;
		if (Module1.GetLockTarget() == null)
		{
			result = false;
		}
		else
		{
			result = true;
		}
		return result;
	}
	/// <summary>
	/// The first acquire creates a new lock object and starts the count at 0; every acquire then
	/// adds one. Acquiring twice gives 2, and after two ReleaseLock calls the count is 0 and the
	/// handle is freed.
	/// </summary>
	[System.Diagnostics.DebuggerStepThrough]
	[System.Security.SecurityCritical]
	internal static void AcquireLock()
	{
		if (!Module1.HasLock())
		{
			Module1.SetLockObject(new object());
			Module1.lockCount = 0;
		}
		Module1.lockCount++;
	}
	[System.Diagnostics.DebuggerStepThrough]
	[System.Security.SecurityCritical]
	internal static void ReleaseLock()
	{
		Module1.lockCount--;
		if (Module1.lockCount == 0)
		{
			Module1.FreeLockHandle();
		}
	}
	/// <summary>
	/// Acquires the lock and then reports whether a lock object now exists. The at-exit
	/// initializers check this before allocating.
	/// </summary>
	[System.Diagnostics.DebuggerStepThrough]
	[System.Security.SecurityCritical]
	[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
	internal static bool EnterLock()
	{
		Module1.AcquireLock();
		return Module1.HasLock();
	}
	[System.Diagnostics.DebuggerStepThrough]
	[System.Security.SecurityCritical]
	internal static void ExitLock()
	{
		Module1.ReleaseLock();
	}
	/// <summary>
	/// Allocates a 128-byte exit list, stores it in encoded form, and sets the end equal to the
	/// begin so the list starts empty. The capacity is 32 four-byte entries. It returns 1 only when
	/// EnterLock succeeded, and 0 otherwise.
	/// </summary>
	[System.Diagnostics.DebuggerStepThrough]
	[System.Security.SecurityCritical]
	internal unsafe static int _initatexit_m()
	{
		bool flag = true;
		int result = 0;
		if (Module1.EnterLock() == flag)
		{
			IntPtr intPtr = System.Runtime.InteropServices.Marshal.AllocHGlobal(128);
			Module1.onExitBegin = (delegate*<void>*)Module1.EncodePointer(intPtr.ToPointer());
			Module1.onExitEnd = Module1.onExitBegin;
			Module1.exitListSize = 32U;
			result = 1;
		}
		return result;
	}
	/// <summary>
	/// The app-domain version of _initatexit_m. It returns 1 whether or not EnterLock succeeded.
	/// </summary>
	[System.Diagnostics.DebuggerStepThrough]
	[System.Security.SecurityCritical]
	internal unsafe static int _initatexit_app_domain()
	{
		bool flag = true;
		if (Module1.EnterLock() == flag)
		{
			IntPtr intPtr = System.Runtime.InteropServices.Marshal.AllocHGlobal(128);
			Module1.__onexitbegin_app_domain = (delegate*<void>*)Module1.EncodePointer(intPtr.ToPointer());
			Module1.__onexitend_app_domain = Module1.__onexitbegin_app_domain;
			Module1.__exit_list_size_app_domain = 32U;
		}
		return 1;
	}
	[System.Diagnostics.DebuggerStepThrough]
	internal static ModuleHandle GetThisModuleHandle()
	{
		return typeof(CrtImplementationDetails.ThisModule).Module.ModuleHandle;
	}
	/// <summary>
	/// Treats the pointer value as a metadata token, resolves it to a method in this module, and
	/// returns that method's native entry point.
	/// </summary>
	[System.Diagnostics.DebuggerStepThrough]
	[System.Security.SecurityCritical]
	internal unsafe static delegate*<void*> ResolveFunctionPointer(delegate*<void*> methodToken)
	{
		ModuleHandle handle = Module1.GetThisModuleHandle();
		RuntimeMethodHandle methodHandle = handle.ResolveMethodHandle((int)methodToken);
		IntPtr s = methodHandle.GetFunctionPointer();
		return (delegate*<void*>)s.ToPointer();
	}
}
