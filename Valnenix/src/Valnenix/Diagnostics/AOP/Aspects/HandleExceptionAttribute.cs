using System;

namespace Valnenix.Diagnostics.AOP.Aspects
{
    /// <summary>
    /// Aspect marking a method whose exceptions of <see cref="ExceptionType"/> are handled by the aspect.
    /// The aspect weaver does not run in this build: this is a plain attribute.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Constructor | AttributeTargets.Property)]
    public sealed class HandleExceptionAttribute : Attribute
    {
        public HandleExceptionAttribute() : this(typeof(Exception)) { }

        public HandleExceptionAttribute(Type exceptionType) { ExceptionType = exceptionType; }

        public Type ExceptionType { get; private set; }
    }
}
