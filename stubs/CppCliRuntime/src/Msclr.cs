// Stands in for the C++/CLI support library (msclr): the scoped lock and the marshal_as context types.
using System;
using System.Threading;

namespace msclr
{
    /// <summary>Holds the monitor of an object until disposed.</summary>
    public sealed class @lock : IDisposable
    {
        private readonly object obj;

        public @lock(object obj)
        {
            this.obj = obj;
            Monitor.Enter(obj);
        }

        public void Dispose()
        {
            Monitor.Exit(obj);
        }
    }

    namespace interop.details
    {
        public struct az { }
    }
}

namespace CppCli.interop
{
    /// <summary>Stands in for msclr::interop::context_node_base, the base of marshal_as context nodes.</summary>
    public class context_node_base { }
}
