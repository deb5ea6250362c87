// The members of Module1 that the decompiled file names but does not hold, written from their callers.
using System;
using System.Runtime.InteropServices;

internal partial class Module1
{
	// Addresses of the native input-stream and output callbacks; the native half of the module sets them.
	internal unsafe static void* dr, dp, dq, dn, dm, el;
	internal static bool languageSupportInitialized, perProcessInitialized, nativeStarted, nativeInitialized;
	internal static int domainCount;
	/// <summary>
	/// Encoded begin and end of the process exit list that _exit_callback runs; both are nulled
	/// once it has run.
	/// </summary>
	internal unsafe static delegate*<void>* onExitBegin, onExitEnd;
	internal static uint exitListSize;
	internal static uint __scrt_native_dllmain_reason;
	internal static __scrt_native_startup_state __scrt_current_native_startup_state;

	/// <summary>
	/// Passes IgnoreJobError the int at offset 0 of the record and the three string pointers at
	/// offsets 8, 12 and 16.
	/// </summary>
	internal unsafe static int DispatchJobError(dtSearch.DJobBase* p, dtsErrorInfo* e)
	{
		return IgnoreJobError(p, *(int*)e, *(sbyte**)((byte*)e + 8), *(sbyte**)((byte*)e + 12), *(sbyte**)((byte*)e + 16));
	}
	internal unsafe static int DispatchJobMessage(dtSearch.DJobBase* p, dtsMessage* msg)
	{
		// The message result is dropped; this method always returns 0.
		IgnoreJobMessage(p, msg);
		return 0;
	}
	internal unsafe static void AllocateStringBuffer(dtSearch.DString* p, int len)
	{
		// Drops any earlier buffer first. It then allocates len + 1 bytes (len 10 gives 11) and
		// stores that address at offset 12. It sets the byte at 16 to 1, the int at 8 to len and
		// the int at 4 to 0.
		ReleaseStringBuffer(p);
		*(int*)((byte*)p + 12) = (int)AllocateMemory((uint)len + 1U);
		*((byte*)p + 16) = 1;
		*(int*)((byte*)p + 8) = len;
		*(int*)((byte*)p + 4) = 0;
	}
	internal static bool IsSafeForManagedCode() { return __scrt_is_safe_for_managed_code(); }
	internal static bool IsDefaultAppDomain() { return AppDomain.CurrentDomain.IsDefaultAppDomain(); }
	internal static void InitializeDefaultDomainCore()
	{
		isDefaultDomain = true;
		if (CanManagedInitialize())
		{
			_initatexit_m();
			perProcessInitialized = true;
		}
	}
	/// <summary>
	/// Default-domain setup runs only in the default domain. The two flags are set last, so they
	/// stay unset if any earlier step throws.
	/// </summary>
	internal unsafe static void InitializeLanguageSupport(CrtImplementationDetails.LanguageSupport* p)
	{
		if (AppDomain.CurrentDomain.IsDefaultAppDomain())
			InitializeDefaultDomain(p);
		_initatexit_app_domain();
		RegisterUnload(p);
		initialized = 1;
		languageSupportInitialized = true;
	}
	internal unsafe static void RunExitCallback() { ExitCallback(null); }
	internal unsafe static void SetLockHandle(object value) { lockHandle = GCHandle.ToIntPtr(GCHandle.Alloc(value)).ToPointer(); }
	internal unsafe static object GetLockTarget() { return lockHandle == null ? null : GCHandle.FromIntPtr(new IntPtr(lockHandle)).Target; }
	/// <summary>
	/// Must follow SetLockHandle; clearing lockHandle afterwards makes GetLockTarget return null.
	/// </summary>
	internal unsafe static void FreeLockHandle()
	{
		GCHandle.FromIntPtr(new IntPtr(lockHandle)).Free();
		lockHandle = null;
	}
	// Runs an exit list (encoded begin and end) from last to first and frees it.
	internal unsafe static void RunExitList(delegate*<void>* begin, delegate*<void>* end)
	{
		// A null begin means there is no list, so nothing runs and nothing is freed.
		if (begin == null)
			return;
		var first = (delegate*<void>*)DecodePointer(begin);
		// Walks backward from end, so with three entries the calls go to index 2, then 1, then 0;
		// null slots are skipped.
		for (var f = (delegate*<void>*)DecodePointer(end); --f >= first; )
			if (*f != null)
				(*f)();
		Marshal.FreeHGlobal((IntPtr)first);
	}
	internal unsafe static void _app_exit_callback()
	{
		RunExitList(__onexitbegin_app_domain, __onexitend_app_domain);
		// Nulling both pointers makes a second call stop at the null check instead of running or
		// freeing the list again.
		__onexitbegin_app_domain = __onexitend_app_domain = null;
	}
	internal unsafe static void _exit_callback()
	{
		RunExitList(onExitBegin, onExitEnd);
		onExitBegin = onExitEnd = null;
	}
}

namespace CrtImplementationDetails
{
	// Names this module (GetThisModuleHandle).
	internal class ThisModule { }
}
