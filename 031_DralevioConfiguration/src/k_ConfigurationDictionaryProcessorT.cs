/*
 * Reads and writes a Dictionary<TKey, TValue> property as a sequence of child elements, one per
 * entry. The constructor takes the element, key and value names from the property's
 * ConfigurationDictionaryAttribute and registers the element name as a property of type
 * k_ConfigurationDictionaryEntryT, whose processor holds a key and a value property. When an entry
 * has been read, SetPropertyValue moves it from the entry object into the dictionary; Write goes
 * the other way, wrapping each pair in an entry and handing it to the entry processor inside its
 * own element. Property states and entry processors are created anew on each request rather than
 * cached.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Dralevio.Configuration.ReaderWriter;

namespace Dralevio.Configuration
{
    public class k_ConfigurationDictionaryProcessorT<TKey, TValue> : k_ConfigurationElementProcessor
    {
        #region Members

        /// <summary>
        /// SetPropertyValue compares against this object by reference.
        /// </summary>
        protected readonly k_ConfigurationProperty mk_EntryProperty;
        /// <summary>
        /// Processor holding the key and value properties that Write uses for every entry; it is
        /// also stored in mk_PropertyProcessors under the element name.
        /// </summary>
        protected readonly k_ConfigurationElementProcessor mk_EntryProcessor;

        protected readonly string ms_ElementName;
        protected readonly string ms_KeyName;
        protected readonly string ms_ValueName;

        #endregion

        #region Constructor

        /// <summary>
        /// Throws k_ConfigurationErrorsException if none of the given attributes is a
        /// ConfigurationDictionaryAttribute; only the first such attribute is used.
        /// </summary>
        public k_ConfigurationDictionaryProcessorT(Type ak_ElementType, object[] ak_Attributes) :
            base(ak_ElementType, ak_Attributes)
        {
            // Works on a copy of the table the base constructor left in mk_Properties, so changes
            // made through mk_Properties afterwards affect only this copy.
            mk_Properties =
                new Dictionary<string, k_ConfigurationProperty>(mk_Properties);

            ConfigurationDictionaryAttribute lk_ConfigurationDictionaryAttribute = null;
            foreach (object lk_Attribute in ak_Attributes)
            {
                if (lk_Attribute is ConfigurationDictionaryAttribute)
                {
                    lk_ConfigurationDictionaryAttribute = lk_Attribute as ConfigurationDictionaryAttribute;
                    break;
                }
            }

            if (null == lk_ConfigurationDictionaryAttribute)
            {
                throw new k_ConfigurationErrorsException("ConfigurationDictionary attribute missing on property of type " + GetType()+".");
            }

            ms_ElementName = lk_ConfigurationDictionaryAttribute.ElementName;
            ms_KeyName = lk_ConfigurationDictionaryAttribute.KeyName;
            ms_ValueName = lk_ConfigurationDictionaryAttribute.ValueName;

            // Only Type and processor type are set on the entry property; entries reach the
            // dictionary through the SetPropertyValue override rather than a setter.
            k_ConfigurationProperty lk_EntryProperty = new k_ConfigurationProperty();
            lk_EntryProperty.Type = typeof(k_ConfigurationDictionaryEntryT<TKey, TValue>);
            lk_EntryProperty.ConfigurationElementProcessorType =
                typeof(k_ConfigurationElementProcessor);
            mk_EntryProperty = lk_EntryProperty;

            AddProperty(ms_ElementName, lk_EntryProperty);

            mk_EntryProcessor = new k_ConfigurationElementProcessor(null, null);
            // The value name doubles as the forward property name; with the two-argument attribute
            // both are string.Empty.
            mk_EntryProcessor.ForwardPropertyName = ms_ValueName;
            mk_PropertyProcessors.Add(ms_ElementName, mk_EntryProcessor);

            k_ConfigurationProperty lk_KeyProperty = new k_ConfigurationProperty();
            lk_KeyProperty.Type = typeof(TKey);
            // Key and Value accessors are found by name on k_ConfigurationDictionaryEntryT, so the
            // entry's members are read and set through reflection.
            lk_KeyProperty.GetMethod =
                typeof(k_ConfigurationDictionaryEntryT<TKey, TValue>).
                    GetProperty(@"Key")?.
                    GetGetMethod();
            lk_KeyProperty.SetMethod =
                typeof(k_ConfigurationDictionaryEntryT<TKey, TValue>).
                    GetProperty("Key")?.
                    GetSetMethod();
            // Key and value each get the processor type GetConfigurationProcessorType picks for
            // their own type.
            lk_KeyProperty.ConfigurationElementProcessorType =
                GetConfigurationProcessorType(typeof(TKey), null);
            mk_EntryProcessor.AddProperty(ms_KeyName, lk_KeyProperty);

            k_ConfigurationProperty lk_ValueProperty = new k_ConfigurationProperty();
            lk_ValueProperty.Type = typeof(TValue);
            lk_ValueProperty.GetMethod =
                typeof(k_ConfigurationDictionaryEntryT<TKey, TValue>).
                    GetProperty("Value")?.
                    GetGetMethod();
            lk_ValueProperty.SetMethod =
                typeof(k_ConfigurationDictionaryEntryT<TKey, TValue>).
                    GetProperty("Value")?.
                    GetSetMethod();
            lk_ValueProperty.ConfigurationElementProcessorType =
                GetConfigurationProcessorType( typeof(TValue), null );
            mk_EntryProcessor.AddProperty(ms_ValueName, lk_ValueProperty);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Ignores both arguments and builds a fresh entry processor on each call, with the same
        /// key and value properties and forward name as mk_EntryProcessor, so no two entries share
        /// one processor.
        /// </summary>
        internal override k_ConfigurationElementProcessor GetOrCreateProcessor(
            string as_PropertyName,
            k_ConfigurationProperty ak_Property)
        {

            k_ConfigurationElementProcessor lk_EntryConfigElementProc = new k_ConfigurationElementProcessor(null, null);
            lk_EntryConfigElementProc.ForwardPropertyName = ms_ValueName;

            k_ConfigurationProperty lk_KeyProperty = new k_ConfigurationProperty();
            lk_KeyProperty.Type = typeof(TKey);
            lk_KeyProperty.GetMethod =
                typeof(k_ConfigurationDictionaryEntryT<TKey, TValue>).
                    GetProperty(@"Key")?.
                    GetGetMethod();
            lk_KeyProperty.SetMethod =
                typeof(k_ConfigurationDictionaryEntryT<TKey, TValue>).
                    GetProperty("Key")?.
                    GetSetMethod();
            lk_KeyProperty.ConfigurationElementProcessorType =
                GetConfigurationProcessorType(typeof(TKey), null);
            lk_EntryConfigElementProc.AddProperty(ms_KeyName, lk_KeyProperty);

            k_ConfigurationProperty lk_ValueProperty = new k_ConfigurationProperty();
            lk_ValueProperty.Type = typeof(TValue);
            lk_ValueProperty.GetMethod =
                typeof(k_ConfigurationDictionaryEntryT<TKey, TValue>).
                    GetProperty("Value")?.
                    GetGetMethod();
            lk_ValueProperty.SetMethod =
                typeof(k_ConfigurationDictionaryEntryT<TKey, TValue>).
                    GetProperty("Value")?.
                    GetSetMethod();
            lk_ValueProperty.ConfigurationElementProcessorType =
                GetConfigurationProcessorType(typeof(TValue), null);
            lk_EntryConfigElementProc.AddProperty(ms_ValueName, lk_ValueProperty);

            return lk_EntryConfigElementProc;
        }

        /// <summary>
        /// Returns a new state on each call, holding only the property; a processor is attached
        /// only when the property is a configuration element.
        /// </summary>
        internal override k_PropertyState GetOrCreateState(
            string as_PropertyName,
            k_ConfigurationProperty ak_Property )
        {
            k_PropertyState lk_PropertyState = new k_PropertyState();
            lk_PropertyState.Property = ak_Property;
            if( !ak_Property.IsConfigurationElement )
            {
                return lk_PropertyState;
            }

            lk_PropertyState.ElementProcessor =
                GetOrCreateProcessor(as_PropertyName, ak_Property);

            return lk_PropertyState;
        }

        /// <summary>
        /// Adds a read entry to the target dictionary, which must be a Dictionary&lt;TKey,
        /// TValue&gt; or ArgumentException is thrown. Example: after entries with keys "a" and "b"
        /// are added, a third entry with key "a" throws k_ConfigurationErrorsException, so keys
        /// within one dictionary must be unique.
        /// </summary>
        internal override void SetPropertyValue(
            object targetObject,
            k_PropertyState ak_PropertyState,
            object ak_PropertyValue)
        {
            if (targetObject == null)
            {
                throw new ArgumentNullException("targetObject");
            }

            if( !ReferenceEquals(ak_PropertyState.Property, mk_EntryProperty) &&
                !(ak_PropertyValue is k_ConfigurationDictionaryEntryT<TKey, TValue>) )
            {
                throw new k_ConfigurationErrorsException(
                    "Unexpected value " + ak_PropertyValue + " of type " +
                    ak_PropertyValue.GetType()+" in configuration dictionary.");
            }

            k_ConfigurationDictionaryEntryT<TKey, TValue> lk_Entry =
                ak_PropertyValue as k_ConfigurationDictionaryEntryT<TKey, TValue>;

            Dictionary<TKey, TValue> lk_DictionaryObject = targetObject as Dictionary<TKey, TValue>;

            if (!(targetObject is Dictionary<TKey, TValue>))
            {
                throw new ArgumentException("Dictionary expected", "targetObject");
            }

            // For a reference-type TKey, a null key makes ContainsKey throw ArgumentNullException.
            if (lk_DictionaryObject.ContainsKey(lk_Entry.Key))
            {
                throw new k_ConfigurationErrorsException(
                    string.Format(
                        "Not unique key {0} in configuration dictionary found.",
                        lk_Entry.Key));
            }

            lk_DictionaryObject.Add(lk_Entry.Key, lk_Entry.Value);
        }

        /// <summary>
        /// Writes each pair as an element named ms_ElementName whose content mk_EntryProcessor
        /// writes from a temporary entry; pairs come in the dictionary's enumeration order, and an
        /// empty dictionary writes nothing.
        /// </summary>
        public override void Write(
            object targetObject,
            IConfigurationElementWriter ak_Writer)
        {
            if (targetObject == null)
            {
                throw new ArgumentNullException("targetObject");
            }

            foreach (KeyValuePair<TKey, TValue> lk_Value in
                targetObject as Dictionary<TKey, TValue>)
            {
                ak_Writer.WriteStartElement(ms_ElementName);

                k_ConfigurationDictionaryEntryT<TKey, TValue> lk_ConfigurationDictionaryEntry =
                    new k_ConfigurationDictionaryEntryT<TKey, TValue>();
                lk_ConfigurationDictionaryEntry.Key = lk_Value.Key;
                lk_ConfigurationDictionaryEntry.Value = lk_Value.Value;

                mk_EntryProcessor.Write(lk_ConfigurationDictionaryEntry, ak_Writer);

                ak_Writer.WriteEndElement();
            }
        }

        #endregion
    }
}
