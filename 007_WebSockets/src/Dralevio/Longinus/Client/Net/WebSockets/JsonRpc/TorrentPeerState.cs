/*
 * Converts a peer state from the common torrent code into a flat object for the JSON-RPC layer. It
 * copies each field and turns the torrent state value into its string name.
 */
using System;

using Newtonsoft.Json;


namespace Dralevio.Longinus.Client.Net.WebSockets.JsonRpc
{
  using k_TorrentPeerState = Common.Torrent.k_TorrentPeerState;


  public class TorrentPeerState
  {
    public TorrentPeerState()
    {

    }


    public bool Complete { get; private set; }



    public long DataBytesDownloaded { get; private set; }



    public required string InfoHash64 { get; init; }



    public required string Name { get; init; }



    public required string TorrentState { get; init; }



    public double Progress { get; private set; }



    /// <summary>
    /// The private setters can be assigned here because the initializer runs inside the class. The
    /// required InfoHash64, Name and TorrentState must all be set for the code to compile.
    /// </summary>
    internal static object FromPeerState(k_TorrentPeerState input)
    {
      var result = new TorrentPeerState
      {
        Complete = input.Complete,
        DataBytesDownloaded = input.DataBytesDownloaded,
        InfoHash64 = input.InfoHash64,
        Name = input.Name,
        TorrentState = input.TorrentState.ToString(),
        Progress = input.Progress
      };

      return result;
    }
  }
}
