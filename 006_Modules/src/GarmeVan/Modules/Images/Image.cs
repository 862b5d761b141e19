/*
 * Wraps one GDI+ bitmap as an image object that belongs to an Images collection, and lets callers
 * load, resize, encode and save it. Loading, resizing and replacing all swap in a new bitmap under
 * a lock and dispose the old one, so the instance always owns exactly one live bitmap.
 * Images.LoadFromFile and LoadFromBase64 first create an instance holding a 1x1 placeholder and
 * then call the matching loader here. Encoding resolves a format from the enum, the bitmap's raw
 * format or a file extension, maps it to a MIME type and looks up the GDI+ encoder for that type.
 */
#region

using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using JsonRPC;
using GarmeVan.Modules.Contracts.Images;

#endregion

namespace GarmeVan.Modules.Images
{
    public class Image : RPCLifeTimeAwareInstance, IImage
    {
        #region Fields

        /// <summary>
        /// Owning collection, used both to register clones and to unregister this instance on
        /// Remove.
        /// </summary>
        private readonly Images _images;
        /// <summary>
        /// Guards every read and replacement of the bitmap, because the loaders and Resize run on
        /// thread-pool tasks.
        /// </summary>
        private readonly object _lockObject = new();
        /// <summary>
        /// Owned by this instance and disposed whenever it is replaced or the instance is disposed.
        /// </summary>
        private Bitmap _bitmap;

        public Bitmap Bitmap
        {
            get
            {
                return _bitmap;
            }
            private set
            {
                _bitmap = value;
            }
        }

        #endregion

        #region Constructors and Destructors

        public Image(Images images, Bitmap bitmap = null)
        {
            _images = images;
            // A null bitmap becomes a 1x1 placeholder, so the loaders and Dispose always have a
            // bitmap to dispose.
            Bitmap = bitmap ?? new Bitmap(1, 1);
        }

        #endregion

        #region Public Properties

        public int Width
        {
            get
            {
                lock (_lockObject)
                {
                    return Bitmap.Width;
                }
            }
        }

        public int Height
        {
            get
            {
                lock (_lockObject)
                {
                    return Bitmap.Height;
                }
            }
        }

        #endregion

        #region Methods

        public IImage Clone()
        {
            lock (_lockObject)
            {
                // Passing false makes the collection clone the bitmap, so the copy and this image
                // never share pixel data; the copy is registered in the same collection.
                return _images.CreateFromBitmap(Bitmap, false);
            }
        }

        /// <summary>
        ///     Returns a base64 representation of the image data with the givne file type and Quality (for lossy formats!)
        /// </summary>
        /// <param name="format">The image format type</param>
        /// <param name="quality">Quality is defaulted at 70% for lossy formats.</param>
        public string GetBase64(ImageFileType format, float quality = 0.7f)
        {
            lock (_lockObject)
            {
                // Auto is resolved from the bitmap's raw format before the MIME lookup, so no file
                // path is needed here.
                ImageCodecInfo codecInfo = GetCodecInfo(GetMimeType(null, GetFormatOfBitmap(format)));
                var encoderParameters = new EncoderParameters(1);
                // Quality is scaled to the encoder's 0 to 100 range and clamped, e.g. 0.7 gives 70
                // and 1.5 gives 100.
                var encoderParam = new EncoderParameter(Encoder.Quality, (long)Math.Min(100f, Math.Max(0, quality * 100)));
                encoderParameters.Param[0] = encoderParam;

                using (var memStream = new MemoryStream())
                {
                    Bitmap.Save(memStream, codecInfo, encoderParameters);
                    return Convert.ToBase64String(memStream.ToArray());
                }
            }
        }

        /// <summary>
        ///     Returns a ready to use data uri. e.g. data:image/jpg;base64,/9j/4AAQSkZJ....
        /// </summary>
        /// <param name="format">The image format type</param>
        /// <param name="quality">Quality is defaulted at 70% for lossy formats.</param>
        public string GetDataUri(ImageFileType format, float quality = 0.7f)
        {
            // Auto is resolved once here so the MIME type in the prefix and the encoded bytes use
            // the same format.
            format = GetFormatOfBitmap(format);
            return $"data:{GetMimeType(null, format)};base64,{GetBase64(format, quality)}";
        }

        /// <summary>
        ///     Loads the image from the specified filename
        /// </summary>
        /// <param name="filePath">The file path of the image to load</param>
        public Task LoadFromFile(string filePath)
        {
            return Task.Run(() =>
            {
                lock (_lockObject)
                {
                    Bitmap.Dispose();
                    Bitmap = new Bitmap(filePath);
                }
            });
        }

        public Task LoadFromBase64(string base64)
        {
            return Task.Run(() =>
            {
                // Decoding happens outside the lock; only the bitmap swap is locked. The stream is
                // not disposed because GDI+ reads from it for the life of the bitmap it creates.
                var memStream = new MemoryStream(Convert.FromBase64String(base64));
                lock (_lockObject)
                {
                    Bitmap.Dispose();
                    Bitmap = (Bitmap)System.Drawing.Image.FromStream(memStream);
                }
            });
        }

        public void LoadFromBitmap(Bitmap bitmap, bool clone)
        {
            lock (_lockObject)
            {
                // The old bitmap is disposed first. With clone set to false this instance takes
                // ownership of the caller's bitmap, which a later load, Resize or Dispose will
                // dispose.
                Bitmap.Dispose();
                if (clone)
                {
                    Bitmap = (Bitmap)bitmap.Clone();
                }
                else
                {
                    Bitmap = bitmap;
                }
            }
        }

        public void Remove()
        {
            // The collection removes this instance from its list and disposes it only if it was
            // still registered, so a second call does nothing.
            _images.RemoveImage(this);
        }

        public override void Dispose()
        {
            lock (_lockObject)
            {
                Bitmap.Dispose();
            }

            base.Dispose();
        }

        /// <summary>
        ///     Resizes an image while preserving aspect ratio
        /// </summary>
        /// <param name="newWidth">The new width</param>
        /// <param name="newHeight">The new height</param>
        public Task Resize(int newWidth, int newHeight)
        {
            return Task.Run(() =>
            {
                int sourceWidth = Width;
                int sourceHeight = Height;

                // For a portrait source the requested width and height are swapped, so the longer
                // requested side matches the longer source side. Example: source 200x400 with
                // 300x100 requested becomes a 100x300 target.
                if (sourceWidth < sourceHeight)
                {
                    int temporaryVariable = newHeight;
                    newHeight = newWidth;
                    newWidth = temporaryVariable;
                }

                int sourceX = 0, sourceY = 0, destX = 0, destY = 0;
                float nPercent = 0, nPercentW = 0, nPercentH = 0;

                nPercentW = newWidth / (float)sourceWidth;
                nPercentH = newHeight / (float)sourceHeight;

                // The smaller scale factor wins so the whole source fits, and the spare space on
                // the other axis is split evenly. Example: source 400x200 to 100x100 gives factors
                // 0.25 and 0.5, so 0.25 is used, the drawn area is 100x50 and destY is (100 - 50)
                // / 2 = 25.
                if (nPercentH < nPercentW)
                {
                    nPercent = nPercentH;
                    destX = Convert.ToInt16((newWidth - sourceWidth * nPercent) / 2f);
                }
                else
                {
                    nPercent = nPercentW;
                    destY = Convert.ToInt16((newHeight - sourceHeight * nPercent) / 2f);
                }

                int destWidth = (int)(sourceWidth * nPercent);
                int destHeight = (int)(sourceHeight * nPercent);

                lock (_lockObject)
                {
                    // Graphics.FromImage cannot draw into an indexed pixel format, so indexed
                    // sources get a 32bpp ARGB canvas; other formats are kept. The canvas has the
                    // full requested size, so letterbox margins stay transparent.
                    var bitmap = new Bitmap(newWidth, newHeight, (Bitmap.PixelFormat & PixelFormat.Indexed) != 0 ? PixelFormat.Format32bppArgb : Bitmap.PixelFormat);
                    bitmap.SetResolution(Bitmap.HorizontalResolution, Bitmap.VerticalResolution);

                    using (Graphics graphics = Graphics.FromImage(bitmap))
                    {
                        graphics.Clear(Color.Transparent);
                        // SourceCopy writes source pixels, alpha included, instead of blending
                        // them onto the cleared background.
                        graphics.CompositingMode = CompositingMode.SourceCopy;
                        graphics.CompositingQuality = CompositingQuality.HighQuality;
                        graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                        graphics.SmoothingMode = SmoothingMode.HighQuality;
                        graphics.PixelOffsetMode = PixelOffsetMode.HighQuality;
                        graphics.DrawImage(Bitmap, new Rectangle(destX, destY, destWidth, destHeight), new Rectangle(sourceX, sourceY, sourceWidth, sourceHeight), GraphicsUnit.Pixel);
                    }

                    // The old bitmap is disposed only after drawing, because DrawImage reads from
                    // it.
                    Bitmap.Dispose();
                    Bitmap = bitmap;
                }
            });
        }

        /// <summary>
        ///     Saves the image to a file on the disk. The file type is dependent on the extension of the specified file.
        /// </summary>
        /// <param name="filePath">The destination file</param>
        /// <param name="format">The image format type; if undefined it is taken from the file extension.</param>
        /// <param name="quality">Quality is defaulted at 70% for lossy formats.</param>
        public Task Save(string filePath, ImageFileType format, float quality = 0.7f)
        {
            return Task.Run(() =>
            {
                lock (_lockObject)
                {
                    // The destination folder is created first, then any existing file is deleted,
                    // so a failing encode leaves no old file at that path.
                    string directory = Path.GetDirectoryName(filePath);
                    if (!string.IsNullOrEmpty(directory))
                    {
                        Directory.CreateDirectory(directory);
                    }

                    if (File.Exists(filePath))
                    {
                        File.Delete(filePath);
                    }

                    // With Auto the format comes from the file path's extension, not from the
                    // bitmap's raw format as in GetBase64.
                    ImageCodecInfo codecInfo = GetCodecInfo(GetMimeType(filePath, format));
                    // Encoder parameter for image quality
                    var encoderParameters = new EncoderParameters(1);
                    var encoderParam = new EncoderParameter(Encoder.Quality, (long)Math.Min(100f, Math.Max(0, quality * 100)));
                    encoderParameters.Param[0] = encoderParam;
                    Bitmap.Save(filePath, codecInfo, encoderParameters);
                }
            });
        }

        private static string GetMimeType(string filePath, ImageFileType format)
        {
            // Auto is resolved from the extension here; any value not listed below throws.
            format = GetFormatFromExtension(filePath, format);
            switch (format)
            {
                case ImageFileType.Gif:
                    return "image/gif";
                case ImageFileType.Jpeg:
                    return "image/jpeg";
                case ImageFileType.Png:
                    return "image/png";
                case ImageFileType.Bmp:
                    return "image/bmp";
                default:
                    throw new InvalidOperationException($"{nameof(ImageFileType)} is not supported");
            }
        }

        private ImageFileType GetFormatOfBitmap(ImageFileType format)
        {
            if (format != ImageFileType.Auto)
                return format;
            var rawFormat = Bitmap.RawFormat;
            // Raw formats other than JPEG, GIF and BMP, including in-memory bitmaps, fall back to
            // PNG.
            return rawFormat.Equals(ImageFormat.Jpeg) ? ImageFileType.Jpeg : rawFormat.Equals(ImageFormat.Gif) ? ImageFileType.Gif : rawFormat.Equals(ImageFormat.Bmp) ? ImageFileType.Bmp : ImageFileType.Png;
        }

        private static ImageFileType GetFormatFromExtension(string filePath, ImageFileType format)
        {
            if (format == ImageFileType.Auto)
            {
                // The extension without its dot is parsed case-insensitively as an enum member
                // name, e.g. "out/a.PNG" gives Png. An extension that matches no member makes
                // Enum.Parse throw.
                format = (ImageFileType)Enum.Parse(typeof(ImageFileType), Path.GetExtension(filePath).Substring(1), true);
            }

            return format;
        }

        private static ImageCodecInfo GetCodecInfo(string mimeType)
        {
            // Returns null when no installed encoder has a matching MIME type.
            return ImageCodecInfo.GetImageEncoders().FirstOrDefault(x => x.MimeType == mimeType);
        }

        #endregion
    }
}
