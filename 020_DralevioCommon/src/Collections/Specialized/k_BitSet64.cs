using System;
using System.Collections.Generic;
using System.Linq;

using Dralevio.Common.Collections.Specialized;

namespace Dralevio.Collections.Specialized
{
    /// <summary>
    /// A set of up to 64 indexes over a ulong mask.
    /// </summary>
    [Serializable]
    public class k_BitSet64 : k_BitSet64Base
    {
        private ulong mul_Mask;

        public k_BitSet64()
        {
        }

        public k_BitSet64(ulong aul_Mask)
        {
            mul_Mask = aul_Mask;
        }

        public override ulong Mask
        {
            get { return mul_Mask; }
            set { mul_Mask = value; }
        }

        public bool AreAllSet(params int[] ak_Indexes)
        {
            return ContainsAllMask(MakeMask(ak_Indexes));
        }

        public bool IsAnySet(params int[] ak_Indexes)
        {
            return ContainsMask(MakeMask(ak_Indexes));
        }

        public bool HasAnySet
        {
            get { return AnySet; }
        }

        public bool HasNoneSet
        {
            get { return NoneSet; }
        }

        public IEnumerable<int> IndexesSet
        {
            get { return this.ToList(); }
        }
    }
}
