/*
 * Start and stop contract, with Start receiving a string argument array.
 */
namespace GarmeVan.Common.Services
{
    public interface IService
	{
	    void Start(string[] args);

	    void Stop();
	}
}
