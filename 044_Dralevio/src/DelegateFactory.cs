using System;
using System.Linq;
using System.Reflection.Emit;
using System.Runtime.InteropServices;

/// <summary>
/// Emits delegates that map to native exports.
/// </summary>
internal static class DelegateFactory
{
    #region Public Static Methods

    /// <summary>
    /// Emits a delegate that maps to a native export.
    /// </summary>
    /// <typeparam name="T">The declared type.</typeparam>
    /// <param name="functionName">Name of the function.</param>
    /// <param name="libraryName">Name of the library.</param>
    public static T CreatePInvokeDelegate<T>(string functionName, string libraryName)
    {
        var typeBuilder = AssemblyBuilder
            .DefineDynamicAssembly(new System.Reflection.AssemblyName("k_NativeDelegateOwner"), AssemblyBuilderAccess.Run)
            .DefineDynamicModule("NativeMethods")
            .DefineType("NativeMethods", System.Reflection.TypeAttributes.Public | System.Reflection.TypeAttributes.UnicodeClass);

        var methodInfo = typeof(T).GetMethod("Invoke");
        var methodBuilder = typeBuilder.DefinePInvokeMethod(
            name: functionName,
            dllName: libraryName,
            attributes: System.Reflection.MethodAttributes.FamANDAssem | System.Reflection.MethodAttributes.Family | System.Reflection.MethodAttributes.Static | System.Reflection.MethodAttributes.PinvokeImpl,
            callingConvention: System.Reflection.CallingConventions.Standard,
            returnType: methodInfo.ReturnType,
            parameterTypes: methodInfo.GetParameters().Select(parameterInfo => parameterInfo.ParameterType).ToArray(),
            nativeCallConv: CallingConvention.StdCall,
            CharSet.Ansi);
        //not everything works without PreserveSig
        methodBuilder.SetImplementationFlags(methodBuilder.GetMethodImplementationFlags() | System.Reflection.MethodImplAttributes.PreserveSig);

        var finishedType = typeBuilder.CreateType();
        var nativeMethodInfo = finishedType.GetMethod(functionName);

        // create delegate from method info
        return (T)(object)Delegate.CreateDelegate(typeof(T), nativeMethodInfo, throwOnBindFailure: true);
    }
    #endregion Public Static Methods
}
