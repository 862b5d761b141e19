/*
 * Lifetime-aware image wrapper that loads from a file, from base64 or from a Bitmap, can be
 * resized or cloned, and encodes to a file, a base64 string or a data URI.
 */
namespace GarmeVan.Modules.Contracts.Images
{
    using System.Drawing;
    using System.Threading.Tasks;
    using JsonRPC;

    [RPC("garmeVan.io.image")]
    public interface IImage : IRPCLifeTimeAwareInstance
    {
        [RPC]
        int Width { get; }

        [RPC]
        int Height { get; }

        /// <summary>
        /// Bitmap and LoadFromBitmap have no RPC attribute, and both work with
        /// System.Drawing.Bitmap objects directly.
        /// </summary>
        Bitmap Bitmap { get; }

        [RPC]
        IImage Clone();

        /// <summary>
        /// Save, GetBase64 and GetDataUri share the same defaults, Auto format and quality 0.7.
        /// </summary>
        [RPC]
        Task Save(
            string filePath,
            ImageFileType format = ImageFileType.Auto,
            float quality = 0.7f);

        [RPC]
        string GetBase64(ImageFileType format = ImageFileType.Auto, float quality = 0.7f);

        [RPC]
        string GetDataUri(ImageFileType format = ImageFileType.Auto, float quality = 0.7f);

        [RPC]
        Task Resize(int newWidth, int newHeight);

        [RPC]
        void Remove();

        [RPC]
        Task LoadFromFile(string filePath);

        [RPC]
        Task LoadFromBase64(string base64);

        void LoadFromBitmap(Bitmap bitmap, bool clone);
    }

    /// <summary>
    /// Jpg takes the same value as Jpeg, 3, so both names select one format.
    /// </summary>
    public enum ImageFileType
    {
        Auto = 0,
        Bmp = 1,
        Png = 2,
        Jpeg = 3,
        Jpg = Jpeg,
        Gif = 4,
    }
}
