/*
 * Integer rectangle stored as four edges rather than as origin and size. It converts implicitly to
 * and from System.Drawing.Rectangle and compares by value. RawArea.ScreenRect returns it, and
 * ToString renders it as a garmeVan.rectangle(...) call.
 */
using JsonRPC;
using System;

namespace GarmeVan.Configuration
{
    [RPCRawJavaScriptProxy("garmeVan.rectangle.js")]
    public struct Rectangle
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;

        public Rectangle(
            int x, 
            int y, 
            int width, 
            int height)
        {
            // Width and height become far edges: (10, 20, 30, 40) gives Right 40 and Bottom 60,
            // and Width and Height are later recomputed from the edges.
            this.Left = x;
            this.Top = y;
            this.Right = x + width;
            this.Bottom = y + height;
        }

        #region Properties

        public int Width { get { return this.Right - this.Left; } }
        public int Height { get { return this.Bottom - this.Top; } }

        /// <summary>
        /// True only when both extents are zero, so a 0 by 5 rectangle is not empty.
        /// </summary>
        public bool IsEmpty { get { return (this.Width == 0 && this.Height == 0); } }

        #endregion

        #region Method(s)

        public bool Contains(int x, int y)
        {
            // Both ends are inclusive, so with Left 10 and Right 40 the point x = 40 counts as
            // inside.
            return x >= this.Left &&
                   x <= this.Right &&
                   y >= this.Top &&
                   y <= this.Bottom;
        }

        #endregion

        #region Operators

        public static implicit operator System.Drawing.Rectangle(Rectangle rect)
        {
            return new System.Drawing.Rectangle(
                rect.Left, 
                rect.Top, 
                rect.Width, 
                rect.Height);
        }
        public static implicit operator Rectangle(System.Drawing.Rectangle rect)
        {
            return new Rectangle(
                rect.X,
                rect.Y,
                rect.Width,
                rect.Height);
        }

        public static bool operator ==(
            Rectangle a, 
            Rectangle b)
        {
            // Comparing Left, Top, Width and Height amounts to comparing all four edges.
            return a.Left == b.Left &&
                   a.Top == b.Top &&
                   a.Width == b.Width &&
                   a.Height == b.Height;
        }
        public static bool operator !=(
            Rectangle a, 
            Rectangle b)
        {
            return !(a == b);
        }

        public override bool Equals(
            Object obj)
        {
            // A boxed Rectangle of any other type, or null, gives false before the cast is
            // reached.
            return obj is Rectangle && (Rectangle)obj == this;
        }

        public override int GetHashCode()
        {
            // Equal rectangles always hash alike because the same four values are combined.
            return this.Left ^ this.Top ^ this.Width ^ this.Height;
        }

        public override string ToString()
        {
            // Prints left, top, width and height in the order the constructor takes them.
            return string.Format(
                "garmeVan.rectangle({0}, {1}, {2}, {3})",
                this.Left,
                this.Top,
                this.Width,
                this.Height);
        }

        #endregion
    }
}
