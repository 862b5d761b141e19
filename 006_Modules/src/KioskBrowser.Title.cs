internal sealed partial class KioskBrowser
{
  /// <summary>The browser's title: that of its active tab.</summary>
  public string Title => this.ActiveTab?.Title;
}
