/*
 * Image collection that loads new images asynchronously from a file or base64, clones an existing
 * one, and wraps a Bitmap through CreateFromBitmap, which has no RPC attribute.
 */
namespace GarmeVan.Modules.Contracts.Images
{
    using System.Drawing;
    using System.Threading.Tasks;
    using JsonRPC;

    [RPC("garmeVan.io.images")]
    public interface IImages
    {        
        [RPC]
        IImage[] All { get; }

        [RPC]
        void Clear();

        [RPC]
        Task<IImage> LoadFromFile(string filePath);

        [RPC]
        Task<IImage> LoadFromBase64(string base64);

        [RPC]
        IImage Clone(IImage other);

        IImage CreateFromBitmap(Bitmap image, bool ownsBitmap);
    }
}
