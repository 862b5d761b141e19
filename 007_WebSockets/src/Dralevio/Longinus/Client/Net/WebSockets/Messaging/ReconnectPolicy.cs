/*
 * Picks the wait before the next connection attempt from the previous delay and the reason the
 * last attempt failed.
 */
using System;
using Dralevio.Framework.Net;


namespace Dralevio.Longinus.Client.Net.WebSockets.Messaging
{
  public class ReconnectPolicy : IReconnectPolicy
  {
    public ReconnectPolicy()
    {

    }


    private static readonly TimeSpan k_alwaysFailedTimeout = TimeSpan.FromMinutes(2);
    private static readonly TimeSpan k_maxTimeout = TimeSpan.FromMinutes(60 / 3);
    private static readonly int k_randomDelayMaxInterval = 60 * 2;
    private static readonly Random k_random = new Random();


    public TimeSpan GetReconnectDelay(
      TimeSpan lastReconnectDelay,
      ConnectingFailedReason reason)
    {
      // These fixed delays return before the jitter and the cap, so the hour is longer than the
      // 20-minute maximum.
      switch (reason)
      {
        case ConnectingFailedReason.ServerResourceBusy:
        case ConnectingFailedReason.ClientAlreadyConnected:
          return TimeSpan.FromMinutes(60);

        case ConnectingFailedReason.ClientDisconnected:
          return TimeSpan.FromMinutes(5);
      }

      // A zero previous delay starts at two minutes. Adding 0–119 random seconds grows the delay
      // on each call, for example 2:00 + 0:45 = 2:45, until it is capped at 20 minutes.
      var result = lastReconnectDelay == TimeSpan.Zero
        ? k_alwaysFailedTimeout
        : lastReconnectDelay;

      result += TimeSpan.FromSeconds(k_random.Next(k_randomDelayMaxInterval));

      return result > k_maxTimeout
        ? k_maxTimeout
        : result;
    }
  }
}
