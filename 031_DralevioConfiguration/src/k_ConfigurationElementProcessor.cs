/*
 * Maps configuration nodes onto the properties of ordinary objects and back. GetClassProperties
 * reflects once per element type over properties carrying ConfigurationPropertyAttribute and
 * caches the resulting definitions in a lock-guarded static store. Each processor instance keeps
 * its own per-property states and child processors, and creates them lazily on first use. Read
 * walks the child nodes of an element through ReadProperty, which either sets a plain value via
 * ReadValue or hands the node to a child processor via ReadElement, and then applies defaults and
 * required checks. Write emits plain values first and nested elements second, taking each value
 * from the object's getter or, failing that, from the cached state.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Linq;
using System.Reflection;

using Dralevio.Configuration.ReaderWriter;

namespace Dralevio.Configuration
{
    /// <summary>
    /// This class processes a configuration element.
    /// </summary>
    public class k_ConfigurationElementProcessor
    {
        /// <summary>
        /// Mapping between types of configuration elements and their known configuration properties.
        /// </summary>
        private static readonly Dictionary<Type, Dictionary<string, k_ConfigurationProperty>> GlobalPropertiesStore;
        /// <summary>
        /// Object used for locking.
        /// </summary>
        private static readonly object SyncRoot;

        /// <summary>
        /// Keeps track of all configuration properties known to this
        /// element processor.
        /// </summary>
        protected Dictionary<string, k_ConfigurationProperty> mk_Properties;
        /// <summary>
        /// A lookup map for already created element processors.
        /// </summary>
        protected Dictionary<string, k_ConfigurationElementProcessor> mk_PropertyProcessors;
        /// <summary>
        /// A lookup map for already read property values.
        /// </summary>
        protected Dictionary<string, k_PropertyState> mk_PropertyStates;
        /// <summary>
        /// Name of the forwarding property, i.e. the property
        /// to set unknown values to.
        /// </summary>
        protected string ms_ForwardPropertyName;

        /// <summary>
        /// The static store and its lock are created once, before any processor or
        /// GetClassProperties call can touch them.
        /// </summary>
        static k_ConfigurationElementProcessor()
        {
            SyncRoot = new object();
            GlobalPropertiesStore = new Dictionary<Type, Dictionary<string, k_ConfigurationProperty>>();
        }
        /// <summary>
        /// Gets the known configuration properties for the given element type.
        /// </summary>
        /// <param name="ak_ElementType">
        /// The type of the element that this element processor processes.
        /// </param>
        /// <returns>
        /// A <see cref="Dictionary"/> containing a mapping from property names to
        /// property objects.
        /// </returns>
        public static Dictionary<string, k_ConfigurationProperty> GetClassProperties(Type ak_ElementType)
        {
            // Builds one definition for each public property carrying
            // ConfigurationPropertyAttribute and caches the result per type. Later calls return
            // the stored dictionary, and the base processor uses it directly, so changes made
            // through AddProperty, RemoveProperty or SetProperty reach every base processor of
            // that type.
            Dictionary<string, k_ConfigurationProperty> lk_ClassProperties;

            // Only the lookup holds the lock. The reflection below runs outside it, so two threads
            // may build a dictionary for the same type at the same time.
            lock (SyncRoot)
            {
                GlobalPropertiesStore.TryGetValue(ak_ElementType, out lk_ClassProperties);
            }
            if (lk_ClassProperties == null)
            {
                lk_ClassProperties = new Dictionary<string, k_ConfigurationProperty>();

                // Check if the type is aware of the configuration system.
                foreach (PropertyInfo lk_PropertyInfo in ak_ElementType.GetProperties())
                {
                    // Properties without the attribute are ignored, so only decorated properties
                    // can ever be read or written.
                    ConfigurationPropertyAttribute lk_PropertyAttribute = Attribute.GetCustomAttribute(lk_PropertyInfo, typeof(ConfigurationPropertyAttribute)) as ConfigurationPropertyAttribute;

                    if (lk_PropertyAttribute != null)
                    {
                        // A property Port whose attribute is named "port" is stored under "port".
                        // An empty name marks the forwarding property that the constructor picks
                        // up. Two properties resolving to the same name make the Add below throw
                        // an ArgumentException.
                        string ls_PropertyName = lk_PropertyAttribute.Name ?? lk_PropertyInfo.Name;

                        // Get a possible user-defined element processor to use instead of the default one.
                        Type lk_ElementProcessorType = GetConfigurationProcessorType(lk_PropertyInfo.PropertyType, Attribute.GetCustomAttributes(lk_PropertyInfo));

                        // A default and the required flag exclude each other. CheckPropertyStates
                        // tests the default first, so a property with both would receive its
                        // default and never raise the required error.
                        if (lk_PropertyAttribute.DefaultValueDefined && lk_PropertyAttribute.IsRequired)
                        {
                            throw new k_ConfigurationErrorsException("DefaultValue and IsRequired defined for property \"" + lk_PropertyAttribute.Name + "\". You may only define a default value OR IsRequired!");
                        }

                        TypeConverter lk_Converter = null;
                        TypeConverterAttribute lk_Attribute = Attribute.GetCustomAttribute(lk_PropertyInfo, typeof(TypeConverterAttribute)) as TypeConverterAttribute;

                        if (lk_Attribute != null)
                        {
                            // With throwOnError set to true, an unresolvable converter type name
                            // throws as soon as the type is first inspected, not later when a
                            // value is read.
                            Type lk_TypeOfConverter = Type.GetType(lk_Attribute.ConverterTypeName, true);
                            // The converter is created through its parameterless constructor. That
                            // single instance is kept in the cached definition and is used for
                            // every read and write of this property.
                            lk_Converter = Assembly.GetAssembly(lk_TypeOfConverter).CreateInstance(lk_TypeOfConverter.FullName) as TypeConverter;
                        }

                        ConfigurationValidatorBase lk_Validator = null;
                        ConfigurationValidatorAttribute lk_ValidatorAttribute = Attribute.GetCustomAttribute(lk_PropertyInfo, typeof(ConfigurationValidatorAttribute)) as ConfigurationValidatorAttribute;

                        if (lk_ValidatorAttribute != null)
                        {
                            // The validator is taken from the attribute and checked against the
                            // declared property type at once, so an incompatible validator is
                            // reported when the type is first inspected.
                            lk_Validator = lk_ValidatorAttribute.ValidatorInstance;

                            if (!lk_Validator.CanValidate(lk_PropertyInfo.PropertyType))
                            {
                                throw new k_ConfigurationErrorsException(string.Format("Validator for property \"{0}\" can not validate property type \"{1}\".", lk_PropertyAttribute.Name, lk_PropertyInfo.PropertyType));
                            }
                        }

                        // Remember the associated configuration property.
                        lk_ClassProperties.Add(ls_PropertyName,
                            new k_ConfigurationProperty(lk_PropertyInfo.PropertyType,
                                        lk_PropertyAttribute.DefaultValue,
                                        lk_PropertyAttribute.DefaultValueDefined,
                                        lk_PropertyAttribute.IsRequired,
                                        lk_Converter, lk_Validator,
                                        lk_ElementProcessorType,
                                        lk_PropertyInfo.GetSetMethod(),
                                        lk_PropertyInfo.GetGetMethod(),
                                        lk_PropertyInfo.GetCustomAttributes(true)));
                    }
                }

                // The second lock stores the dictionary only if no other thread stored one in the
                // meantime. If one was stored, the stored dictionary stays and this call returns
                // that stored dictionary.
                lock (SyncRoot)
                {
                    if (!GlobalPropertiesStore.TryGetValue(ak_ElementType, out Dictionary<string, k_ConfigurationProperty> lk_Check))
                    {
                        GlobalPropertiesStore.Add(ak_ElementType, lk_ClassProperties);
                    }
                    else
                    {
                        lk_ClassProperties = lk_Check;
                    }
                }
            }

            return lk_ClassProperties;
        }

        /// <summary>
        /// Determines which element processor to use for reading the given property.
        /// </summary>
        /// <param name="ak_PropertyType">
        /// The type of the property.
        /// </param>
        /// <param name="ak_PropertyAttributes">
        /// The list of attributes for the property. (Some of them might also be available in the type.)
        /// </param>
        /// <returns>
        /// A <see cref="Type"/> object representing the element processor for the given type.
        /// </returns>
        public static Type GetConfigurationProcessorType(Type ak_PropertyType, Attribute[] ak_PropertyAttributes)
        {
            // The type's own ConfigurationElementAttribute takes precedence over any property
            // attribute. The property attributes are scanned only when that attribute is absent,
            // and null is returned when neither names a processor.
            Type lk_ElementProcessorType = null;

            // Check if the type itself defines an element processor.
            ConfigurationElementAttribute lk_Attribute = Attribute.GetCustomAttribute(ak_PropertyType, typeof(ConfigurationElementAttribute)) as ConfigurationElementAttribute;

            if (lk_Attribute != null)
            {
                // An attribute without an explicit Type falls back to this base processor, so
                // marking a class is enough to read it as a nested element with its own decorated
                // properties.
                lk_ElementProcessorType = lk_Attribute.Type ?? typeof(k_ConfigurationElementProcessor);
            }

            // If the element processor could not be determined via the type, now check
            // the property attributes.
            if (lk_ElementProcessorType == null && ak_PropertyAttributes != null)
            {
                bool lb_UseProcessor = false;
                Type[] lk_GenericArguments;

                // The first dictionary or list attribute found decides the result; the break below
                // means later ones are never examined.
                foreach (Attribute lk_PropertyAttribute in ak_PropertyAttributes)
                {
                    if (lk_PropertyAttribute.GetType() == typeof(ConfigurationDictionaryAttribute))
                    {
                        // Only exactly Dictionary<,> is accepted; derived classes fail here. For
                        // Dictionary<string, Foo> the result is
                        // k_ConfigurationDictionaryProcessorT<string, Foo>.
                        if (!ak_PropertyType.IsGenericType || (ak_PropertyType.GetGenericTypeDefinition() != typeof(Dictionary<,>)))
                        {
                            throw new k_ConfigurationErrorsException("ConfigurationDictionaryAttribute assigned to invalid property type \"" + ak_PropertyType.ToString() + "\".");
                        }

                        lk_GenericArguments = ak_PropertyType.GetGenericArguments();
                        lk_ElementProcessorType = typeof(k_ConfigurationDictionaryProcessorT<,>).MakeGenericType(lk_GenericArguments);
                        lb_UseProcessor = true;
                    }
                    else if (lk_PropertyAttribute.GetType() == typeof(ConfigurationListAttribute))
                    {
                        // Accepts exactly List<> or any array. Any other type, including other
                        // generic collections, is rejected.
                        if (!ak_PropertyType.IsGenericType || (ak_PropertyType.GetGenericTypeDefinition() != typeof(List<>)))
                        {
                            if (!ak_PropertyType.IsArray)
                            {
                                throw new k_ConfigurationErrorsException("ConfigurationListAttribute assigned to invalid property type \"" + ak_PropertyType.ToString() + "\".");
                            }
                        }

                        // Arrays contribute their element type, so int[] and List<int> both yield
                        // k_ConfigurationListProcessorT<int>. ReadElement later turns the read
                        // list back into an array.
                        if (ak_PropertyType.IsGenericType)
                        {
                            lk_GenericArguments = ak_PropertyType.GetGenericArguments();
                        }
                        else
                        {
                            lk_GenericArguments = new[] { ak_PropertyType.GetElementType() };
                        }
                        lk_ElementProcessorType = typeof(k_ConfigurationListProcessorT<>).MakeGenericType(lk_GenericArguments);
                        lb_UseProcessor = true;
                    }

                    if (lb_UseProcessor)
                    {
                        break;
                    }
                }
            }

            return lk_ElementProcessorType;
        }

        /// <summary>
        /// Constructor for an element processor. If no element type is given
        /// (i.e. if the type is <c>null</c>), no properties will be set up for
        /// the element.
        /// </summary>
        /// <param name="ak_ElementType">
        /// The type of the element that this element processor processes.
        /// </param>
        /// <param name="ak_Attributes">
        /// An array of attributes attached to the element.
        /// </param>
        public k_ConfigurationElementProcessor(Type ak_ElementType, object[] ak_Attributes = null)
        {
            // Check wether the class is properly decorated with attributes.
            mk_Properties = ak_ElementType == null ? new Dictionary<string, k_ConfigurationProperty>() : GetClassProperties(ak_ElementType);

            // The empty property name is the marker for a forwarding target: ReadProperty passes
            // nodes whose names match no other property to that property's processor. Subclasses
            // that change mk_Properties copy it first, because it may be the dictionary shared
            // through GetClassProperties.
            if (mk_Properties.TryGetValue("", out _))
            {
                // An empty property name indicates a default property
                // to which unknown properties shall be forwarded.
                ForwardPropertyName = "";
            }

            // Create lookup maps for previously read values.
            mk_PropertyProcessors = new Dictionary<string, k_ConfigurationElementProcessor>();
            // States and child processors belong to each instance, unlike the property
            // definitions, so two processors for the same type never share values they have read.
            mk_PropertyStates = new Dictionary<string, k_PropertyState>();
        }

        /// <summary>
        /// Gets the state of the given property name.
        /// </summary>
        /// <param name="propertyName">
        /// The name of the property to query.
        /// </param>
        /// <returns>
        /// A <see cref="k_PropertyState"/> object with the state for the given property.
        /// </returns>
        public k_PropertyState this[string propertyName]
        {
            get
            {
                // A cached state is returned unchanged. A known but untouched property gets a new
                // state, plus a child processor when it is an element property. An unknown name
                // yields null.
                if (mk_PropertyStates.TryGetValue(propertyName, out k_PropertyState lk_PropertyState))
                {
                    return lk_PropertyState;
                }

                if (!mk_Properties.TryGetValue(propertyName, out k_ConfigurationProperty lk_Property))
                {
                    return null;
                }

                lk_PropertyState = GetOrCreateState(propertyName, lk_Property);

                return lk_PropertyState;
            }
        }
        /// <summary>
        /// Gets or sets the property name to which unknown properties shall be forwarded.
        /// </summary>
        /// <value>
        /// A <see cref="string"/> containing the name of the forwarding property.
        /// </value>
        /// <remarks>
        /// To remove any forwarding, set the forwarding property name to <c>null</c>.
        /// </remarks>
        public string ForwardPropertyName
        {
            get { return ms_ForwardPropertyName; }
            // Setting null disables forwarding. ReadProperty then reports unknown nodes as not
            // found, and Read skips them.
            set { ms_ForwardPropertyName = value; }
        }
        /// <summary>
        /// Checks whether all properties marked as required have a property value attached to them.
        /// </summary>
        /// <param name="ak_Object">
        /// The object this element processor that is currently processing.
        /// </param>
        protected virtual void CheckPropertyStates(object ak_Object)
        {
            // Called by Read after all child nodes are consumed. A property with a default that
            // was never set receives the default through its setter, which also marks it as set. A
            // required property that was never set raises an error. Example: a property with
            // default 30 and no matching node ends up with 30, while a required property with no
            // node makes the whole Read fail.
            foreach (var lk_NamePropertyPair in mk_Properties)
            {
                if (lk_NamePropertyPair.Value.DefaultValueDefined || lk_NamePropertyPair.Value.IsRequired)
                {
                    k_PropertyState lk_State;

                    if (!mk_PropertyStates.TryGetValue(lk_NamePropertyPair.Key, out lk_State))
                    {
                        lk_State = null;
                    }

                    // IsSet becomes true only after SetPropertyValue has run, so a state that was
                    // created merely to inspect the property still counts as missing.
                    if (lk_NamePropertyPair.Value.DefaultValueDefined && (lk_State == null || !lk_State.IsSet))
                    {
                        lk_State = GetOrCreateState(lk_NamePropertyPair.Key, lk_NamePropertyPair.Value);
                        // The default is also stored in the state, so Write and
                        // RecursivelyCreateProcessors can fall back to it when the object's getter
                        // yields null.
                        lk_State.Object = lk_NamePropertyPair.Value.DefaultValue;
                        SetPropertyValue(ak_Object, lk_State, lk_NamePropertyPair.Value.DefaultValue);
                    }
                    else
                    {
                        if (lk_NamePropertyPair.Value.IsRequired && (lk_State == null || !lk_State.IsSet))
                        {
                            throw new k_ConfigurationErrorsException("Value for property \"" + lk_NamePropertyPair.Key + "\" is required, but missing.");
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Gets or creates an element processor for the property being read.
        /// </summary>
        /// <param name="as_PropertyName">
        /// The name of the property for which a new element processor shall be used or created.
        /// </param>
        /// <param name="ak_Property">
        /// The <see cref="k_ConfigurationProperty"/> object associated with the given property.
        /// </param>
        /// <returns>
        /// The element processor to use for processing the property.
        /// </returns>
        internal virtual k_ConfigurationElementProcessor GetOrCreateProcessor(string as_PropertyName, k_ConfigurationProperty ak_Property)
        {
            // Check if there is an already created element processor for the
            // property.
            if (mk_PropertyProcessors.TryGetValue(as_PropertyName, out k_ConfigurationElementProcessor lk_ElementProcessor))
            {
                // A processor is created once per property name and reused for every later node of
                // that name.
                return lk_ElementProcessor;
            }

            // Create a new element processor object by reflection.
            Assembly lk_TargetAssembly = Assembly.GetAssembly(ak_Property.ConfigurationElementProcessorType);

            if (lk_TargetAssembly == null)
            {
                throw new k_ConfigurationErrorsException("Could not load assembly for class " + ak_Property.ConfigurationElementProcessorType.FullName + " of property " + as_PropertyName + ".");
            }

            // The processor type is constructed with the property type and the property's
            // attributes. Any processor type used here therefore needs a constructor taking a Type
            // and an object array, as this class has.
            object[] lk_Args = { ak_Property.Type, ak_Property.Attributes };
            lk_ElementProcessor = lk_TargetAssembly.CreateInstance(ak_Property.ConfigurationElementProcessorType.FullName, false, BindingFlags.Default, null, lk_Args, null, null) as k_ConfigurationElementProcessor;

            // Remember the created element processor object.
            mk_PropertyProcessors.Add(as_PropertyName, lk_ElementProcessor);

            return lk_ElementProcessor;
        }
        /// <summary>
        /// Gets the state for the given property. If the property is unknown, <c>null</c> is returned.
        /// </summary>
        /// <param name="as_PropertyName">
        /// The name of the property whose state shall be returned.
        /// </param>
        /// <returns>
        /// The state of the property.
        /// </returns>
        protected k_PropertyState GetState(string as_PropertyName)
        {
            // Unlike GetOrCreateState, this never creates anything, so callers use it to probe for
            // values that were already read or set.
            if (!mk_PropertyStates.TryGetValue(as_PropertyName, out k_PropertyState lk_PropertyStates))
            {
                return null;
            }

            return lk_PropertyStates;
        }

        /// <summary>
        /// Gets the state object for the given property name.
        /// </summary>
        /// <param name="as_PropertyName">
        /// The name of the property whose state shall be returned.
        /// </param>
        /// <param name="ak_Property">
        /// The property for which to create a new state if no state exists.
        /// </param>
        /// <returns>
        /// The <see cref="k_PropertyState"/> object.
        /// </returns>
        internal virtual k_PropertyState GetOrCreateState(string as_PropertyName, k_ConfigurationProperty ak_Property)
        {
            // States are keyed by property name, and each state is registered before its child
            // processor is built. Only element properties get a processor, so ElementProcessor
            // stays null for plain values.
            k_PropertyState lk_PropertyState = GetState(as_PropertyName);

            if (lk_PropertyState != null)
            {
                return lk_PropertyState;
            }

            lk_PropertyState = new k_PropertyState();
            lk_PropertyState.Property = ak_Property;

            // Remember the created property data object.
            mk_PropertyStates.Add(as_PropertyName, lk_PropertyState);

            if (!ak_Property.IsConfigurationElement)
            {
                return lk_PropertyState;
            }

            lk_PropertyState.ElementProcessor = GetOrCreateProcessor(as_PropertyName, ak_Property);

            return lk_PropertyState;
        }
        /// <summary>
        /// Gets the value of a property.
        /// </summary>
        /// <param name="ak_Property">
        /// The configuration property to be queried.
        /// </param>
        /// <param name="ak_Object">
        /// The object from which to get the property value.
        /// </param>
        /// <returns>
        /// The value of the property.
        /// </returns>
        protected virtual object GetPropertyValue(k_ConfigurationProperty ak_Property, object ak_Object)
        {
            // A property without a getter yields null instead of an error. Callers treat null as
            // no value and fall back to the cached state.
            if (ak_Property == null)
            {
                throw new ArgumentNullException(nameof(ak_Property));
            }
            if (ak_Property.GetMethod == null)
            {
                return null;
            }

            return ak_Property.GetValue(ak_Object);
        }

        /// <summary>
        /// Reads the contents of an XML node.
        /// </summary>
        /// <param name="ak_Object">
        /// The object for which to read the given element.
        /// </param>
        /// <param name="ak_Reader">
        /// The element reader to use. It must be pointing to the
        /// starting node for the current element.
        /// </param>
        /// <exception cref="ConfigurationErrorsException">
        /// Thrown, when a required property is missing or a validator class
        /// throws an <see cref="ArgumentException"/>.
        /// </exception>
        public virtual void Read(object ak_Object, IConfigurationElementReader ak_Reader)
        {
            // Expects the reader on this element's start node. The first MoveToNext steps to the
            // first child. The loop then handles children until this element's end node; it relies
            // on ReadProperty having moved past each node it handled and skips every node it did
            // not recognize.
            if (ak_Reader == null)
            {
                throw new ArgumentNullException(nameof(ak_Reader));
            }

            // Move to first child.
            ak_Reader.MoveToNext();

            // Loop through all child elements (until the end of this element is reached).
            // Then move over the end of the element we are currently processing (aka ak_Object).
            bool lb_SkipResult = true;
            while (ak_Reader.Type != e_ConfigurationNodeType.EndElement && lb_SkipResult)
            {
                if (!ReadProperty(ak_Object, ak_Reader))
                {
                    // Skip returns false when the input ends before this element's end node. That
                    // ends the loop and raises the error below.
                    lb_SkipResult = ak_Reader.Skip();
                }
            }
            // Defaults and required checks run only after every child has been seen, because a
            // value may appear anywhere among the children. The final MoveToNext then leaves the
            // reader past this element's end node, where the parent's loop continues.
            if (!lb_SkipResult)
            {
                throw new k_ConfigurationErrorsException("Unexpectedly reached end of file!");
            }

            // Check all properties that are marked as required.
            CheckPropertyStates(ak_Object);

            // Move over last element (ak_Object)
            ak_Reader.MoveToNext();
        }
        /// <summary>
        /// Reads the contents of the node pointed to by the given element reader.
        /// </summary>
        /// <param name="ak_Object">
        /// The object for which to read the given element.
        /// </param>
        /// <param name="ak_Reader">
        /// The element reader to use. It must be pointing to the
        /// node of this element.
        /// </param>
        /// <returns>
        /// A value indicating whether the property was found.
        /// </returns>
        /// <exception cref="ConfigurationErrorsException">
        /// Thrown, when a required property is missing or a validator class
        /// throws an <see cref="ArgumentException"/>.
        /// </exception>
        public virtual bool ReadProperty(object ak_Object, IConfigurationElementReader ak_Reader)
        {
            // A node whose name is a known property is read directly. ReadElement builds element
            // properties through the child processor, and ReadValue reads plain ones. In both
            // cases the result is stored in the state and passed through the setter, so in this
            // class a repeated node of the same name overwrites the earlier value.
            if (mk_Properties.TryGetValue(ak_Reader.Name, out k_ConfigurationProperty lk_Property))
            {
                // Get property:
                k_PropertyState lk_PropertyState = GetOrCreateState(ak_Reader.Name, lk_Property);
                object lk_SubObject = null;

                if (lk_Property.IsConfigurationElement)
                {
                    // The child processor, created together with the state, does the nested
                    // reading, and the object it builds replaces the null sub object.
                    lk_SubObject = ReadElement(ak_Reader, lk_Property, lk_PropertyState, lk_SubObject);
                }
                else
                { 
                    ReadValue(ak_Reader, lk_Property, ref lk_SubObject);
                }

                lk_PropertyState.Object = lk_SubObject;
                SetPropertyValue(ak_Object, lk_PropertyState, lk_SubObject);
            }
            else
            {
                // Unknown names go to the forwarding property, provided one is set and defined.
                // When that property is an element with no object yet, an instance of its type is
                // created and assigned first.
                if (ms_ForwardPropertyName != null && mk_Properties.TryGetValue(ms_ForwardPropertyName, out lk_Property))
                {
                    // Check if property was already processed.
                    k_PropertyState lk_PropertyState = GetOrCreateState(ms_ForwardPropertyName, lk_Property);

                    // Unknown attribute or element of known element.
                    // Assign to generic attributes / generic child elements instead.
                    if (lk_PropertyState.Object == null && lk_Property.IsConfigurationElement)
                    {
                        Assembly lk_TargetAssembly = Assembly.GetAssembly(lk_Property.Type);

                        if (lk_TargetAssembly == null)
                        {
                            throw new k_ConfigurationErrorsException("Could not load assembly for class \"" + lk_Property.Type.FullName + "\" of property \"" + ak_Reader.Name + "\".");
                        }

                        // Create the object "containing" the property we are reading. This
                        // is our "ak_Object".
                        object lk_NewObject;
                        try
                        {
                            // CreateInstance by full name uses the parameterless constructor. Any
                            // exception it throws is wrapped in a configuration error naming the
                            // class and the node.
                            lk_NewObject = lk_TargetAssembly.CreateInstance(lk_Property.Type.FullName);
                        }
                        catch (Exception ex)
                        {
                            throw new k_ConfigurationErrorsException("Could not create instance from class \"" + lk_Property.Type.FullName + "\" of property \"" + ak_Reader.Name + "\".", ex);
                        }

                        // The new object is also kept in the state, so every later forwarded node
                        // finds it and is added to the same object.
                        lk_PropertyState.Object = lk_NewObject;
                        SetPropertyValue(ak_Object, lk_PropertyState, lk_NewObject);
                    }

                    // The result is true only when the forwarding processor itself recognizes the
                    // name; otherwise Read skips the node. Forwarding can chain, because that
                    // processor may forward the node in turn.
                    return lk_PropertyState.Object != null && lk_PropertyState.ElementProcessor.ReadProperty(lk_PropertyState.Object, ak_Reader);
                }
                else
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Builds the value of an element property; the incoming ak_SubObject is always null from
        /// ReadProperty and is replaced. A non-array type is instantiated from its own assembly and
        /// filled by the child processor. An array is read into a List of its element type and then
        /// converted: three entries for an int[] property become a List&lt;int&gt; with three
        /// items, and ToArray turns that into an int[] of length 3. The finished object is then
        /// checked by the validator, and an ArgumentException it throws becomes a configuration
        /// error.
        /// </summary>
        private static object ReadElement(IConfigurationElementReader ak_Reader, k_ConfigurationProperty ak_Property, k_PropertyState ak_PropertyState, object ak_SubObject)
        {
            // Get the assembly in which the property is defined.
            Assembly lk_TargetAssembly = Assembly.GetAssembly(ak_Property.Type);

            if (lk_TargetAssembly == null)
            {
                throw new k_ConfigurationErrorsException("Could not load assembly for class \"" + ak_Property.Type.FullName + "\" of property \"" + ak_Reader.Name + "\".");
            }

            // Create the object for the property that we are reading now.
            if (!ak_Property.Type.IsArray)
            {
                // Create new object from type of property.
                ak_SubObject = lk_TargetAssembly.CreateInstance(ak_Property.Type.FullName);

                // Tell the created element to read itself from the XML.
                ak_PropertyState.ElementProcessor.Read(ak_SubObject, ak_Reader);
            }
            else
            {
                // Arrays are read a bit more difficult. Here, the arrays
                // is read as a generic list and then created as an object array
                // from that list.
                Type[] lk_ListType = { ak_Property.Type.GetElementType() };
                // The list processor's SetPropertyValue appends each entry to this list, which is
                // why Read receives a List rather than an array.
                object lk_SubListObject = Activator.CreateInstance(typeof(List<>).MakeGenericType(lk_ListType));
                ak_PropertyState.ElementProcessor.Read(lk_SubListObject, ak_Reader);
                ak_SubObject = lk_SubListObject.GetType().GetMethod("ToArray").Invoke(lk_SubListObject, null);
            }

            // If the done property has a validator, call it with
            // the created object.
            if (ak_Property.Validator != null)
            {
                try
                {
                    ak_Property.Validator.Validate(ak_SubObject);
                }
                catch (ArgumentException ex)
                {
                    throw new k_ConfigurationErrorsException("Validation of property \"" + ak_Reader.Name + "\" failed for value \"" + ak_SubObject.ToString() + "\":\n" + ex.ToString());
                }
            }

            return ak_SubObject;
        }

        /// <summary>
        /// Reads a plain value. Enums and converter-backed properties are read as strings and
        /// converted afterwards; other types are read by the reader directly as the property type.
        /// A node that cannot be read as a value is stepped over and leaves the raw value null.
        /// </summary>
        protected virtual void ReadValue(IConfigurationElementReader ak_Reader, k_ConfigurationProperty ak_Property, ref object ak_Object)
        {
            Type lk_TargetType;

            // The type to ask the reader to read the value as defaults to the property type or...
            if (ak_Property.TypeConverter == null)
            {
                if (ak_Property.Type.IsEnum)
                {
                    lk_TargetType = typeof(string);
                }
                else
                {
                    lk_TargetType = ak_Property.Type;
                }
            }
            else
            {
                // ...if a converter is used, to the string type (since
                // converters work from strings).
                lk_TargetType = typeof(string);
            }

            object lk_OutputVariable = null;
            // TryReadValue fills lk_OutputVariable on success. On failure the node is stepped over
            // so that Read continues past it.
            if (!ak_Reader.TryReadValue(lk_TargetType, ref lk_OutputVariable))
            {
                // Skipping the child node that can't be read as value.
                ak_Reader.MoveToNext();
            }

            // Enum.Parse is case-sensitive here. For an enum Mode { Fast, Slow }, the text "Slow"
            // yields Mode.Slow, while "slow" raises a configuration error. Comma-separated names
            // combine flag values.
            if (ak_Property.TypeConverter == null)
            {
                if (ak_Property.Type.IsEnum)
                {
                    // Process enumeration that was read as a string value.
                    try
                    {
                        ak_Object = Enum.Parse(ak_Property.Type, (string)lk_OutputVariable);
                    }
                    catch
                    {
                        throw new k_ConfigurationErrorsException("Could not convert \"" + lk_OutputVariable?.ToString() + "\" to an element of the enumeration \"" + ak_Property.Type.FullName + "\"");
                    }
                }
                else
                {
                    ak_Object = lk_OutputVariable;
                }
            }
            else
            {
                // A converter is usable only if it accepts strings. Conversion uses the invariant
                // culture, so culture-dependent converters parse the text the same way on every
                // machine.
                if (!ak_Property.TypeConverter.CanConvertFrom(typeof(string)))
                {
                    throw new k_ConfigurationErrorsException("Type converter " + ak_Property.TypeConverter.GetType()?.ToString() + " does not support conversion from string.");
                }
                ak_Object = ak_Property.TypeConverter.ConvertFromInvariantString((string)lk_OutputVariable);
            }

            // Check if the last defined element had a validator.
            // If yes, validate value.
            if (ak_Property.Validator != null)
            {
                // Validation runs on the final value, after enum parsing or type conversion. An
                // ArgumentException from the validator is turned into a configuration error naming
                // the node.
                try
                {
                    ak_Property.Validator.Validate(ak_Object);
                }
                catch (ArgumentException ex)
                {
                    throw new k_ConfigurationErrorsException("Validation of property \"" + ak_Reader.Name + "\" failed for value \"" + ak_Object.ToString() + "\":\n" + ex.ToString());
                }
            }
        }

        /// <summary>
        /// Walks the element properties and ensures a state and a child processor exist for each
        /// one whose value is known, either through the object's getter or through a cached state.
        /// It then recurses into that child processor. Properties that are null in both places get
        /// no processor.
        /// </summary>
        public void RecursivelyCreateProcessors(object ak_Object)
        {
            foreach (var lk_Property in mk_Properties)
            {
                if (lk_Property.Value.IsConfigurationElement)
                {
                    object lk_SubObject = null;

                    // First try to get the property value of the element...
                    if (ak_Object != null)
                    {
                        lk_SubObject = GetPropertyValue(lk_Property.Value, ak_Object);
                    }
                    if (lk_SubObject == null)
                    {
                        // ...if that didn't succeed for some reason, 
                        // check if we know the object.
                        k_PropertyState lk_PropertyState = GetState(lk_Property.Key);
                        if (lk_PropertyState != null)
                        {
                            lk_SubObject = lk_PropertyState.Object;
                        }
                    }

                    if (lk_SubObject != null)
                    {
                        // States are created here only for values that exist, and each child
                        // processor repeats the walk for its own element properties.
                        k_PropertyState lk_CreatedPropertyState = GetOrCreateState(lk_Property.Key, lk_Property.Value);
                        lk_CreatedPropertyState.ElementProcessor.RecursivelyCreateProcessors(lk_SubObject);
                    }
                }
            }
        }

        /// <summary>
        /// Assigns through the setter recorded for the property and marks the state as set, which
        /// is the flag CheckPropertyStates examines. A null target fails before the setter is
        /// invoked.
        /// </summary>
        internal virtual void SetPropertyValue(object targetObject, k_PropertyState ak_PropertyState, object ak_PropertyValue)
        {
            if (targetObject == null)
            {
                throw new ArgumentNullException(nameof(targetObject));
            }

            object[] lk_Args = { ak_PropertyValue };
            ak_PropertyState.Property.SetMethod.Invoke(targetObject, lk_Args);

            ak_PropertyState.IsSet = true;
        }
        /// <summary>
        /// Looks only at this processor's definitions, including any added through AddProperty or
        /// SetProperty.
        /// </summary>
        public bool TryGetProperty(string as_Name, out k_ConfigurationProperty ak_ConfigurationProperty)
        {
            return mk_Properties.TryGetValue(as_Name, out ak_ConfigurationProperty);
        }
        /// <summary>
        /// Adds a definition at run time. A name that is already present raises a configuration
        /// error in place of the dictionary's ArgumentException. For a base processor built from a
        /// type, this changes the dictionary shared through GetClassProperties.
        /// </summary>
        public void AddProperty(string as_Name, k_ConfigurationProperty ak_ConfigurationProperty)
        {
            try
            {
                mk_Properties.Add(as_Name, ak_ConfigurationProperty);
            }
            catch (ArgumentException)
            {
                throw new k_ConfigurationErrorsException("Could not create configuration property for key \"" + as_Name + "\" of type \"" + ak_ConfigurationProperty.Type?.ToString() + "\"");
            }
        }
        /// <summary>
        /// Removes the configuration property with the given key and
        /// all cached property values (if existent).
        /// </summary>
        /// <param name="as_Name">
        /// The name of the property to remove.
        /// </param>
        /// <returns>
        /// <c>true</c> if the property was removed or <c>false</c> if
        /// no property with that name exists.
        /// </returns>
        public bool RemoveProperty(string as_Name)
        {
            // The cached state is removed with the definition, so a later read of the same name
            // starts without a stored value.
            mk_PropertyStates.Remove(as_Name);
            return mk_Properties.Remove(as_Name);
        }
        /// <summary>
        /// Replaces the property definition with the given one,
        /// the existing state is left untouched.
        /// </summary>
        /// <param name="as_Name">
        /// The name of the property to replace.
        /// </param>
        /// <param name="ak_ConfigurationProperty">
        /// The new property definition.
        /// </param>
        public void SetProperty(string as_Name, k_ConfigurationProperty ak_ConfigurationProperty)
        {
            // The indexer assignment adds the name when it is missing and replaces the definition
            // otherwise. An existing state keeps its Property reference to the previous
            // definition.
            mk_Properties[as_Name] = ak_ConfigurationProperty;
        }
        /// <summary>
        /// Replaces the property definition with the given one and sets the
        /// state of that property to the given value.
        /// </summary>
        /// <param name="as_Name">
        /// The name of the property to replace.
        /// </param>
        /// <param name="ak_ConfigurationProperty">
        /// The new property definition.
        /// </param>
        /// <param name="ak_Object">
        /// The value of the property.
        /// </param>
        public void SetProperty(string as_Name, k_ConfigurationProperty ak_ConfigurationProperty, object ak_Object)
        {
            // When a state already exists, GetOrCreateState returns it unchanged, so only its
            // Object is replaced and its Property still points to the previous definition. The
            // value is not pushed to any object, and IsSet stays as it was.
            mk_Properties[as_Name] = ak_ConfigurationProperty;
            // Update the cached value for that property.
            GetOrCreateState(as_Name, ak_ConfigurationProperty).Object = ak_Object;
        }

        /// <summary>
        /// Writes the contents of an object to a XML writer.
        /// </summary>
        /// <param name="ak_Object">
        /// The object to write.
        /// </param>
        /// <param name="ak_Writer">
        /// The XML writer to whom to write the object to.
        /// </param>
        /// <exception cref="ConfigurationErrorsException">
        /// Thrown, when a validator class throws an <see cref="ArgumentException"/>.
        /// </exception>
        public virtual void Write(object ak_Object, IConfigurationElementWriter ak_Writer)
        {
            // Writes in two passes over the definitions: first every plain value, then every
            // nested element. All plain values of an element therefore precede its child elements
            // in the output, whatever the declaration order.
            if (ak_Writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            foreach (var lk_PropertyPair in mk_Properties)
            {
                // Find all attributes of the currently handled element.
                // The values are stored as separate properties on the
                // current handled object. Therefore we need to iterate
                // through all known separate elements for the object.
                if (!lk_PropertyPair.Value.IsConfigurationElement)
                {
                    object lk_Val = null;

                    // First try to get the property value of the element...
                    if (ak_Object != null)
                    {
                        // The getter takes precedence; the cached state is consulted only when the
                        // getter yields null or is missing. A value that is null in both places is
                        // not written at all, so unset optional properties leave no trace in the
                        // output.
                        lk_Val = GetPropertyValue(lk_PropertyPair.Value, ak_Object);
                    }
                    if (lk_Val == null)
                    {
                        // ...if that didn't succeed for some reason, 
                        // check if we know the object.
                        k_PropertyState lk_State = GetState(lk_PropertyPair.Key);
                        if (lk_State != null)
                        {
                            lk_Val = lk_State.Object;
                        }
                    }

                    if (lk_Val != null)
                    {
                        WriteValue(ak_Writer, lk_PropertyPair.Key, lk_PropertyPair.Value, lk_Val);
                    }
                }
            }

            foreach (var lk_PropertyPair in mk_Properties)
            {
                // Write all child elements.
                if (lk_PropertyPair.Value.IsConfigurationElement)
                {
                    // Write the child element using its element processor.
                    object lk_Val = null;

                    // First try to get the property value of the element...
                    if (ak_Object != null)
                    {
                        lk_Val = GetPropertyValue(lk_PropertyPair.Value, ak_Object);
                    }
                    if (lk_Val == null)
                    {
                        // ...if that didn't succeed for some reason, 
                        // check if we know the object.
                        k_PropertyState lk_State = GetState(lk_PropertyPair.Key);

                        if (lk_State != null)
                        {
                            lk_Val = lk_State.Object;
                        }
                    }

                    if (lk_Val != null)
                    {
                        // Creating the state here also creates the child processor that writes the
                        // nested object.
                        k_PropertyState lk_CreatedState = GetOrCreateState(lk_PropertyPair.Key, lk_PropertyPair.Value);

                        // The validator checks the nested object before any of it is written, so a
                        // failing validator leaves no partly written element behind.
                        if (lk_CreatedState.Property.Validator != null)
                        {
                            try
                            {
                                lk_CreatedState.Property.Validator.Validate(lk_Val);
                            }
                            catch (ArgumentException ex)
                            {
                                throw new k_ConfigurationErrorsException("Validation of property \"" + lk_PropertyPair.Key + "\" failed for value \"" + lk_Val.ToString() + "\":\n" + ex.ToString());
                            }
                        }

                        // An empty name belongs to the forwarding property. Its contents are
                        // written directly into the current element without a wrapping element,
                        // matching how ReadProperty forwards unknown nodes into it.
                        if (!string.IsNullOrEmpty(lk_PropertyPair.Key))
                        {
                            ak_Writer.WriteStartElement(lk_PropertyPair.Key);
                        }
                        // The child processor writes the nested object's own values and children
                        // inside the wrapper opened above.
                        lk_CreatedState.ElementProcessor.Write(lk_Val, ak_Writer);
                        if (!string.IsNullOrEmpty(lk_PropertyPair.Key))
                        {
                            ak_Writer.WriteEndElement();
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Writes the contents of an object to a XML writer.
        /// </summary>
        /// <param name="ak_Writer">
        /// The XML writer to whom to write the object to.
        /// </param>
        /// <param name="as_Name">
        /// The name of the property.
        /// </param>
        /// <param name="ak_Property">
        /// A <see cref="k_ConfigurationProperty"/> object containing the
        /// configuraton property definition.
        /// </param>
        /// <param name="ak_Object">
        /// The object to write.
        /// </param>
        /// <exception cref="ConfigurationErrorsException">
        /// Thrown, when a validator class throws an <see cref="ArgumentException"/>.
        /// </exception>
        protected virtual void WriteValue(IConfigurationElementWriter ak_Writer, string as_Name, k_ConfigurationProperty ak_Property, object ak_Object)
        {
            // Validates first, then prepares what the writer receives: enums become their name
            // strings, converter-backed values become invariant-culture strings, and other values
            // pass through unchanged. A converter that cannot produce strings raises a
            // configuration error.
            object lk_Value;

            if (ak_Property.Validator != null)
            {
                try
                {
                    ak_Property.Validator.Validate(ak_Object);
                }
                catch (ArgumentException ex)
                {
                    throw new k_ConfigurationErrorsException("Validation of property \"" + as_Name + "\" failed for value \"" + ak_Object.ToString() + "\":\n" + ex.ToString());
                }
            }

            if (ak_Property.TypeConverter == null)
            {
                // When writing enumeration values, first convert them back to strings, because
                // converting an Enum type to String does not work with the invariant culture converter.
                if (ak_Object is Enum)
                {
                    // Flag combinations produce comma-separated names such as "Read, Write", which
                    // Enum.Parse in ReadValue accepts when reading back.
                    ak_Object = ak_Object.ToString();
                }

                lk_Value = ak_Object;
            }
            else
            {
                if (!ak_Property.TypeConverter.CanConvertTo(typeof(string)))
                {
                    throw new k_ConfigurationErrorsException("Type converter " + ak_Property.TypeConverter.GetType()?.ToString() + " does not support conversion to string.");
                }

                lk_Value = ak_Property.TypeConverter.ConvertToInvariantString(ak_Object);
            }

            // WriteElement receives the name together with the prepared value. The list processor
            // passes an empty name here for entries that are plain values.
            ak_Writer.WriteElement(as_Name, lk_Value);
        }
    }
}
