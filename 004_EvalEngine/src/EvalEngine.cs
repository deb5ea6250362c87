/*
 * Defines contracts for evaluators that read variable values through a caller-supplied callback.
 * MarshalWrapper holds that callback so another application domain can invoke it by reference.
 */
using System;

namespace EvalEngine
{
    //定义返回值类型的枚举类型，使用枚举而不使用System.Type是因为定义枚举并返回，效率更高应为枚举实际是定义的是int常量，在编译时即可确定返回值
    public enum EVarType
    {
        T_OTHER,
        T_STRING,
        T_INT,
        T_INT64
    }//end enum

    //外部传入回调函数的定义
    public delegate string ValueCallbackDelegate(string variableName, ref bool bIsNull);

    //各语法计算器必须实现的基础接口
    public interface IEvalBase
    {
        void SetValueCallback(ValueCallbackDelegate d);
        object Eval(string varName);
    }//end interface IEvalBase

    //基于此接口，在shadow copy情况下可以序列化变量表和类型表，从而可以避免重复编译达到提升宿主进程可扩展性的目的
    [Serializable]
    public struct SVariable
    {
        public string varName;
        public EVarType type;
    }//end struct

    /// <summary>
    /// 用于支持应用程序域之间传递数据
    /// </summary>
    public class MarshalWrapper : MarshalByRefObject
    {
        ValueCallbackDelegate getValueCallback;
        public string ColValueCallback(string colName, ref bool bIsNull)
        {
            // Before RegisterColValCB runs, the field is null and this call throws
            // NullReferenceException; bIsNull is passed by reference so the callback can flag a
            // missing value.
            return getValueCallback(colName, ref bIsNull);
        }

        public void RegisterColValCB(ValueCallbackDelegate d)
        {
            // A later registration replaces the previous callback.
            getValueCallback = d;
        }

        /// <summary>
        /// 避免跨AppDomain生命周期错误
        /// </summary>
        public override object InitializeLifetimeService()
        {
            // Returning null gives the remoting object an unlimited lease, so cross-domain proxies
            // do not expire.
            return null;
        }
    }//end class
}
