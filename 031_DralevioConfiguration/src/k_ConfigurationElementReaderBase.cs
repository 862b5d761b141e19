/*
 * Supplies an abstract cursor over configuration nodes, plus MoveTo, which positions that cursor
 * along a slash-separated path of element names using only Reset, MoveToNext, Skip and Name.
 */
using System;

using Dralevio.Configuration.ReaderWriter;

namespace Dralevio.Configuration
{
    public abstract class k_ConfigurationElementReaderBase : IConfigurationElementReader
    {
        public abstract void Close();
        public abstract void Dispose();
        public abstract bool MoveToNext();
        public abstract string Name { get; }
        public abstract void Open();
        public abstract bool Reset();
        public abstract bool Skip();
        public abstract bool TryReadValue(Type ak_Type, ref object ak_Object);
        public abstract e_ConfigurationNodeType Type { get; }

        public virtual bool MoveTo(string as_SymbolicPath)
        {
            // Move to root.
            if (!Reset() || !MoveToNext())
            {
                return false;
            }

            string[] las_Elements = as_SymbolicPath.Split('/');

            // Try to step through the element path components.
            int li_PartIndex = 0;
            bool lb_SkipResult = true;
            while (li_PartIndex < las_Elements.Length && lb_SkipResult)
            {
                // Each path part is sought among its siblings with Skip, and MoveToNext then steps
                // into its children unless it was the last part. For "app/db" the cursor skips to
                // "app", enters it, skips to "db" and returns true; running out of siblings
                // returns false.
                while (Name != las_Elements[li_PartIndex] && lb_SkipResult)
                {
                    lb_SkipResult = Skip();
                }
                if (Name == las_Elements[li_PartIndex])
                {
                    li_PartIndex++;
                    if (li_PartIndex < las_Elements.Length && !MoveToNext())
                    {
                        return false;
                    }
                }
            }

            // Check if we got to the last element.
            return li_PartIndex == las_Elements.Length ? true : false;
        }
    }
}
