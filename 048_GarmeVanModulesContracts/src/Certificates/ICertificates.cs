using JsonRPC;
using System.Threading.Tasks;

namespace GarmeVan.Modules.Contracts.Certificates
{
  [RPC(LifeTimeName = "garmeVan.certificates")]
  public interface ICertificates
  {
    /// <summary>
    /// Clears the personal certificates.
    /// </summary>
    /// <returns>count of certificates</returns>
    [RPC]
    Task<int> ClearPersonalCertificatesAsync();

    /// <summary>
    /// Clears the personal certificates.
    /// </summary>
    /// <returns>count of certificates</returns>
    [RPC]
    int ClearPersonalCertificates();
  }
}
