/*
 * Event data carrying one received binary message as a byte segment.
 */
using System;

namespace Dralevio.Framework.Net
{
  public class BinaryMessageReceivedEventArgs : EventArgs
  {
    public BinaryMessageReceivedEventArgs(ArraySegment<byte> data)
    {
      this.Data = data;
    }

    public ArraySegment<byte> Data { get; }
  }
}
