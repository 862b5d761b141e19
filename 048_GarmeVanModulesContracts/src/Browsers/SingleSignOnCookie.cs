/*
 * A named piece of single sign-on data; its IsHeader flag marks entries in header form.
 */
namespace GarmeVan.Modules.Contracts.Browsers
{
  public class SingleSignOnCookie
  {
    #region Public Fields

    public string Data;
    public bool IsHeader;
    public string Name;

    #endregion Public Fields
  }
}
