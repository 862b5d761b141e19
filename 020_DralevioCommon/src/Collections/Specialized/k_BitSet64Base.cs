/*
 * Abstract base for a set of integers 0 to 63, kept as bits of a 64-bit Mask that derived classes
 * store. The operators are set algebra: * is intersection, + is union, ^ is symmetric difference,
 * binary - is difference and unary - is complement. Each operator builds a new instance of the set
 * operand's runtime type through Activator.CreateInstance with one ulong argument, so every
 * derived type needs a public constructor taking a ulong. Equality compares masks only, so two
 * different derived types with the same bits are equal. Enumeration yields set indexes in
 * ascending order, and XML serialization uses a single mask attribute.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;

namespace Dralevio.Common.Collections.Specialized {

  [Serializable]
  public abstract class k_BitSet64Base : IEnumerable<int>, IEnumerable, IEquatable<k_BitSet64Base>, IXmlSerializable {

    /// <summary>
    /// The constructors write this abstract property, so the derived implementation runs before the
    /// derived constructor body.
    /// </summary>
    public abstract ulong Mask {
      get;
      set;
    }

    /// <summary>
    /// Two nulls are equal, and null never equals a non-null set. Otherwise only the masks are
    /// compared, whatever the runtime types.
    /// </summary>
    public static bool operator ==(k_BitSet64Base ak_First, k_BitSet64Base ak_Second) {
      // ReferenceEquals quicker than 'is'
      if (ReferenceEquals(ak_First, ak_Second))
        return true;
      // only one can be null at this stage
      if (ReferenceEquals(ak_First, null) || ReferenceEquals(ak_Second, null))
        return false;
      // ok now compare the values
      return ak_First.Mask == ak_Second.Mask;
    }  // operator ==

    public static bool operator !=(k_BitSet64Base ak_First, k_BitSet64Base ak_Second) {
      // ReferenceEquals quicker than 'is'
      if (ReferenceEquals(ak_First, ak_Second))
        return false;
      // only one can be null at this stage
      if (ReferenceEquals(ak_First, null) || ReferenceEquals(ak_Second, null))
        return true;
      // ok now compare the values
      return ak_First.Mask != ak_Second.Mask;
    }  // operator !=

    /// <summary>
    /// The result type comes from the left operand. For example, masks 1100 * 1010 give 1000 in
    /// binary.
    /// </summary>
    public static k_BitSet64Base operator *(k_BitSet64Base ak_First, k_BitSet64Base ak_Second) {
      return (k_BitSet64Base)Activator.CreateInstance(ak_First.GetType(), new object[] { ak_First.Mask & ak_Second.Mask });
    }

    public static k_BitSet64Base operator *(k_BitSet64Base ak_First, ulong aul_Second) {
      return (k_BitSet64Base)Activator.CreateInstance(ak_First.GetType(), new object[] { ak_First.Mask & aul_Second });
    }

    /// <summary>
    /// With a ulong on the left, the result type comes from the set on the right.
    /// </summary>
    public static k_BitSet64Base operator *(ulong aul_First, k_BitSet64Base ak_Second) {
      return (k_BitSet64Base)Activator.CreateInstance(ak_Second.GetType(), new object[] { aul_First & ak_Second.Mask });
    }

    /// <summary>
    /// Union: 1100 + 1010 gives 1110.
    /// </summary>
    public static k_BitSet64Base operator +(k_BitSet64Base ak_First, k_BitSet64Base ak_Second) {
      return (k_BitSet64Base)Activator.CreateInstance(ak_First.GetType(), new object[] { ak_First.Mask | ak_Second.Mask });
    }

    public static k_BitSet64Base operator +(k_BitSet64Base ak_First, ulong aul_Second) {
      return (k_BitSet64Base)Activator.CreateInstance(ak_First.GetType(), new object[] { ak_First.Mask | aul_Second });
    }

    public static k_BitSet64Base operator +(ulong aul_First, k_BitSet64Base ak_Second) {
      return (k_BitSet64Base)Activator.CreateInstance(ak_Second.GetType(), new object[] { aul_First | ak_Second.Mask });
    }

    /// <summary>
    /// Symmetric difference: 1100 ^ 1010 gives 0110.
    /// </summary>
    public static k_BitSet64Base operator ^(k_BitSet64Base ak_First, k_BitSet64Base ak_Second) {
      return (k_BitSet64Base)Activator.CreateInstance(ak_First.GetType(), new object[] { ak_First.Mask ^ ak_Second.Mask });
    }

    public static k_BitSet64Base operator ^(k_BitSet64Base ak_First, ulong aul_Second) {
      return (k_BitSet64Base)Activator.CreateInstance(ak_First.GetType(), new object[] { ak_First.Mask ^ aul_Second });
    }

    public static k_BitSet64Base operator ^(ulong aul_First, k_BitSet64Base ak_Second) {
      return (k_BitSet64Base)Activator.CreateInstance(ak_Second.GetType(), new object[] { aul_First ^ ak_Second.Mask });
    }


    /// <summary>
    /// Difference is AND with the complement of the right operand: 1100 - 1010 gives 0100.
    /// </summary>
    public static k_BitSet64Base operator -(k_BitSet64Base ak_First, k_BitSet64Base ak_Second) {
      return (k_BitSet64Base)Activator.CreateInstance(ak_First.GetType(), new object[] { ak_First.Mask & ~ak_Second.Mask });
    }

    public static k_BitSet64Base operator -(k_BitSet64Base ak_First, ulong aul_Second) {
      return (k_BitSet64Base)Activator.CreateInstance(ak_First.GetType(), new object[] { ak_First.Mask & ~aul_Second });
    }

    public static k_BitSet64Base operator -(ulong aul_First, k_BitSet64Base ak_Second) {
      return (k_BitSet64Base)Activator.CreateInstance(ak_Second.GetType(), new object[] { aul_First & ~ak_Second.Mask });
    }

    /// <summary>
    /// Complement, not arithmetic negation: -{0} contains 1 to 63.
    /// </summary>
    public static k_BitSet64Base operator -(k_BitSet64Base ak_First) {
      return (k_BitSet64Base)Activator.CreateInstance(ak_First.GetType(), new object[] { ~ak_First.Mask });
    }

    public static implicit operator ulong(k_BitSet64Base ak_Set) {
      return ak_Set.Mask;
    }

    #region Static helpers
    /// <summary>
    /// For example, [0,3] gives 1 | 8 = 9. C# masks the shift count of a ulong to its low 6 bits,
    /// so index 64 sets bit 0 and -1 sets bit 63, because no range check is made here.
    /// </summary>
    public static ulong MakeMask(IEnumerable<int> ak_List) {
      ulong lul_Mask = 0UL;
      foreach (var lj_Index in ak_List)
        lul_Mask |= ((ulong)1 << lj_Index);
      return lul_Mask;
    }  // MakeMask(IEnumerable<int> ak_List) 


    /// <summary>
    /// An input that is already a T is returned as the same instance. Otherwise a new T is built
    /// through a constructor that accepts the sequence.
    /// </summary>
    public static T Convert<T>(IEnumerable<int> ak_List) 
      where T : k_BitSet64Base {
      T lk_Set = ak_List as T;
      if (ReferenceEquals(lk_Set, null))
        lk_Set = (T)Activator.CreateInstance(typeof(T), new object[] { ak_List });
      return lk_Set;
    }  // Convert<T>(IEnumerable<int> ak_List) 

    #endregion

    #region Constructors
    public k_BitSet64Base() { }

    public k_BitSet64Base(ulong aul_Mask) {
      this.Mask = aul_Mask;
    }

    /// <summary>
    /// Both list constructors OR bits into Mask without a range check, so out-of-range indexes wrap
    /// as described for MakeMask.
    /// </summary>
    public k_BitSet64Base(IEnumerable<int> ak_List) {
      foreach (var lj_Item in ak_List)
        this.Mask |= ((ulong)1 << lj_Item);
    }

    public k_BitSet64Base(params int[] ak_List) {
      foreach (var lj_Item in ak_List)
        this.Mask |= ((ulong)1 << lj_Item);
    }

    #endregion

    /// <summary>
    /// Get/Set a bit based on the bit index.
    /// Valid indexs are zero based and include 0:63
    /// </summary>
    public bool this[int ai_Index] {
      // The range check matters here because a shift by 64 would otherwise address bit 0.
      get {
        if (ai_Index < 0 || ai_Index >= 64)
          throw new ArgumentOutOfRangeException("ai_Index", "The index must be between 0 and 63");
        return (this.Mask & ((ulong)1 << ai_Index)) != 0;
      }
      set {
        if (ai_Index < 0 || ai_Index >= 64)
          throw new ArgumentOutOfRangeException("ai_Index", "The index must be between 0 and 63");
        if (value)
          this.Mask |= ((ulong)1 << ai_Index);
        else
          this.Mask &= ~((ulong)1 << ai_Index);
      }
    }

    /************************************************************************/
    /// <summary>
    /// Get or set the bits based on a mask, it will return true if any of the
    /// bits are set and false if none is set.
    /// </summary>
    public bool this[ulong aul_Mask] {
      // Get is true if any bit of the argument is set. Set ORs in, or clears, every bit of the
      // argument at once.
      get {
        return (this.Mask & aul_Mask) != 0;
      }
      set {
        if (value)
          this.Mask |= aul_Mask;
        else
          this.Mask &= ~aul_Mask;
      }
    }  // this[ulong aul_Mask]


    /************************************************************************/
    public bool ContainsMask(ulong aul_Mask) {
      // An empty argument gives false here but true in ContainsAllMask. For Mask 1110,
      // ContainsAllMask(0110) is true and ContainsAllMask(0111) is false.
      return (this.Mask & aul_Mask) != 0;
    }

    public bool ContainsAllMask(ulong aul_Mask) {
      return (this.Mask & aul_Mask) == aul_Mask;
    }

    public void AddMask(ulong aul_Mask) {
      this.Mask |= aul_Mask;
    }

    public void RemoveMask(ulong aul_Mask) {
      this.Mask &= ~aul_Mask;
    }

    public void Clear() {
      this.Mask = 0;
    }

    public bool NoneSet {
      get { return this.Mask == 0; }
    }

    public bool AnySet {
      get { return this.Mask != 0; }
    }

    public bool AllSet {
      // True only when all 64 bits are set.
      get { return this.Mask == ulong.MaxValue; }
    }

    /// <summary>
    /// Union, Intersect, Except and Complement return new instances through the operators and leave
    /// this set unchanged.
    /// </summary>
    public k_BitSet64Base Union(k_BitSet64Base ak_Other) {
      return this + ak_Other;
    }

    public k_BitSet64Base Intersect(k_BitSet64Base ak_Other) {
      return this * ak_Other;
    }

    public k_BitSet64Base Except(k_BitSet64Base ak_Other) {
      return this - ak_Other;
    }

    public k_BitSet64Base Complement() {
      return -this;
    }

    /// <summary>
    /// The empty check skips the 64-step scan. Indexes come out lowest first.
    /// </summary>
    public IEnumerator<int> GetEnumerator() {
      if (this.Mask != 0) {
        for (int li_Index = 0; li_Index != 64; ++li_Index)
          if ((this.Mask & ((ulong)1 << li_Index)) != 0) {
            yield return li_Index;
          }

      }
    }

    IEnumerator IEnumerable.GetEnumerator() {
      return this.GetEnumerator();
    }

    #region IEquatable
    public bool Equals(k_BitSet64Base ak_Other) {
      return (this == ak_Other);
    }
    #endregion


    #region IXmlSerializable
    public XmlSchema GetSchema() {
      return null;
    }

    /// <summary>
    /// A missing mask attribute leaves Mask as it was. WriteXml omits the attribute when Mask is 0,
    /// so an empty set reads back as empty only if Mask starts at 0. Skip advances the reader past
    /// the whole element.
    /// </summary>
    public void ReadXml(XmlReader ak_Reader) {
      var ls_Mask = ak_Reader.GetAttribute("mask");
      if (ls_Mask != null)
        this.Mask = XmlConvert.ToUInt64(ls_Mask);
      ak_Reader.Skip();
    }  // ReadXml

    public void WriteXml(XmlWriter ak_Writer) {
      if (this.Mask != 0)
        ak_Writer.WriteAttributeString("mask", XmlConvert.ToString(this.Mask));
    }  // WriteXml
    #endregion

    /// <summary>
    /// Entry i is bit i.
    /// </summary>
    public bool[] ToArray() {
      var lk_Array = new bool[64];
      for (int li_Index = 0; li_Index != 64; ++li_Index)
        lk_Array[li_Index] = this[li_Index];
      return lk_Array;
    }


    public override int GetHashCode() {
      // Keeps only the low 32 bits, so sets that differ only in bits 32 to 63 collide. Equal sets
      // still get equal hashes.
      return (int)this.Mask;
    }

    public override bool Equals(object ak_Other) {
      return (this == ak_Other as k_BitSet64Base);
    }

    /// <summary>
    /// Always prints 64 digits, bit 0 first. For example, {0,2} gives "[1,0,1,0,...]". A length of
    /// 1 means only '[' has been written, so no comma goes before the first digit.
    /// </summary>
    public override string ToString() {
      var lb_Bits = this.ToArray();
      var lk_StringBuilder = new StringBuilder(2 * 64);
      lk_StringBuilder.Append('[');
      foreach (var lb_Bit in lb_Bits) {
        if (lk_StringBuilder.Length != 1)
          lk_StringBuilder.Append(',');
        lk_StringBuilder.Append((lb_Bit) ? '1' : '0');
      }
      lk_StringBuilder.Append(']');
      return lk_StringBuilder.ToString();
    }
  }  // class k_BitSet64Base
}
