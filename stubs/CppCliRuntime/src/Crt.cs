// Stands in for the Windows SDK, C runtime, C++ standard library (std) and C++/CLI start-up (CrtImplementationDetails)
// types that the decompiled mixed-mode modules name. The native structs are used only through pointers and byte offsets,
// so they are declared without fields; only the members the code uses are declared.
using System;

public struct _SECURITY_ATTRIBUTES { }
public struct __std_exception_data { }
public struct _s__ThrowInfo { }
public struct _iobuf { }
public struct _EXCEPTION_POINTERS { }
public struct _GUID { }
// Native holders of one 32-bit GCHandle each (gcroot).
public struct TextStreamRoot { }
public struct ByteArrayRoot { }
public struct StreamRoot { }
public struct StringRoot { }
public enum __scrt_native_startup_state { uninitialized }

namespace std
{
    public struct nothrow_t { }
    public struct n { }
    public struct av { }
    public struct at { }
    public struct au { public struct _Bxty { } }
}

namespace CrtImplementationDetails
{
    public enum Progress { NotStarted }
    public struct LanguageSupport { }

    public class ModuleLoadException : Exception
    {
        public ModuleLoadException(string message) : base(message) { }
        public ModuleLoadException(string message, Exception innerException) : base(message, innerException) { }
    }

    public class ModuleLoadExceptionHandlerException : ModuleLoadException
    {
        public ModuleLoadExceptionHandlerException(string message, Exception innerException, Exception nestedException) : base(message, innerException)
        {
            NestedException = nestedException;
        }

        public Exception NestedException { get; private set; }
    }

    /// <summary>Runs the registered module clean-up handlers when the application domain unloads or the process exits.</summary>
    public sealed class ModuleUninitializer
    {
        public static readonly ModuleUninitializer _ModuleUninitializer = new ModuleUninitializer();

        public void AddHandler(EventHandler handler)
        {
            AppDomain.CurrentDomain.DomainUnload += handler;
            AppDomain.CurrentDomain.ProcessExit += handler;
        }
    }
}
