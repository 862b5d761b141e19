using System;
using System.Management;


namespace GarmeVan.Service.Modules {
    /// <summary>
    /// 表示一个用于管理 ManagementObject 对象的扩展方法类。
    /// </summary>
    public static class ManagementObjectExtensions {
        /// <summary>
        /// 调用 ManagementObject 对应管理对象的名称为 <paramref name="methodName"/> 方法，并尝试转换方法的返回值。
        /// </summary>
        /// <typeparam name="TReturnCode">指定用于解析返回值的枚举值。</typeparam>
        /// <param name="that">指定调用该方法的 ManagementObject 对象。</param>
        /// <param name="methodName">指定要调用的方法的名称。</param>
        /// <param name="parameters">可选参数，用于指定调用方法时的参数集合，默认为空。</param>
        /// <param name="options">可选参数，用于提供当前调用的操作选项，默认为空。</param>
        /// <returns>按照泛型类型 <typeparamref name="TReturnCode"/> 解析的方法调用的返回值。</returns>
        public static TReturnCode Invoke<TReturnCode>(
            this ManagementObject that,
            string methodName,
            ManagementBaseObject parameters = null,
            InvokeMethodOptions options = null)
            where TReturnCode : struct, Enum {
            var objRetCode = that.InvokeMethod(methodName, parameters, options)[NameLookup.ik(-1735654229)];

            return (TReturnCode)Enum.Parse(typeof(TReturnCode), objRetCode.ToString(), ignoreCase:true);
        }
    }
}
