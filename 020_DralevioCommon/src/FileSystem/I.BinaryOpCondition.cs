/*
 * A predicate over a file system, source and destination paths, a source item and a parameter.
 */
namespace Dralevio.Common.FileSystem
{
  public delegate bool BinaryOpCondition(
    IFileSystem ak_FileSystem, 
    string as_SrcPath, 
    string as_DestPath, 
    IFileItem ak_SrcPhysItem, 
    object ak_Parameter);
}
