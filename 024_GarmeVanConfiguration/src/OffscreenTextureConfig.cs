/*
 * Settings for an offscreen texture: an on/off switch, a width and height, and optional frame rate
 * and slice dimensions.
 */
using GarmeVan.Common.Module;

namespace GarmeVan.Configuration
{
    public class OffscreenTextureConfig
    {
        public bool Enabled
        {
            get;
            set;
        }
        /// <summary>
        /// The nullable values stay null when unset, unlike Width and Height, which default to 0.
        /// </summary>
        public long? FrameRate
        {
            get;
            set;
        }
        public long Height
        {
            get;
            set;
        }
        public long? SliceDisplayHeight
        {
            get;
            set;
        }
        public long? SliceDisplayWidth
        {
            get;
            set;
        }
        public long? SliceWidth
        {
            get;
            set;
        }
        public long Width
        {
            get;
            set;
        }
    }
}
