using System;

namespace Valnenix.Diagnostics.AOP.Aspects
{
    /// <summary>
    /// Aspect marking a method whose start and end are logged by the aspect.
    /// The aspect weaver does not run in this build: this is a plain attribute.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Constructor | AttributeTargets.Property)]
    public sealed class MethodExecutionInfoAttribute : Attribute
    {
    }
}
