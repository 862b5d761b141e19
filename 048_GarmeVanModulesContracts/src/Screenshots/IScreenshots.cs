/*
 * Screenshot service over RPC. Each method asynchronously returns an IImage. It can be called with
 * no argument or for a region given as an IArea, a Rectangle or a RawArea.
 */
using JsonRPC;

using System.Threading.Tasks;


using GarmeVan.Configuration;
using GarmeVan.Modules.Contracts.Areas;
using GarmeVan.Modules.Contracts.Images;

namespace GarmeVan.Modules.Contracts.Screenshots
{
    [RPC( "garmeVan.screenshots" )]
    public interface IScreenshots
    {
        [RPCMethod]
        Task<IImage> Create();

        [RPCMethod]
        Task<IImage> CreateFromArea( IArea area );

        [RPCMethod]
        Task<IImage> CreateFromRectangle( Rectangle rectangle );

        [RPCMethod]
        Task<IImage> CreateFromRawArea( RawArea rawArea );
    }
}
