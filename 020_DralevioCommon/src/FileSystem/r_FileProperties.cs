using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Dralevio.Common.FileSystem
{
    /// <summary>
    /// The standard properties of a mask, as the property list the file system takes.
    /// </summary>
    public struct r_FileProperties : IEnumerable<e_FileProperty>
    {
        private readonly e_FilePropertyMask me_Mask;

        public r_FileProperties(e_FilePropertyMask ae_Mask)
        {
            me_Mask = ae_Mask;
        }

        public e_FilePropertyMask StandardMask
        {
            get { return me_Mask & ~e_FilePropertyMask.ExtendedMask; }
        }

        public static e_FilePropertyMask MakeMask(IEnumerable<e_FileProperty> ak_Properties)
        {
            if (ak_Properties is r_FileProperties lr_Properties)
            {
                return lr_Properties.StandardMask;
            }
            e_FilePropertyMask le_Mask = 0;
            foreach (e_FileProperty le_Property in ak_Properties)
            {
                if (le_Property < e_FileProperty.MaskedMax)
                {
                    le_Mask |= (e_FilePropertyMask)(1u << (int)le_Property);
                }
            }
            return le_Mask;
        }

        public IEnumerator<e_FileProperty> GetEnumerator()
        {
            e_FilePropertyMask le_Mask = StandardMask;
            return Enumerable.Range(0, (int)e_FileProperty.MaskedMax).Where(i => ((uint)le_Mask & (1u << i)) != 0).Select(i => (e_FileProperty)i).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// Standard properties as a mask plus the extended ones as a list.
    /// </summary>
    public struct r_FilePropertiesEx
    {
        private e_FilePropertyMask me_Mask;
        private readonly List<e_FileProperty> mk_Extended;

        public static readonly r_FilePropertiesEx SystemProperties = new r_FilePropertiesEx(e_FilePropertyMask.BasicProperties, null);

        public r_FilePropertiesEx(IEnumerable<e_FileProperty> ak_Properties)
        {
            me_Mask = r_FileProperties.MakeMask(ak_Properties);
            mk_Extended = ak_Properties.Where(p => p >= e_FileProperty.MaskedMax).ToList();
            if (mk_Extended.Count != 0)
            {
                me_Mask |= e_FilePropertyMask.ExtendedMask;
            }
        }

        private r_FilePropertiesEx(e_FilePropertyMask ae_Mask, List<e_FileProperty> ak_Extended)
        {
            me_Mask = ae_Mask;
            mk_Extended = ak_Extended;
        }

        public static r_FilePropertiesEx Convert(IEnumerable<e_FileProperty> ak_Properties)
        {
            return new r_FilePropertiesEx(ak_Properties);
        }

        public e_FilePropertyMask StandardMask
        {
            get { return me_Mask & ~e_FilePropertyMask.ExtendedMask; }
        }

        public bool HasExtendedValues
        {
            get { return (me_Mask & e_FilePropertyMask.ExtendedMask) != 0 && mk_Extended != null && mk_Extended.Count != 0; }
        }

        public IEnumerable<e_FileProperty> ExtendedValues
        {
            get { return mk_Extended ?? Enumerable.Empty<e_FileProperty>(); }
        }

        /// <summary>True where any property of the mask is asked for.</summary>
        public bool ContainsMask(e_FilePropertyMask ae_Mask)
        {
            return (me_Mask & ae_Mask) != 0;
        }

        public void RemoveMask(e_FilePropertyMask ae_Mask)
        {
            me_Mask &= ~ae_Mask;
        }

        public static r_FilePropertiesEx operator &(r_FilePropertiesEx ar_Properties, e_FilePropertyMask ae_Mask)
        {
            return new r_FilePropertiesEx(ar_Properties.me_Mask & ae_Mask, ar_Properties.mk_Extended);
        }

        public static explicit operator e_FilePropertyMask(r_FilePropertiesEx ar_Properties)
        {
            return ar_Properties.me_Mask;
        }
    }
}
