using System.Collections.Generic;
using System.Linq;
using GarmeVan.Windows.ZOrder;

internal sealed class ZOrderNode : ZOrderNodeBase
{
  public ZOrderNode Parent;
  public ZOrderInfo Info;


  /// <summary>
  /// Flags whether the window's position within the Z-order has been changed.
  /// </summary>
  public bool HasChangedByHandler;


  /// <summary>
  /// The TopMost state this window reported originally.
  /// </summary>
  public bool IsTopMost
  {
    get { return Info.TopMost; }
  }

  public override bool IsFocused( Vanara.PInvoke.HWND hWnd )
  {
    if( Info.Hwnd == hWnd )
      return true;

    return base.IsFocused( hWnd );
  }

  public override IEnumerable<ZOrderInfo> GetFlatInfos()
  {
    foreach( var i in base.GetFlatInfos() )
      yield return i;

    yield return Info;
  }

  public ZOrderNode FindParent( IEnumerable<ZOrderNode> enumerable )
  {
    return enumerable.FirstOrDefault( x => !ReferenceEquals( x, this ) && Info.Rule.ParentWindowHwnd == x.Info.Hwnd );
  }

  public override ZOrderNode Find( Vanara.PInvoke.HWND hWnd )
  {
    if( Info.Hwnd == hWnd )
      return this;

    return base.Find( hWnd );
  }
}
