namespace GarmeVan.Configuration
{
    /// <summary>
    /// User interface settings.
    /// </summary>
    public class RemoteControlUiConfig
    {
        #region Field(s)

        private bool _fixedQrCodeDisplay;
        private long _fontSize;
        private bool _hideOnError;
        private long _marginLeftRight;
        private long _marginTopBottom;
        private string _mouseHighlightColor;
        private double _mouseHighlightScale;
        private long _qrCodeErrorCorrectionLevel;
        private string _qrCodeIconFilePath;
        private long _qrCodeSize;
        private bool _showMouseHighlight;
        private RemoteControlStartPosition _startPosition;

        #endregion

        #region Property

        /// <summary>
        /// Indicates if the Qr code should be prominently displayed in the upper area.
        /// </summary>
        public bool FixedQrCodeDisplay
        {
            get
            {
                return _fixedQrCodeDisplay;
            }
            set
            {
                _fixedQrCodeDisplay = value;
            }
        }

        /// <summary>
        /// Font size in pixels for icons and texts.
        /// </summary>
        public long FontSize
        {
            get
            {
                return _fontSize;
            }
            set
            {
                _fontSize = value;
            }
        }

        /// <summary>
        /// Determines if the Remote Control dialog should be closed when an error occurs, even if unattended mode is active.
        /// </summary>
        public bool HideOnError
        {
            get
            {
                return _hideOnError;
            }
            set
            {
                _hideOnError = value;
            }
        }

        /// <summary>
        /// Horizontal margin for content (e.g. for thicker borders).
        /// </summary>
        public long MarginLeftRight
        {
            get
            {
                return _marginLeftRight;
            }
            set
            {
                _marginLeftRight = value;
            }
        }

        /// <summary>
        /// Vertical margin for content (e.g. for thicker borders).
        /// </summary>
        public long MarginTopBottom
        {
            get
            {
                return _marginTopBottom;
            }
            set
            {
                _marginTopBottom = value;
            }
        }

        /// <summary>
        /// Color bands (hsb method) for the mouse highlight. Not case sensitive. For tricolor use #FF0000-#00FF00-#0000FF  for only blue use: #0080FF-#0080FF-#0080FF  If written with a leading # sign, all letters have to be capitalized (#FF0000 instead of #ff0000). 
        /// </summary>
        public string MouseHighlightColor
        {
            get
            {
                return _mouseHighlightColor;
            }
            set
            {
                _mouseHighlightColor = value;
            }
        }

        /// <summary>
        /// Ratio between the mouse highlight size (0.1 to 1.0).
        /// </summary>
        public double MouseHighlightScale
        {
            get
            {
                return _mouseHighlightScale;
            }
            set
            {
                _mouseHighlightScale = value;
            }
        }

        /// <summary>
        /// Error correction to use for the QR code. 
        /// </summary>
        public long QrCodeErrorCorrectionLevel
        {
            get
            {
                return _qrCodeErrorCorrectionLevel;
            }
            set
            {
                _qrCodeErrorCorrectionLevel = value;
            }
        }

        /// <summary>
        /// Path to the Graphics (transparent .png) to overlay in the center of the QR Code, e.g. to display a company logo.
        /// </summary>
        public string QrCodeIconFilePath
        {
            get
            {
                return _qrCodeIconFilePath;
            }
            set
            {
                _qrCodeIconFilePath = value;
            }
        }

        /// <summary>
        /// Size in pixels of the quadratic region of the QR Code.
        /// </summary>
        public long QrCodeSize
        {
            get
            {
                return _qrCodeSize;
            }
            set
            {
                _qrCodeSize = value;
            }
        }

        /// <summary>
        /// Indicates if a mouse highlight is to be displayed.
        /// </summary>
        public bool ShowMouseHighlight
        {
            get
            {
                return _showMouseHighlight;
            }
            set
            {
                _showMouseHighlight = value;
            }
        }

        /// <summary>
        /// Position of the tooltip.
        /// </summary>
        public RemoteControlStartPosition StartPosition
        {
            get
            {
                return _startPosition;
            }
            set
            {
                _startPosition = value;
            }
        }

        #endregion
    }
}
