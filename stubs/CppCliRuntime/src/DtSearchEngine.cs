// Stands in for the native text-conversion engine's C API structs (dts*), its C++ API classes (namespace dtSearch)
// and the native classes of its wrapper (DtSearch.Wrapper.ConvertJob, DataStream). All are used only through pointers.
public struct dtsFileConvertJob2 { }
public struct dtsFileDate { }
public struct dtsInputStream { }
public struct dtsErrorInfo { }
public struct dtsMessage { }
public struct dtsFileInfo { }

namespace dtSearch
{
    public struct DOutputBase { }
    public struct DJobBase { }
    public struct DString { }
    public struct DStringSet { }
    public struct DInputStreamBase { }
    public struct DMemoryInputStream { }
    public struct ah { }
    public struct am { }
    public struct ap { }
}

namespace DtSearch.Wrapper
{
    public struct ConvertJob { }
    public struct DataStream { }
}
