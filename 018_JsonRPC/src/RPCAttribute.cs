using System;
using System.Linq;
using System.Reflection;
using System.Text;
using JsonRPC.Attributes;
using Newtonsoft.Json.Linq;

namespace JsonRPC
{
    /// <summary>
    /// Attribute for defining arguments that should not be unregistered on disposal of the instance containing the method.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public class RPCDontUnregister : Attribute
    {
    }

    /// <summary>
    /// Attribute for defining an RPC method to be used in JSON RPC-2.0.
    /// </summary>
    public class RPCAttribute : Attribute
    {
        /// <summary>
        /// Gets the requested <seealso cref="CacheType"/>.
        /// </summary>
        public CacheType CacheType;

        /// <summary>
        /// Gets a value indicating whether this method should be prefetched by the JavaScriptProxyBuilder if its return type is based on an interface.
        /// If <seealso cref="CacheType"/> is specified to be <seealso cref="JsonRPC.CacheType.CacheForEachClient"/>, the method will always be prefetched
        /// when using <seealso cref="JavaScriptProxyBuilder"/>. Set this attribute to true to always use prefetching when using a 
        /// <see cref="ClientSideProxyMode.ClientSideMethodCalls"/> proxy with any <seealso cref="CacheType"/> specified, or to false to disable prefetching for methods using
        /// <seealso cref="JsonRPC.CacheType.CacheForEachClient"/>.
        /// </summary>
        public readonly bool Prefetch;

        /// <summary>
        /// Gets a value indicating whether the implementation method should be started from the read thread or not. Setting this to false
        /// will cause the implementation to be started on the thread pool asynchronously, whereas setting this to true will cause it to be
        /// invoked on the read thread. This is mostly useful when you do not want to have a thread blocked when the implementation is waiting for IO.
        /// </summary>
        public readonly bool DontWait;

        /// <summary>
        /// Gets the RPC name.
        /// </summary>
        public readonly string Name;

        /// <summary>Creates a new instance of <seealso cref="RPCAttribute"/>.</summary>
        /// <param name="Name">
        ///     The name of the method. If unspecified, it is assumed to be the name of
        ///     the method with the first letter of each component lower-cased.
        ///     </param>
        /// <param name="CacheType">Specifies to notify the caller of the reusable nature of this resource.</param>
        /// <param name="DontWait">Specifies that this instruction should be executed on the transmit thread.</param>
        /// <param name="Prefetch">Specifies that any JavaScript proxy should immediately resolve this resource on the client.</param>
        /// <param name="cache">Same as <paramref name="CacheType"/>, for callers naming it so.</param>
        /// <param name="eligibleForSynchronousCall">Marks the member as callable synchronously.</param>
        /// <param name="allowInHighSecurityMode">Marks the member as allowed in high security mode.</param>
        public RPCAttribute(string Name = null, CacheType CacheType = CacheType.DontCache, bool DontWait = false, bool Prefetch = false,
            CacheType cache = CacheType.DontCache, bool eligibleForSynchronousCall = false, bool allowInHighSecurityMode = false)
        {
            this.Name = Name;
            this.CacheType = CacheType != CacheType.DontCache ? CacheType : cache;
            this.DontWait = DontWait;
            this.Prefetch = Prefetch;
            this.EligibleForSynchronousCall = eligibleForSynchronousCall;
            this.AllowInHighSecurityMode = allowInHighSecurityMode;
        }

        /// <summary>Creates a new instance of <seealso cref="RPCAttribute"/> with a cache type first.</summary>
        /// <param name="cacheType">Specifies to notify the caller of the reusable nature of this resource.</param>
        /// <param name="dontWait">Specifies that this instruction should be executed on the transmit thread.</param>
        /// <param name="serverOnly">Marks the member as used by the server side only.</param>
        public RPCAttribute(CacheType cacheType, bool dontWait = false, bool serverOnly = false)
            : this(null, cacheType, dontWait)
        {
            this.ServerOnly = serverOnly;
        }

        /// <summary>Gets a value indicating whether the member may be called synchronously.</summary>
        public readonly bool EligibleForSynchronousCall;

        /// <summary>Gets a value indicating whether the member is allowed in high security mode.</summary>
        public readonly bool AllowInHighSecurityMode;

        /// <summary>Gets a value indicating whether the member is used by the server side only.</summary>
        public readonly bool ServerOnly;

        /// <summary>Same as <seealso cref="CacheType"/>, for callers setting it as <c>cache =</c>.</summary>
        public CacheType cache { get => CacheType; set => CacheType = value; }

        /// <summary>Gets or sets a value indicating whether duplex calls are ignored.</summary>
        public bool IgnoreDuplex { get; set; }

        /// <summary>Gets or sets a value indicating whether the result may be cached.</summary>
        public bool UseCache { get; set; }

        /// <summary>Gets or sets the name of the lifetime the member is bound to.</summary>
        public string LifeTimeName { get; set; }

        /// <summary>Gets or sets a value indicating whether the call is one-way.</summary>
        public bool IsOneWay { get; set; }

        /// <summary>Gets or sets a value indicating whether the call is asynchronous.</summary>
        public bool Async { get; set; }

        /// <summary>Gets or sets a value indicating whether the member shuts the instance down.</summary>
        public bool IsShutdown { get; set; }

        /// <summary>
        /// Gets the name of the RPC property/method/event by reflection.
        /// </summary>
        /// <param name="memberInfo">Any type of member.</param>
        /// <returns>Returns the member name for RPC communication.</returns>
        public static string GetName(MemberInfo memberInfo)
        {
            return memberInfo.GetCustomAttributeDeep<RPCAttribute>()?.Name ?? MakeLowerCamelCase(memberInfo.Name);
        }

        /// <summary>
        /// Gets the name of the RPC type by reflection.
        /// </summary>
        /// <param name="type">Any class type.</param>
        /// <returns>Returns the type name for RPC communication.</returns>
        public static string GetName(Type type)
        {
            var attr = type.GetCustomAttributeEx<RPCAttribute>();

            return attr?.Name ?? throw new InvalidOperationException($"Unable to get RPC name for type '{type}'.");
        }

        private static bool IsUpperCaseEnumValue(string input)
        {
            foreach(var c in input)
            {
                if (Char.IsLetter(c) && !Char.IsUpper(c))
                    return false;

                if (!Char.IsLetterOrDigit(c) && c != '_')
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Makes a string be returned in lower camel case format using <seealso cref="RPCAttribute"/>.
        /// </summary>
        /// <param name="name">The input string.</param>
        /// <returns>Returns the string in lower camel case format.</returns>
        public static string MakeLowerCamelCase(string name)
        {
            if (IsUpperCaseEnumValue(name))
                return name;

            var sb = new StringBuilder(name);

            for(var x=0;x<name.Length;x++)
            {
                if (x == 0 || name[x-1] == '.')
                {
                    if (x+1 >= name.Length || !Char.IsUpper(name[x+1]))
                        sb[x] = Char.ToLowerInvariant(name[x]);
                }
            }

            return sb.ToString();
        }
    }

    /// <summary>
    /// Attribute for defining an RPC method.
    /// </summary>
    public class RPCMethodAttribute : RPCAttribute
    {
    }

    /// <summary>
    /// Attribute for defining an RPC property.
    /// </summary>
    public class RPCPropertyAttribute : RPCAttribute
    {
        /// <summary>Creates a new instance of <seealso cref="RPCPropertyAttribute"/>.</summary>
        public RPCPropertyAttribute()
        {
        }

        /// <summary>Creates a new instance of <seealso cref="RPCPropertyAttribute"/>.</summary>
        /// <param name="cacheType">Specifies to notify the caller of the reusable nature of this resource.</param>
        public RPCPropertyAttribute(CacheType cacheType)
            : base(cacheType)
        {
        }
    }

    /// <summary>
    /// Attribute for defining an RPC event.
    /// </summary>
    public class RPCEventAttribute : RPCAttribute
    {
    }

    /// <summary>
    /// Attribute for defining classes, fields, properties or methods to be input to the JavaScriptProxyBuilder.
    /// </summary>
    public class RPCElementAttribute : Attribute
    {
    }

    /// <summary>
    /// Attribute for defining an enum as being a json-rpc enum.
    /// </summary>
    [AttributeUsage(AttributeTargets.Enum)]
    public class RPCEnumAttribute : Attribute
    {
        /// <summary>
        /// Gets a value indicating whether this enum type should be written in lower-camel-case, or not.
        /// </summary>
        public readonly bool WriteLowerCamelCase;

        /// <summary>Creates a new instance of <seealso cref="RPCEnumAttribute"/>.</summary>
        /// <param name="WriteLowerCamelCase">Specifies if this enum should be in lower-camel-case.</param>
        public RPCEnumAttribute(bool WriteLowerCamelCase)
        {
            this.WriteLowerCamelCase = WriteLowerCamelCase;
        }
    }

    /// <summary>
    /// Attribute for including an enum type in the JavaScript proxy of a delegate, interface, class or struct.
    /// </summary>
    [AttributeUsage(AttributeTargets.Delegate | AttributeTargets.Interface | AttributeTargets.Class | AttributeTargets.Struct, AllowMultiple = true)]
    public class RPCIncludeEnumInJavaScriptProxyAttribute : Attribute
    {
        /// <summary>
        /// Gets the enum type.
        /// </summary>
        public readonly Type Enum;

        /// <summary>Creates a new instance of <seealso cref="RPCIncludeEnumInJavaScriptProxyAttribute"/>.</summary>
        /// <param name="enumType">Specifies the enum type to include.</param>
        public RPCIncludeEnumInJavaScriptProxyAttribute(Type enumType)
        {
            Enum = enumType;
        }
    }

    /// <summary>
    /// Attribute for defining the raw JavaScript proxy file of a type.
    /// </summary>
    public class RPCRawJavaScriptProxyAttribute : Attribute
    {
        private readonly string fileName;

        /// <summary>Creates a new instance of <seealso cref="RPCRawJavaScriptProxyAttribute"/>.</summary>
        /// <param name="FileName">The JavaScript filename. If not specified, it defaults to the full type name with .js after it.</param>
        public RPCRawJavaScriptProxyAttribute(string FileName = null)
        {
            this.fileName = FileName;
        }

        /// <summary>
        /// Gets the JavaScript filename from an decorated type.
        /// </summary>
        /// <param name="type">The decorated type.</param>
        /// <returns>Returns the JavaScript file-name for the type.</returns>
        public static string GetJavaScriptFileName(Type type)
        {
            var attr = type.GetCustomAttribute<RPCRawJavaScriptProxyAttribute>();

            if (attr == null)
                return null;

            return attr?.fileName ?? type.FullName + ".js";
        }
    }
}
