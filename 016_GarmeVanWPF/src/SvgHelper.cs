using System;
using System.Collections.Generic;
using System.Drawing;

using Svg;

namespace GarmeVan.WPF
{
    /// <summary>
    /// Provides loading and rendering of SVG images.
    /// </summary>
    public static class SvgHelper
    {
        /// <summary>
        /// Clears the internal SVG cache.
        /// </summary>
        /// <seealso cref="Load(string)" />
        public static void ClearCache()
        {
            lock (fileNameToDocument)
            {
                fileNameToDocument.Clear();
            }
        }

        /// <summary>
        /// Loads an SVG document from the local file system.
        /// </summary>
        /// <param name="filePath">The path to the SVG file in the local file system.</param>
        /// <returns>A deep copy of an SVG document object.</returns>
        /// <remarks>
        /// The returned object is a copy of the cached object and thus can be
        /// modified without affecting other loads.
        /// </remarks>
        public static SvgDocument Load(string filePath) => Load(filePath, SvgDocument.Open<SvgDocument>);

        /// <summary>
        /// Loads an SVG document using the provided document loader.
        /// </summary>
        /// <param name="filePath">The path to the SVG file.</param>
        /// <param name="loader">The document loader function.</param>
        /// <returns>A deep copy of an SVG document object.</returns>
        /// <remarks>
        /// The returned object is a copy of the cached object and thus can be
        /// modified without affecting other loads.
        /// </remarks>
        public static SvgDocument Load(string filePath, Func<string, SvgDocument> loader)
        {
            SvgDocument svgDocument;

            lock (fileNameToDocument)
            {
                if (fileNameToDocument.TryGetValue(filePath, out svgDocument))
                {
                    return (SvgDocument)svgDocument.DeepCopy<SvgDocument>();
                }

                svgDocument = loader(filePath);

                if (svgDocument.ViewBox.Width == 0 || svgDocument.ViewBox.Height == 0)
                {
                    svgDocument.ViewBox = new SvgViewBox(svgDocument.Bounds.Left, svgDocument.Bounds.Top, svgDocument.Bounds.Width, svgDocument.Bounds.Height);
                }

                fileNameToDocument.Add(filePath, svgDocument);
            }

            return (SvgDocument)svgDocument.DeepCopy<SvgDocument>();
        }

        private readonly static Dictionary<string, SvgDocument> fileNameToDocument = new Dictionary<string, SvgDocument>();

        /// <summary>
        /// Loads an SVG image and renders it to the specified width and height using
        /// the specified sizing option.
        /// </summary>
        /// <param name="filePath">The path to the SVG file in the local file system.</param>
        /// <param name="width">The desired image width.</param>
        /// <param name="height">The desired image height. If 0 it uses the same value as <paramref name="width"/>.</param>
        /// <param name="sizeMode">Specifies the resize mode of the SVG image.</param>
        /// <remarks>
        /// The resulting image size might be different from the width and height specified. It depends on the
        /// used size option.
        /// </remarks>
        /// <remarks>
        /// If a 0 width is passed the image is rendered using the original size of its view box.
        /// </remarks>
        public static Image AsImage(string filePath, int width = 0, int height = 0, Controls.SvgImageSizeMode sizeMode = Controls.SvgImageSizeMode.KeepAspectRatio)
        {
            if (height == 0)
            {
                height = width;
            }
 
            if (width == 0)
            {
                sizeMode = Controls.SvgImageSizeMode.None;
            }

            var svgDocument = Load(filePath);

            void UpdateSvgDocumentSize(double newWidth, double newHeight)
            {
                var newSize = new System.Windows.Rect(0, 0, newWidth, newHeight);

                if (svgDocument.Width != (float)newSize.Width || svgDocument.Height != (float)newSize.Height)
                {
                    svgDocument.Width = (float)newSize.Width;
                    svgDocument.Height = (float)newSize.Height;
                }
            }

            var viewBox = new RectangleF(0, 0, svgDocument.ViewBox.Width, svgDocument.ViewBox.Height);

            if (sizeMode == Controls.SvgImageSizeMode.None)
            {
                UpdateSvgDocumentSize(viewBox.Width, viewBox.Height);
                svgDocument.AspectRatio = new SvgAspectRatio(SvgPreserveAspectRatio.none);
            }
            else
            {
                UpdateSvgDocumentSize(width, height);

                switch (sizeMode)
                {
                    case Controls.SvgImageSizeMode.Fill:
                        svgDocument.AspectRatio = new SvgAspectRatio(SvgPreserveAspectRatio.none);
                        break;
                    case Controls.SvgImageSizeMode.KeepAspectRatio:
                        svgDocument.AspectRatio = new SvgAspectRatio(SvgPreserveAspectRatio.xMidYMid);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(sizeMode));
                }
            }

            var image = svgDocument.Draw();

            if (width != 0 && image.Width != width && image.Height != height)
            {
                using (image)
                {
                    image = new Bitmap(image, width, height);
                }
            }

            return image;
        }
    }
}
