/*
 * Describes a screen area by two corner points held as Unit2D values, each carrying a unit mode
 * and a monitor reference, and turns them into a pixel size and a Rectangle. SizeInPixels and
 * ScreenRect convert the corners with ToPixels(false) on every read, so they follow the current
 * corners.
 */
using GarmeVan.Common;

namespace GarmeVan.Configuration
{
    public class RawArea
    {
        #region Field(s)

        private Unit2D _bottomRight;
        private Unit2D _topLeft;

        #endregion

        #region Construction / Disposal

        public RawArea()
        {
            this.TopLeft = new Unit2D();
            this.BottomRight = new Unit2D();
        }

        public RawArea(double left,
                       double top,
                       double width,
                       double height,
                       UnitMode mode,
                       MonitorReference monitorReference)
        {
            this.TopLeft = new Unit2D(left, top, mode, monitorReference);
            // The far corner is the origin plus the extent: left 10, top 20, width 100 and height
            // 50 give a bottom-right of (110, 70), in the same mode and monitor.
            this.BottomRight = new Unit2D(left + width, top + height, mode, monitorReference);
        }

        #endregion

        #region Properties

        public Unit2D BottomRight
        {
            get
            {
                return _bottomRight;
            }
            set
            {
                _bottomRight = value;
            }
        }

        public Unit2D TopLeft
        {
            get
            {
                return _topLeft;
            }
            set
            {
                _topLeft = value;
            }
        }

        public Size SizeInPixels
        {
            get
            {
                var topLeft = this.TopLeft.ToPixels(false);
                var bottomRight = this.BottomRight.ToPixels(false);

                // Each coordinate is truncated to int before subtracting: corners (10.7, 20.2) and
                // (110.9, 70.8) give 110 - 10 = 100 by 70 - 20 = 50.
                return new Size((int)bottomRight.X - (int)topLeft.X,
                                (int)bottomRight.Y - (int)topLeft.Y);
            }
        }

        public Rectangle ScreenRect
        {
            get
            {
                var topLeft = this.TopLeft.ToPixels(false);
                var size = this.SizeInPixels;

                // Uses the same truncated top-left, so Right and Bottom land on the truncated
                // bottom-right pixel.
                return new Rectangle((int)topLeft.X, (int)topLeft.Y, size.Width, size.Height);
            }
        }

        #endregion

        #region Method(s)

        public override string ToString()
        {
            return string.Format("L: {0}, R: {1}, Rectangle {2}", this.TopLeft, this.BottomRight, this.ScreenRect);
        }

        #endregion
    }
}
