/*
 * Keeps a tree of configuration elements addressed by slash-separated symbol paths such as
 * "Db/Conn", and moves element objects between that tree and the readers and writer of an
 * IConfigurationSource. GetState resolves a path from this configuration's own property states
 * down through each state's ElementProcessor, and new declarations are attached to the processor
 * of the parent path, so a parent must be declared before its children. Source must be set before
 * any read or write. Values handed to the configuration itself through SetPropertyValue are kept
 * in a dictionary keyed by property.
 */
using System;
using System.Collections.Generic;

namespace Dralevio.Configuration
{
	/// <summary>
    /// This class represents a central configuration object.
	/// </summary>
    public class k_Configuration : k_ConfigurationElementProcessor, IConfiguration
	{
		#region Members

        private IConfigurationSource mk_Source;
        /// <summary>
        /// Filled only by the SetPropertyValue override below; ClearData replaces it with an empty
        /// dictionary.
        /// </summary>
        private Dictionary<k_ConfigurationProperty, object> mk_Values;

		#endregion

		#region Constructor & Destructor

		/// <summary>
		/// The configuration's constructor.
		/// </summary>
		public k_Configuration() : base(null, null)
		{
            mk_Values = new Dictionary<k_ConfigurationProperty, object>();
		}

		#endregion

		#region Methods

        /// <summary>
        /// Reads the element at the path from every reader that opens and finds the path, all into
        /// the same object, and returns that object.
        /// </summary>
        private object ReadElement(string as_SymbPath)
        {
            k_PropertyState lk_PropertyState = GetState(as_SymbPath);
            if (lk_PropertyState == null)
            {
                throw new ArgumentException("Unknown symbol path.");
            }

            // Each read has a processor of its own: one kept from an earlier read would add that read's
            // entries of an unnamed dictionary or list to the element again.
            lk_PropertyState.ElementProcessor = new k_ConfigurationElementProcessor(
                lk_PropertyState.Property.Type,
                lk_PropertyState.Property.Attributes);

            // Created only when no object is bound yet, so an instance already bound, as by
            // AddElement or SetElement, is read into rather than replaced; CreateInstance needs a
            // public parameterless constructor.
            if (lk_PropertyState.Object == null)
            {
                lk_PropertyState.Object = Activator.CreateInstance(lk_PropertyState.Property.Type);

                string ls_BasePath = GetBasePath(as_SymbPath);
                // A nested element is also set on its parent object through the parent's
                // processor; a top-level one stays only in its state.
                if (ls_BasePath.Length > 0)
                {
                    k_PropertyState lk_BasePropertyState = GetState(ls_BasePath);
                    lk_BasePropertyState.ElementProcessor.SetPropertyValue(
                        lk_BasePropertyState.Object,
                        lk_PropertyState,
                        lk_PropertyState.Object);
                }
            }

            // An exception from a required reader leaves the loop before PostRead.
            Source.PreRead();
            foreach (k_ReaderInfo lk_ReaderInfo in Source.ReaderInfos)
            {
                try
                {
                    // A reader that fails to open is still closed; the failure is rethrown only
                    // when the reader is Required, otherwise the reader is skipped.
                    lk_ReaderInfo.Reader.Open();
                }
                catch (Exception ex)
                {
                    lk_ReaderInfo.Reader.Close();
                    if (lk_ReaderInfo.Required)
                    {
                        throw ex;
                    }
                    continue;
                }

                try
                {
                    // A false MoveTo means this reader holds nothing at the path and leaves the
                    // object as it is.
                    if (lk_ReaderInfo.Reader.MoveTo(as_SymbPath))
                    {
                        lk_PropertyState.ElementProcessor.Read(lk_PropertyState.Object, lk_ReaderInfo.Reader);
                    }
                }
                finally
                {
                    lk_ReaderInfo.Reader.Close();
                }
            }
            Source.PostRead();

            return lk_PropertyState.Object;
        }

        #endregion

        #region IConfiguration Members

        public IConfigurationSource Source
        {
            get { return mk_Source; }
            set { mk_Source = value; }
        }

        /// <summary>
        /// Declares the path with the element's runtime type and binds the instance, so a later
        /// GetElement&lt;T&gt; of that same type reads into it.
        /// </summary>
        public void AddElement(string as_SymbPath, object ak_Element)
        {
            AddElementDeclaration(as_SymbPath, ak_Element.GetType());
            GetState(as_SymbPath).Object = ak_Element;
        }

        /// <summary>
        /// Adds or replaces the property named by the last segment on the parent's processor;
        /// GetBaseProcessor throws if the parent is undeclared. Example: "Db/Conn" of type X looks
        /// up "Conn" under "Db"; if it already has type X nothing changes, otherwise a new property
        /// with X and the processor type from GetConfigurationProcessorType replaces it.
        /// </summary>
        public void AddElementDeclaration(string as_SymbPath, Type ak_ElementType)
        {
            k_ConfigurationElementProcessor lk_Processor = GetBaseProcessor(as_SymbPath);

            int li_Index = as_SymbPath.LastIndexOf('/');
            string ls_PropertyName = li_Index != -1 ? as_SymbPath.Substring(li_Index + 1) : as_SymbPath;

            k_ConfigurationProperty lk_Prop;
            if (lk_Processor.TryGetProperty(ls_PropertyName, out lk_Prop))
            {
                if (lk_Prop.Type == ak_ElementType)
                {
                    return;
                }
            }

            Type lk_PropertyType = GetConfigurationProcessorType(ak_ElementType, null);
            lk_Prop = new k_ConfigurationProperty(
                ak_ElementType,
                null,
                false,
                false,
                null,
                null,
                lk_PropertyType,
                null,
                null,
                null);
            lk_Processor.SetProperty(ls_PropertyName, lk_Prop);
        }

        /// <summary>
        /// Redeclaring with the same type is a no-op; the as cast returns null if the read object
        /// is not a T.
        /// </summary>
        public T GetElement<T>(string as_SymbPath) where T : class
        {
            AddElementDeclaration(as_SymbPath, typeof(T));
            return ReadElement(as_SymbPath) as T;
        }

        #endregion

        #region IConfiguration Members


        /// <summary>
        /// Drops only the stored values; declarations and objects held in property states stay.
        /// </summary>
        public void ClearData()
        {
            mk_Values = new Dictionary<k_ConfigurationProperty, object>();
        }
        /// <summary>
        /// Reads the whole tree by passing the configuration itself to the inherited Read for each
        /// reader, with the same open and Required handling as ReadElement.
        /// </summary>
        public void Read()
        {
            Source.PreRead();
            foreach (k_ReaderInfo lk_ReaderInfo in Source.ReaderInfos)
            {
                try
                {
                    lk_ReaderInfo.Reader.Open();
                }
                catch (Exception ex)
                {
                    lk_ReaderInfo.Reader.Close();
                    if (lk_ReaderInfo.Required)
                    {
                        throw ex;
                    }
                    continue;
                }

                try 
                {
                    Read(this, lk_ReaderInfo.Reader);
                }
                finally
                {
                    lk_ReaderInfo.Reader.Close();
                }
            }
            Source.PostRead();
        }

        /// <summary>
        /// For a single-segment path this configuration itself is the parent processor.
        /// </summary>
        private k_ConfigurationElementProcessor GetBaseProcessor(string as_SymbPath)
        {
            k_ConfigurationElementProcessor lk_Processor = this;
            string ls_BasePath = GetBasePath(as_SymbPath);
            if (ls_BasePath.Length > 0)
            {
                k_PropertyState lk_PropState = GetState(ls_BasePath);
                if (lk_PropState == null)
                {
                    throw new ArgumentException("Invalid base path \"" + ls_BasePath + "\"");
                }
                lk_Processor = lk_PropState.ElementProcessor;
            }
            return lk_Processor;
        }

        /// <summary>
        /// Cuts at the last slash: "Db/Conn/Timeout" gives "Db/Conn", and "Db" gives the empty
        /// string that callers take as the top level.
        /// </summary>
        private string GetBasePath(string as_SymbPath)
        {
            if (null == as_SymbPath)
            {
                throw new ArgumentNullException("as_SymbPath");
            }

            int li_Index = as_SymbPath.LastIndexOf('/');

            if (-1 == li_Index)
            {
                return string.Empty;
            }
            else
            {
                return as_SymbPath.Substring(0, li_Index);
            }
        }

        private object GetElement(string as_SymbPath)
        {
            k_PropertyState lk_PropState = GetState(as_SymbPath);
            if (null == lk_PropState)
            {
                return null;
            }
            return lk_PropState.Object;
        }

        /// <summary>
        /// The first segment comes from this configuration's indexer and each later one from the
        /// previous state's ElementProcessor; the first miss returns null. Example: "Db/Conn"
        /// resolves this["Db"], then its ElementProcessor["Conn"].
        /// </summary>
        private k_PropertyState GetState(string as_SymbPath)
        {
            if (null == as_SymbPath)
            {
                throw new ArgumentNullException("as_SymbPath");
            }

            string[] lk_SymbPath = as_SymbPath.Split('/');

            k_PropertyState lk_PropState = null;
            foreach (string ls_SymbPart in lk_SymbPath)
            {
                if (null == lk_PropState)
                {
                    lk_PropState = this[ls_SymbPart];
                }
                else
                {
                    lk_PropState = lk_PropState.ElementProcessor[ls_SymbPart];
                }

                if (null == lk_PropState)
                {
                    return null;
                }
            }

            return lk_PropState;
        }

        /// <summary>
        /// Only the stored values are cleared before reading again, not the declarations or element
        /// objects.
        /// </summary>
        public void Reload()
        {
            ClearData();
            Read();
        }

        public void RemoveElement(string as_SymbPath)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public void RemoveElementDeclaration(string as_SymbPath)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// The path must already be declared and the element's runtime type must equal the declared
        /// type exactly, so a subclass instance is rejected; the state then gets the instance and a
        /// new processor built for it.
        /// </summary>
        public void SetElement(string as_SymbPath, object ak_Element)
        {
            k_PropertyState lk_PropertyState = GetState(as_SymbPath);
            if (null == lk_PropertyState)
            {
                throw new Exception("Element not found: " + as_SymbPath);
            }

            // Check type
            if (ak_Element.GetType() != lk_PropertyState.Property.Type)
            {
                throw new ArgumentException(
                    "Element has invalid type: \"" + lk_PropertyState.Property.Type.ToString() +
                    "\" expected, but \"" + ak_Element.GetType()?.ToString() + "\" found.");
            }

            // Set element values in the "configuration"
            lk_PropertyState.Object = ak_Element;
            lk_PropertyState.ElementProcessor =
                new k_ConfigurationElementProcessor(
                    lk_PropertyState.Property.Type,
                    lk_PropertyState.Property.Attributes);

            lk_PropertyState.ElementProcessor.RecursivelyCreateProcessors(ak_Element);

            // Register element in the parent node
            string ls_BasePath = GetBasePath(as_SymbPath);
            // As in ReadElement, a nested element is also set on its parent object, while a
            // top-level one stays only in its state.
            if (ls_BasePath.Length > 0)
            {
                k_PropertyState lk_BasePropertyState = GetState(ls_BasePath);
                lk_BasePropertyState.ElementProcessor.SetPropertyValue(
                    lk_BasePropertyState.Object,
                    lk_PropertyState,
                    ak_Element);
            }
        }

        /// <summary>
        /// Writes one document with a root element named "Configuration", passing null as the
        /// target object to the inherited Write; the writer is closed even on failure, and
        /// PostWrite runs only after success.
        /// </summary>
        public void Write()
        {
            if (Source == null)
            {
                throw new InvalidOperationException("Source not defined");
            }
            if (Source.Writer == null)
            {
                throw new InvalidOperationException("Source writer not defined");
            }
            Source.PreWrite();

            Source.Writer.Open();
            try
            {
                Source.Writer.WriteStartDocument();
                Source.Writer.WriteStartElement("Configuration");
                Write(null, Source.Writer);
                Source.Writer.WriteEndElement();
                Source.Writer.WriteEndDocument();
            }
            finally
            {
                Source.Writer.Close();
            }

            Source.PostWrite();
        }

        #endregion

        /// <summary>
        /// The target object is ignored; a later value for the same property replaces the earlier
        /// one.
        /// </summary>
        internal override void SetPropertyValue(object ak_Object, k_PropertyState ak_PropertyState, object ak_PropertyValue)
        {
            this.mk_Values[ak_PropertyState.Property] = ak_PropertyValue;
        }
	}
}
