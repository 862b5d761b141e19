/*
 * Strategy passed to IUrlGuesser.GuessRespondingUrlAsync, which defaults to Parallel.
 */
namespace GarmeVan.Modules.Contracts.Browsers
{
  public enum SmartUrlGuessStrategy
  {
    Serial,
    Parallel
  }
}
