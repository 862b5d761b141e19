/*
 * Options for GetDirectory; the two non-zero values are separate bits.
 */
namespace Dralevio.Common
{
  public enum SpecialFolderOption
  {
    None = 0,
    DoNotVerify = 0x4000,
    Create = 0x8000
  }
}
