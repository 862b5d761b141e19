/*
 * Builds and caches reflection metadata for types exposed over RPC. The metadata covers which
 * public instance properties, methods and events carry RPCAttribute, which type holds the
 * class-level [RPC] attribute, and which enums those members reference. RPCTypeInfoDatabase is the
 * entry point and creates at most one stored RPCTypeInfo per Type, storing null for types that
 * have no attribute holder. An RPCTypeInfo gathers attributed members through
 * TypeEx.FindMembersWithAttribute, resolves interface members to their implementations, and wraps
 * each one in a descriptor. PropertyDescriptor defers accessor lookup and invoker creation through
 * Lazy fields, and FetchCachableData later uses those invokers to read property values from a live
 * object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using JsonRPC.Attributes;
using JsonRPC.Converters;
using JsonRPC.Delegates;
using Newtonsoft.Json;

namespace JsonRPC.Reflection
{
    /// <summary>
    /// Describes one RPC-marked property. Every reflection lookup and delegate build is deferred
    /// through Lazy fields, so constructing the descriptor does no work beyond storing the
    /// PropertyInfo and its type.
    /// </summary>
    public class PropertyDescriptor : MemberDescriptor
    {
        [JsonIgnore]
        public PropertyInfo PropertyInfo;

        [JsonIgnore]
        public Type PropertyType;
        [JsonIgnore]
        public Lazy<MethodInfo> Getter;
        [JsonIgnore]
        public Lazy<MethodInfo> Setter;

        [JsonIgnore]
        public Lazy<ParameterInfo[]> GetterParameters;
        [JsonIgnore]
        public Lazy<ParameterInfo[]> SetterParameters;

        [JsonIgnore]
        public Lazy<MethodCallInvokeDelegate> GetterInvoker;
        [JsonIgnore]
        public Lazy<MethodCallInvokeDelegate> SetterInvoker;

        [JsonIgnore]
        public Lazy<RPCTypeInfo> PropertyRPCType;

        /// <summary>
        /// The type argument is the implementing type being described, which can differ from
        /// propertyInfo.DeclaringType; the invokers are built against it rather than against the
        /// declaring interface.
        /// </summary>
        public PropertyDescriptor(RPCTypeInfo owner, RPCAttribute rpcAttribute, Type type, PropertyInfo propertyInfo,
            TypeEx.MemberMapping memberMapping)
            : base(owner, rpcAttribute, propertyInfo, memberMapping)
        {
            PropertyInfo = propertyInfo;
            PropertyType = propertyInfo.PropertyType;

            // GetGetMethod and GetSetMethod with no arguments return only public accessors and
            // return null otherwise, so a property with a private setter reports HasSetter as
            // false.
            Getter = new Lazy<MethodInfo>(propertyInfo.GetGetMethod);
            Setter = new Lazy<MethodInfo>(propertyInfo.GetSetMethod);

            // The null-conditional operator makes a missing accessor produce null parameters
            // instead of throwing.
            GetterParameters = new Lazy<ParameterInfo[]>(() => { return Getter.Value?.GetParameters(); });
            SetterParameters = new Lazy<ParameterInfo[]>(() => { return Setter.Value?.GetParameters(); });

            // These delegates are built on the first call to Value, for example the first time
            // FetchCachableData reads this property.
            GetterInvoker = new Lazy<MethodCallInvokeDelegate>(() => { return DelegateExtractor.GetDelegate(type, Getter.Value); });
            SetterInvoker = new Lazy<MethodCallInvokeDelegate>(() => { return DelegateExtractor.GetDelegate(type, Setter.Value); });

            // Resolved through the database on first access, so building this descriptor never
            // builds an RPCTypeInfo for the property's type. The value is null when that type has
            // no [RPC] holder.
            PropertyRPCType = new Lazy<RPCTypeInfo>(() => { return RPCTypeInfoDatabase.Get(PropertyType); });
        }

        /// <summary>
        /// NumberEnumConverter makes the cache type serialize as its numeric value.
        /// </summary>
        [JsonConverter(typeof(NumberEnumConverter))]
        public CacheType CacheType { get { return rpcAttribute.CacheType; } }
        public bool Prefetch { get { return rpcAttribute.Prefetch; } }

        // Used to identify if we are a blocking call or not by the marshaller. 
        public bool IsAsync { get { return HasGetter && typeof(System.Threading.Tasks.Task).IsAssignableFrom(PropertyType); } }
        /// <summary>
        /// The CacheType, Prefetch and DontWait flags are read straight from the member's
        /// RPCAttribute on every call.
        /// </summary>
        public bool DontWait { get { return rpcAttribute.DontWait; } }

        /// <summary>
        /// For a MemberName of "Count" this yields "Count.__get". The value is null when there is
        /// no public getter.
        /// </summary>
        [JsonIgnore]
        public string MemberNameGetter { get { return HasGetter ? MemberName + ".__get" : null; } }
        [JsonIgnore]
        public string MemberNameSetter { get { return HasSetter ? MemberName + ".__set" : null; } }

        /// <summary>
        /// Reading either flag forces the Lazy accessor lookup.
        /// </summary>
        public bool HasGetter { get { return Getter.Value != null; } }
        public bool HasSetter { get { return Setter.Value != null; } }

        /// <summary>
        /// With both accessors this returns two lines, the getter name and then the setter name.
        /// With one accessor it returns that name alone, and with neither it returns null.
        /// </summary>
        public override string ToString()
        {
            if (MemberNameGetter != null && MemberNameSetter != null)
                return MemberNameGetter + "\n" + MemberNameSetter;
            return MemberNameGetter ?? MemberNameSetter;
        }

        /// <summary>
        /// Yields the property type when it is an enum. For a generic type with exactly one enum
        /// argument, such as Nullable&lt;MyEnum&gt; or List&lt;MyEnum&gt;, it yields that argument.
        /// Arrays and multi-argument generics yield nothing.
        /// </summary>
        public override IEnumerable<Type> GetEnums()
        {
            var type = PropertyInfo.PropertyType;
            if(type.IsEnum)
            {
                yield return type;
                yield break;
            }
            if (type.IsGenericType)
            {
                var genericTypes = type.GetGenericArguments();
                if (genericTypes.Length == 1 && genericTypes[0].IsEnum)
                    yield return genericTypes[0];
                yield break;
            }
        }
    }

    /// <summary>
    /// Pairs a type with the JavaScript file name from its RPCRawJavaScriptProxyAttribute. GetRaw
    /// stores null instead of an instance whose FileName is null.
    /// </summary>
    public class RawRPCTypeInfo
    {
        internal RawRPCTypeInfo(Type type)
        {
            Type = type;
            FileName = RPCRawJavaScriptProxyAttribute.GetJavaScriptFileName(type);
        }

        public Type Type { get; }
        public string FileName { get; }
    }

    /// <summary>
    /// Holds one property value captured by FetchCachableData, along with the cache type the client
    /// should apply to it.
    /// </summary>
    public class PrefetchData
    {
        public string Name { get; set; }
        public object Value { get; set; }

        [JsonConverter(typeof(NumberEnumConverter))]
        public CacheType CacheType { get; set; }
    }

    /// <summary>
    /// Holds the RPC shape of one type: its attribute holder, its instance id scheme, and a
    /// descriptor for each attributed member.
    /// </summary>
    public class RPCTypeInfo
    {
        /// <summary>
        /// Stays null for generic types because the constructor returns before scanning members.
        /// </summary>
        readonly TypeEx.MemberToAttributeMapping<RPCAttribute>[] memberMapping;

        string typeName;
        /// <summary>
        /// Both arrays are filled only by ExtractMetaData. They stay null when the constructor
        /// exits early, but the database never hands out such an instance.
        /// </summary>
        PropertyDescriptor[] prefetchableProperties;
        PropertyDescriptor[] cachableProperties;

        [JsonIgnore]
        public Type Type { get; }
        [JsonIgnore]
        public Type RPCAttributeOwnerType { get; }

        public string InstanceIdPrefix { get; }

        public bool IsElement { get; }
        public bool IsReferenceCounted { get; }

        public IEnumerable<PropertyDescriptor> PropertyDescriptors { get; private set; }
        public IEnumerable<MethodDescriptor> MethodDescriptors { get; private set; }
        public IEnumerable<EventDescriptor> EventDescriptors { get; private set; }
        public IEnumerable<EnumDescriptor> EnumDescriptors { get; private set; }

        public string Name { get { return Type.Name; } }

        /// <summary>
        /// Uses double-checked initialisation: the unlocked read serves every call after the first,
        /// and the locked re-check stops two threads from both computing the name. The name is
        /// taken from RPCAttributeOwnerType rather than Type, so a subclass reports the name of the
        /// type that holds the attribute.
        /// </summary>
        public string TypeName
        {
            get
            {
                if (typeName != null)
                    return typeName;
                lock (this)
                {
                    if (typeName == null)
                        typeName = GetAssemblyQualifiedNameWithoutVersion(RPCAttributeOwnerType);
                }

                return typeName;
            }
        }
        /// <summary>
        /// Each early return leaves RPCAttributeOwnerType null, and RPCTypeInfoDatabase.Get treats
        /// that as "not an RPC type" and stores null.
        /// </summary>
        internal RPCTypeInfo(Type type)
        {
            Type = type;

            if (type.IsGenericType)
                return;

            // Only public instance members are scanned here, which is narrower than the default
            // flags of FindMembersWithAttribute.
            memberMapping = Type.FindMembersWithAttribute<RPCAttribute>(BindingFlags.GetProperty | BindingFlags.Instance | BindingFlags.Public | BindingFlags.SetProperty);
            if (memberMapping.Length == 0)
                return;

            // Need to find the RPCType that contains the Attribute.
            // This is crucial, because if we are in the sub-class, we need type info for the base class, because that is where the implementation is (And the actual
            // type that implements the marked attributes.
            RPCAttributeOwnerType = FindTopMostRpcType();
            if (RPCAttributeOwnerType == null)
                return;

            var rpcAttribute = RPCAttributeOwnerType.GetCustomAttribute<RPCAttribute>();
            // A type counts as an element either by implementing IRPCInstance or by carrying
            // RPCElementAttribute somewhere found by FindCustomAttributesDeep.
            bool isElementOnInterface = typeof(IRPCInstance).IsAssignableFrom(RPCAttributeOwnerType);
            bool isElementOnClass = RPCAttributeOwnerType.FindCustomAttributesDeep<RPCElementAttribute>() != null;

            IsElement = isElementOnInterface || isElementOnClass;
            IsReferenceCounted = typeof(IRPCRefCountedInstance).IsAssignableFrom(RPCAttributeOwnerType);

            // An explicit Name on the holder's attribute wins. Otherwise the prefix comes from
            // MakeLowerCamelCase applied to the holder's full name.
            InstanceIdPrefix = rpcAttribute?.Name ?? RPCAttribute.MakeLowerCamelCase(RPCAttributeOwnerType.FullName);

            // Runs last because descriptors receive this instance as their owner and may read the
            // properties set above.
            ExtractMetaData();
        }

        /// <summary>
        /// Non-element types share a single id, the prefix itself. Elements get the prefix, a dot,
        /// and the id that UniqueObjectIds returns for that object under the prefix, which gives
        /// each instance its own id.
        /// </summary>
        public string GetInstanceId(object source)
        {
            if (!IsElement)
                return InstanceIdPrefix;
            return string.Format("{0}.{1}", InstanceIdPrefix, UniqueObjectIds.GetUniqueId(source, InstanceIdPrefix));
        }

        /// <summary>
        /// The onlyPrefetch flag selects the prefetchable set instead of the cachable set. The
        /// result keeps descriptor order and has one entry per property, each read by calling the
        /// getter invoker on source with no arguments.
        /// </summary>
        public PrefetchData[] FetchCachableData(object source, bool onlyPrefetch)
        {
            var properties = onlyPrefetch ? prefetchableProperties : cachableProperties;
            var prefetchData = new PrefetchData[properties.Length];
            for (int i = 0; i < properties.Length; ++i)
            {
                var property = properties[i];
                prefetchData[i] = new PrefetchData
                {
                    Name = property.MemberName,
                    Value = property.GetterInvoker.Value(source, Array.Empty<object>()),
                    CacheType = property.CacheType
                };
            }

            return prefetchData;
        }

        /// <summary>
        /// Only cachable properties whose MemberName appears in propertyNames are read. The output
        /// follows descriptor order, not request order: asking for ["B","A"] when the descriptors
        /// are A then B yields A then B. Unknown names are ignored, and repeated names still
        /// produce one entry.
        /// </summary>
        public PrefetchData[] FetchCachableData(object source, string[] propertyNames)
        {
            var prefetchData = new List<PrefetchData>(propertyNames.Length);
            foreach (var property in cachableProperties)
            {
                int index = Array.IndexOf(propertyNames, property.MemberName);
                if (index < 0)
                    continue;

                prefetchData.Add(new PrefetchData
                {
                    Name = property.MemberName,
                    Value = property.GetterInvoker.Value(source, Array.Empty<object>()),
                    CacheType = property.CacheType
                });
            }
            return prefetchData.ToArray();
        }

        /// <summary>
        /// Turns each member mapping into a property, method or event descriptor. Members of any
        /// other kind, such as fields, fall through the switch and are dropped.
        /// </summary>
        void ExtractMetaData()
        {
            var propertyDescriptors = new List<PropertyDescriptor>();
            var methodDescriptors = new List<MethodDescriptor>();
            var eventDescriptors = new List<EventDescriptor>();

            foreach (var mapping in memberMapping)
            {
                // When an interface member has no matching implementation on Type,
                // GetImplementation returns null and the interface member itself is described
                // instead.
                var member = mapping.GetImplementation(Type) ?? mapping.DeclaredMemberInfo;
                switch (member)
                {
                    // property types
                    case PropertyInfo pi:
                        propertyDescriptors.Add(new PropertyDescriptor(this, mapping.Attribute, Type, pi, mapping));
                        break;

                    case MethodInfo i:
                        methodDescriptors.Add(new MethodDescriptor(this, mapping.Attribute, Type, i, mapping));
                        break;

                    case EventInfo ei:
                        eventDescriptors.Add(new EventDescriptor(this, mapping.Attribute, Type, ei, mapping));
                        break;
                }
            }

            PropertyDescriptors = propertyDescriptors;
            MethodDescriptors = methodDescriptors;
            EventDescriptors = eventDescriptors;
            // Must follow the three assignments above, because GetEnumDescriptors enumerates those
            // collections.
            EnumDescriptors = GetEnumDescriptors();

            // The two filters are independent, so one property can be both prefetchable and
            // cachable.
            prefetchableProperties = propertyDescriptors.Where(p => p.Prefetch).ToArray();
            cachableProperties = propertyDescriptors.Where(p => p.CacheType != CacheType.None).ToArray();
        }

        /// <summary>
        /// MonoTorrent has inheritance issues with the [RPC] and [RPCProperty] attributes, they are (Ideally) 
        /// to be set on the topmost interface possible. Partially because users cannot derive from internal/obfuscated
        /// types easily.
        /// This function will iterate up the inheritance tree to find the top most [RPC] implementation and return that
        /// as the type that declares the [RPC] attribute. This fixes the SomeType.Get.PropertyName type URLs from failing.
        /// </summary>
        Type FindTopMostRpcType()
        {
            return FindRpcAttributeHolderDeep(Type);
        }

        /// <summary>
        /// Searches depth first. It checks the type itself (ignoring inherited attributes), then
        /// its own top-level interfaces followed by its base class, recursing into each in that
        /// order. The first holder found wins.
        /// </summary>
        Type FindRpcAttributeHolderDeep(Type type)
        {
            if (type == null)
                return null;

            // 'type' is the direct base class. if it has the attribute, we return that type.
            if (type.GetCustomAttribute<RPCAttribute>(false) != null)
                return type;

            // 'type' didn't have the type, so look for any base interfaces that might.
            var interfaces = 
                type.GetOwnInterfaces(returnTopLevelInterfacesOnly: true)
                    .Concat (new [] { type.BaseType })
                    .Where (t => t != null)
                    .ToArray ();
            // Only the direct candidates at this level are checked for ambiguity. A class directly
            // implementing IA and IB that are both marked [RPC] throws, while marks deeper in the
            // tree are settled by search order.
            var markedInterfaces = interfaces.Where(s => s.GetCustomAttribute<RPCAttribute>(false) != null).ToArray();
            if (markedInterfaces.Length > 1)
                throw new InvalidOperationException ("More than one type can be considered the top RPC type for '" + Type.FullName + "': " + string.Join (", ", markedInterfaces.Select (m => m.FullName)));

            // Look at the interface chain next time around now we've hit the bottom
            foreach(var iface in interfaces)
            {
                var found = FindRpcAttributeHolderDeep(iface);
                if (found != null)
                    return found;
            }

            // Nope, didn't exist anywhere :(
            return null;
        }

        /// <summary>
        /// Collects enums from the RPCIncludeEnumInJavaScriptProxyAttribute entries on Type and
        /// from every event, property and method descriptor.
        /// </summary>
        IEnumerable<EnumDescriptor> GetEnumDescriptors()
        {
            var foundEnums = new List<Type>();

            // Grab any from the [RPCInclueEnum....] attributes on the class we are proxying
            var manualEnums = Type.GetCustomAttributesEx<RPCIncludeEnumInJavaScriptProxyAttribute>();
            foundEnums.AddRange(manualEnums.Select(a => a.Enum));

            // Find any enums in method/event return types / params
            foreach (var eventinfo in EventDescriptors)
                foundEnums.AddRange(eventinfo.GetEnums());
            foreach (var propertyinfo in PropertyDescriptors)
                foundEnums.AddRange(propertyinfo.GetEnums());
            foreach (var methodinfo in MethodDescriptors)
                foundEnums.AddRange(methodinfo.GetEnums());

            // Distinct gives an enum referenced by several members a single descriptor, placed in
            // the order it was first found.
            return foundEnums.Distinct().Select(e => new EnumDescriptor(e)).ToArray();
        }

        public override string ToString()
        {
            return Type.ToString();
        }

        /// <summary>
        /// Cuts at ", Version=", so "Ns.Foo, MyAsm, Version=..., Culture=neutral" becomes "Ns.Foo,
        /// MyAsm". A name without that marker is returned unchanged.
        /// </summary>
        static string GetAssemblyQualifiedNameWithoutVersion (Type type)
        {
            string assemblyFullName = type.AssemblyQualifiedName;
            int index = assemblyFullName.IndexOf(", Version=");
            if (index >= 0)
                assemblyFullName = assemblyFullName.Substring(0, index);
            return assemblyFullName;
        }
    }
    
    /// <summary>
    /// Process-wide caches keyed by Type and by type name. Null entries are stored for types with
    /// no RPC holder, so repeated misses skip reflection.
    /// </summary>
    public static class RPCTypeInfoDatabase
    {
        static readonly System.Collections.Concurrent.ConcurrentDictionary<Type, RPCTypeInfo> knownTypes = new System.Collections.Concurrent.ConcurrentDictionary<Type, RPCTypeInfo>();
        static readonly System.Collections.Concurrent.ConcurrentDictionary<Type, RawRPCTypeInfo> knownRawTypes = new System.Collections.Concurrent.ConcurrentDictionary<Type, RawRPCTypeInfo>();
        static readonly System.Collections.Concurrent.ConcurrentDictionary<string, RPCTypeInfo> knownTypesByName = new System.Collections.Concurrent.ConcurrentDictionary<string, RPCTypeInfo>();

        /// <summary>
        /// Checks the name cache first, then resolves the name with Type.GetType. Names that fail
        /// to resolve, or that resolve to a non-RPC type, are not cached and are retried on every
        /// call. Hits are cached under the exact string passed in, which may differ from TypeName.
        /// </summary>
        public static RPCTypeInfo Get(string typeName)
        {
            if (knownTypesByName.TryGetValue(typeName, out var typeInfo))
                return typeInfo;

            var rpcType = Type.GetType (typeName);
            if (rpcType == null)
                return null;

            typeInfo = Get(rpcType);
            if (typeInfo != null)
                knownTypesByName.TryAdd(typeName, typeInfo);
            return typeInfo;
        }

        public static RPCTypeInfo Get<T>()
        {
            return Get(typeof(T));
        }
        /// <summary>
        /// The lock-free read serves the common case. The lock on the Type object and the re-check
        /// inside it make one caller build the RPCTypeInfo while others wait for the stored result.
        /// </summary>
        public static RPCTypeInfo Get(Type type)
        {
            if (knownTypes.TryGetValue(type, out var ret))
                return ret;
            
            lock(type)
            {
                if (knownTypes.TryGetValue(type, out ret))
                    return ret;

                ret = new RPCTypeInfo(type);
                if (ret.RPCAttributeOwnerType == null)
                    ret = null;
                
                // TryAdd returns false only if an entry appeared after the re-check, in which case
                // the stored value is returned. Reading TypeName here computes the version-free
                // name, so a later Get(string) with that name hits the cache.
                bool found = knownTypes.TryAdd(type, ret);
                if (found && ret != null && ret.TypeName != null)
                    knownTypesByName.TryAdd(ret.TypeName, ret);
                return found ? ret : knownTypes[type];
            }
        }

        public static RawRPCTypeInfo GetRaw<T>()
        {
            return GetRaw(typeof(T));
        }

        /// <summary>
        /// Takes no lock, so concurrent callers may each build an instance. TryAdd keeps the first
        /// one stored, and every later caller receives that stored value, including a stored null.
        /// </summary>
        public static RawRPCTypeInfo GetRaw(Type type)
        {
            if (knownRawTypes.TryGetValue(type, out var ret))
                return ret;

            ret = new RawRPCTypeInfo(type);
            if (ret.FileName == null)
                ret = null;
            if (!knownRawTypes.TryAdd(type, ret))
                return knownRawTypes[type];
            return ret;
        }
    }

    /// <summary>
    /// Implementation of Type extension methods
    /// </summary>
    public static class TypeEx
    {
        /// <summary>
        /// Exists because you can't meaningfully override Equals for these classes due to reflection.
        /// All physical comparisons were returning false.
        /// </summary>
        /// <param name="that">The 'found' member info</param>
        /// <param name="declared">The 'declared' member info</param>
        static bool EqualsSignature(this MethodInfo that, MethodInfo declared)
        {
            // Compares parameter count and then each parameter type in order; return types are not
            // compared.
            var myParams = that.GetParameters();
            var otherParams = declared.GetParameters();
            if (myParams.Length != otherParams.Length)
                return false;
            var myGenericTypeArguments = that.GetGenericArguments();
            var otherGenericTypeArguments = declared.GetGenericArguments();

            for (int i = 0; i < myParams.Length; ++i)
            {
                var p1 = myParams[i];
                var p2 = otherParams[i];

                // If both parameters are declared 'T' for example, we want to check if they are declared at the same index
                // of their respective class' generic type arguments. If thats true, then cool.
                if (p1.ParameterType.IsGenericParameter && p2.ParameterType.IsGenericParameter)
                {
                    // Generic parameters are matched by their position in each method's own
                    // generic argument list. For example, Foo<T>(T) and Foo<U>(U) both give index
                    // 0 and match. A type parameter of the enclosing class gives -1 on both sides,
                    // which also matches.
                    var myIndex = Array.IndexOf(myGenericTypeArguments, p1.ParameterType);
                    var otherIndex = Array.IndexOf(otherGenericTypeArguments, p2.ParameterType);
                    if (myIndex != otherIndex)
                        return false;
                }
                else
                {
                    if (p1.ParameterType != p2.ParameterType)
                        return false;
                }
            }

            return true;
        }
        /// <summary>
        /// Checks run cheapest first: null, member kind, reference identity, then name. Methods go
        /// on to parameter comparison, while properties, events and other kinds match on kind and
        /// name alone.
        /// </summary>
        public static bool EqualsSignature(this MemberInfo that, MemberInfo declared)
        {
            if (declared == null)
                return false;

            if (that.MemberType != declared.MemberType)
                return false;

            if (that == declared)
                return true;

            if (that.Name != declared.Name)
                return false;

            switch (that.MemberType)
            {
                case MemberTypes.Method:
                case MemberTypes.Constructor:
                    return EqualsSignature((MethodInfo)that, declared as MethodInfo);

                default:
                    return true;
            }
        }

        /// <summary>
        /// Returns the interfaces this type adds beyond those its base class already has. For
        /// Derived : Base, IB where Base : IA and IB : IC, the result is [IB, IC], or just [IB]
        /// when only top-level interfaces are requested.
        /// </summary>
        public static Type[] GetOwnInterfaces (this Type that, bool returnTopLevelInterfacesOnly = false)
        {
            var extinfs = that.GetInterfaces ();
            var baseinfs = that.BaseType?.GetInterfaces () ?? Array.Empty<Type> ();
            var actual = extinfs.Except (baseinfs).ToArray ();

            if (!returnTopLevelInterfacesOnly)
                return actual;
            
            return ReduceToTopLevelInterfaces (actual);
        }

        // If IInterface : ISubInterface , then IInterface, ISubInterface [] is passed through to this function and
        // only IInterface is returned as we filter out ISubInterface from the results.
        public static Type[] ReduceToTopLevelInterfaces (this Type[] interfaces)
        {
            // A null input yields an empty array rather than throwing.
            if (interfaces == null)
                return Array.Empty<Type> ();
            
            var subinterfacesOfInterfaces = interfaces.SelectMany (i => i.GetInterfaces ());
            return interfaces.Except (subinterfacesOfInterfaces).Distinct ().ToArray ();
        }

        /// <summary>
        /// Carries the attribute instance found on the mapped member along with the member itself.
        /// </summary>
        public class MemberToAttributeMapping<TAttribute> : MemberMapping 
            where TAttribute : Attribute
        {
            public TAttribute Attribute;
        }

        public abstract class MemberMapping
        {
            /// <summary>
            /// DeclaredMemberInfo is the member on which the attribute was found. DeclaringType is
            /// the type that was being scanned at the time, either one of the interfaces or the
            /// inspected type itself.
            /// </summary>
            public MemberInfo DeclaredMemberInfo;
            public Type DeclaringType;
    
            /// <summary>
            /// Members declared on classes are returned as they are. For an interface member, this
            /// searches the implementing type's public and non-public instance members of the same
            /// name and kind and returns the first one EqualsSignature accepts, or null if none
            /// does.
            /// </summary>
            public MemberInfo GetImplementation(Type implementingTyp)
            {
                if (!DeclaredMemberInfo.DeclaringType.IsInterface)
                    return DeclaredMemberInfo;
    
                return implementingTyp.GetMember(DeclaredMemberInfo.Name, DeclaredMemberInfo.MemberType, BindingFlags.GetProperty | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.SetProperty)
                    .FirstOrDefault(i => i.EqualsSignature(DeclaredMemberInfo));
            }

            /// <summary>
            /// Produces text such as "IFoo - Bar (Property)", with "Unknown Type" for members of
            /// any other kind.
            /// </summary>
            public override string ToString()
            {
                string memberType = "Unknown Type";
                switch(DeclaredMemberInfo)
                {
                    case MethodInfo _:
                        memberType = "Method";
                        break;

                    case EventInfo _:
                        memberType = "Event";
                        break;

                    case PropertyInfo _:
                        memberType = "Property";
                        break;

                    case FieldInfo _:
                        memberType = "Field";
                        break;
                }
                return DeclaringType.Name + " - " + DeclaredMemberInfo.Name + " (" + memberType + ")";
            }
        }

        /// <summary>
        /// For when we get a custom attribute on a class or interface but we actually want to know the actual
        /// member in the class instead of the metadata on the interface. Useful for finding class implementations
        /// of interface members
        /// </summary>
        public static MemberToAttributeMapping<TAttribute>[] FindMembersWithAttribute<TAttribute>(this Type that, BindingFlags bindingFlags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.GetProperty | BindingFlags.SetProperty) where TAttribute : Attribute
        {
            // Find the target members and their attributes of interest on the target.
            // This is acceptable because we won't be doing it that often, but we need to enumerate the members and their attributes in order to find:
            //      a) The target attribute we wish to map
            //      b) Any duplicate attributes on overridden/sealed members. This is unacceptible as the [RPC] mapping would be incorrect.
            var targetMembersOnMyself =
                that.GetMembers(bindingFlags).Select(m => new { Attribute = m.GetCustomAttribute<TAttribute>(true), MemberInfo = m }).Where(m => m.Attribute != null).ToArray();

            // Wrapped in the same name-and-members shape as the interface entries, so both loops
            // below can build mappings the same way.
            var targetMemberOfInterface =
                new { Type = that, Members = targetMembersOnMyself };

            // GetInterfaces includes interfaces inherited through base classes and other
            // interfaces, so attributes on every interface in the hierarchy are collected.
            var targetMembersOnInterfaces =
                that.GetInterfaces ().Select (t => 
                    new { Type = t, Members = t.GetMembers (bindingFlags).Select (m => new { Attribute = m.GetCustomAttribute<TAttribute>(), MemberInfo = m }).Where (m => m.Attribute != null).ToArray () }).ToArray();


            // The list doubles as the duplicate check: each new mapping is compared against every
            // mapping already added.
            var ret = new List<MemberToAttributeMapping<TAttribute>>();
            // Interfaces must go FIRST so the top-level implementation is what is used where present. Otherwise we end up using whatever the order of the interfaces in the implementing class are.
            foreach (var t in targetMembersOnInterfaces)
            {
                foreach (var members in t.Members)
                {
                    var mapping = new MemberToAttributeMapping<TAttribute>
                    {
                        Attribute = members.Attribute,
                        DeclaredMemberInfo = members.MemberInfo,
                        DeclaringType = t.Type
                    };
                    // Matching uses EqualsSignature, so the same member marked both on two
                    // interfaces, or on an interface and on the class, throws instead of being
                    // mapped twice.
                    var found = ret.FirstOrDefault(r => r.DeclaredMemberInfo.EqualsSignature(mapping.DeclaredMemberInfo));
                    if(found != null)
                        throw new InvalidOperationException("Member '" + found.DeclaredMemberInfo.Name + "' declared in '" + found.DeclaringType.Name + "' already has the attribute " + typeof(TAttribute).Name + " declared in the same member in '" + mapping.DeclaringType.Name + "'.");
                    ret.Add(mapping);
                }
            }

            // This must now go LAST so no overrides occur.
            foreach (var members in targetMemberOfInterface.Members)
            {
                // Class members are compared against the interface mappings already in the list. A
                // class property implementing an interface member that is marked on both throws,
                // so each RPC member has one source of its attribute.
                var mapping = new MemberToAttributeMapping<TAttribute>
                {
                    Attribute = members.Attribute,
                    DeclaredMemberInfo = members.MemberInfo,
                    DeclaringType = targetMemberOfInterface.Type
                };
                var found = ret.FirstOrDefault(r => r.DeclaredMemberInfo.EqualsSignature(mapping.DeclaredMemberInfo));
                if (found != null)
                    throw new InvalidOperationException("Member '" + found.DeclaredMemberInfo.Name + "' declared in '" + found.DeclaringType.Name + "' already has the attribute " + typeof(TAttribute).Name + " declared in the same member in '" + mapping.DeclaringType.Name + "'.");
                ret.Add(mapping);
            }

            // The result lists interface mappings first, in GetInterfaces order, and then the
            // type's own members.
            return ret.ToArray();
        }
    }
}
