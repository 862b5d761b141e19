using System;
using System.Collections.Generic;

namespace Dralevio.Common.Text
{
    [Flags]
    public enum e_StringMetaFlags
    {
        None = 0,
        Expandable = 1,
        ExpandableUndefined = 2,
        Encoded = 4
    }

    /// <summary>
    /// What is known of a text beside the text: flags and named meta properties (Name,
    /// Description, Width), with a fallback info for the "any" LCID.
    /// </summary>
    public class k_StringInfo
    {
        private readonly Dictionary<string, object> mk_MetaProperties = new Dictionary<string, object>();

        public static readonly k_StringInfo Default = new k_StringInfo(e_StringMetaFlags.None);

        public k_StringInfo(e_StringMetaFlags ae_Flags)
        {
            MetaFlags = ae_Flags;
        }

        public e_StringMetaFlags MetaFlags { get; private set; }

        public k_StringInfo FallbackInfo { get; set; }

        public bool IsExpandable
        {
            get { return (MetaFlags & e_StringMetaFlags.Expandable) != 0; }
            set { SetFlag(e_StringMetaFlags.Expandable, value); }
        }

        public bool IsExpandableUndefined
        {
            get { return (MetaFlags & e_StringMetaFlags.ExpandableUndefined) != 0; }
            set { SetFlag(e_StringMetaFlags.ExpandableUndefined, value); }
        }

        public bool IsEncoded
        {
            get { return (MetaFlags & e_StringMetaFlags.Encoded) != 0; }
            set { SetFlag(e_StringMetaFlags.Encoded, value); }
        }

        public bool TryAddMetaProperty(string as_Name, object ak_Value)
        {
            if (mk_MetaProperties.ContainsKey(as_Name))
            {
                return false;
            }
            mk_MetaProperties.Add(as_Name, ak_Value);
            return true;
        }

        public bool TryGetMetaProperty(string as_Name, out object ak_Value)
        {
            return mk_MetaProperties.TryGetValue(as_Name, out ak_Value) || (FallbackInfo != null && FallbackInfo.TryGetMetaProperty(as_Name, out ak_Value));
        }

        private void SetFlag(e_StringMetaFlags ae_Flag, bool ab_Set)
        {
            MetaFlags = ab_Set ? MetaFlags | ae_Flag : MetaFlags & ~ae_Flag;
        }
    }
}
