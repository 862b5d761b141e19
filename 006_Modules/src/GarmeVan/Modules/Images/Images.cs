#region

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Threading.Tasks;
using GarmeVan.Modules.Contracts.Images;

#endregion

namespace GarmeVan.Modules.Images
{
    public class Images : IImages
    {
        #region Fields

        private readonly List<IImage> _images = new();
        private readonly object _lockObject = new();

        #endregion

        #region Constructors and Destructors

        public Images()
        {
        }

        #endregion

        #region Public Properties

        /// <summary>
        ///     Retrieves all images.
        /// </summary>
        public IImage[] All
        {
            get
            {
                lock (_lockObject)
                {
                    return _images.ToArray();
                }
            }
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        ///     Clones another image.
        /// </summary>
        /// <param name="other">The image to clone.</param>
        /// <returns>The cloned image.</returns>
        public IImage Clone(IImage other)
        {
            return other.Clone();
        }

        private IImage CreateEmptyImage()
        {
            var image = new Image(this);
            lock (_lockObject)
            {
                _images.Add(image);
            }
            return image;
        }


        /// <summary>
        ///     Creates an image from a bitmap.
        /// </summary>
        /// <remarks>
        ///     Please pay attention on the bitmap pixelformat.
        /// </remarks>
        /// <param name="bitmap">The source bitmap.</param>
        /// <param name="ownsBitmap">Indicates if the new image can use the existing bitmap without copying it.</param>
        /// <returns>The image created from the bitmap.</returns>
        public IImage CreateFromBitmap(Bitmap bitmap, bool ownsBitmap)
        {
            if (!ownsBitmap)
            {
                bitmap = (Bitmap)bitmap.Clone();
            }

            var image = new Image(this, bitmap);
            lock (_lockObject)
            {
                _images.Add(image);
            }

            return image;
        }

        /// <summary>
        ///     Loads an image from a base64 string.
        /// </summary>
        /// <param name="base64">The base64 encoded image data.</param>
        /// <returns>The image.</returns>
        public async Task<IImage> LoadFromBase64(string base64)
        {
            var image = CreateEmptyImage();
            await image.LoadFromBase64(base64).ConfigureAwait(false);
            return image;
        }

        /// <summary>
        ///     Loads an image from a file.
        /// </summary>
        /// <param name="filePath">The path of the image file.</param>
        /// <returns>The image.</returns>
        public async Task<IImage> LoadFromFile(string filePath)
        {
            var image = CreateEmptyImage();
            await image.LoadFromFile(filePath).ConfigureAwait(false);
            return image;
        }

        internal void RemoveImage(IImage image)
        {
            lock (_lockObject)
            {
                if (_images.Remove(image))
                {
                    image.Dispose();
                }
            }
        }

        public void Clear()
        {
            lock (_lockObject)
            {
                var images = _images.ToArray();
                for (var i = 0; i < images.Length; i++)
                {
                    images[i].Remove();
                }
            }
        }

        #endregion
    }
}
