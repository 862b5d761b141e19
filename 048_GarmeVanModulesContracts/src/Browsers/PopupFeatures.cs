/*
 * Size, position and toolbar values for a requested popup, each nullable so that an unspecified
 * value can stay absent.
 */
using Newtonsoft.Json;

namespace GarmeVan.Modules.Contracts.Browsers
{
  public class PopupFeatures
  {
    public int? Width;
    public int? Height;
    public int? X;
    public int? Y;
    public bool? Toolbar;
  }
}
