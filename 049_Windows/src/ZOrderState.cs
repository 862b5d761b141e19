/*
 * Holds a window group's handles, TopMost state and optional forced-top handle; Bottom is the last
 * handle.
 */
using System.Collections.Generic;
using System.Linq;
using Vanara.PInvoke;

internal sealed class ZOrderState
{
  public readonly List<HWND> Handles = new List<HWND>();
  public bool IsTopMost;
  public HWND? ForceTopHandle;
  public ZOrderWindowGroup Chain;

  public HWND Bottom
  {
    get { return Handles.Last(); }
  }
}
