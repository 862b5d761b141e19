/*
 * Declares the RPC contract that turns typed input into a URL. Guess takes optional www and https
 * preferences, IsSearchTerm tells queries from addresses, and GuessRespondingUrlAsync defaults to
 * the Parallel strategy.
 */
using JsonRPC;
using System.Threading.Tasks;

namespace GarmeVan.Modules.Contracts.Browsers
{
  [RPC(LifeTimeName = "garmeVan.browsers.urlGuesser")]
  public interface IUrlGuesser
  {
    #region Public Methods

    [RPC] string Guess(string url, bool preferWww = false, bool preferHttps = false);
    [RPC] bool IsSearchTerm(string value);
    [RPC] Task<string> GuessRespondingUrlAsync(string url, SmartUrlGuessStrategy smartUrlGuessStrategy = SmartUrlGuessStrategy.Parallel);

    #endregion Public Methods
  }
}
