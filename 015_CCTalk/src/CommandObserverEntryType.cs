/*
 * Kinds of entry passed to CommandObserverBlock.AddEntry, from command results to encrypted and
 * unencrypted commands and responses.
 */
namespace CCTalk
{
  public enum CommandObserverEntryType
  {
    CommandFailed,
    CommandSucceeded,
    Plain,
    CommandEncrypted,
    CommandUnencrypted,
    ResponseEncrypted,
    ResponseUnencrypted,
  }
}
