namespace Dralevio.Common.FileSystem
{
    /// <summary>
    /// File properties by index. Those below MaskedMax have a bit in e_FilePropertyMask; the
    /// extended ones above it are loaded by extended property providers.
    /// </summary>
    public enum e_FileProperty : ushort
    {
        Name = 0,
        DirectoryName,
        Attributes,
        CreationTime,
        LastWriteTime,
        LastAccessTime,
        Size,
        Checksum,
        Version,
        Description,
        Architecture,
        BinaryType,
        Manifest,
        ParentDirectory,
        Type,
        ContentType,

        MaskedMax = 32,

        ImageWidth = 64,
        AudioChannelCount,
        AudioSampleRate,
        AudioSampleSize,
        VideoCompression,
        MediaDuration,
        VideoTotalBitrate,
        VideoFrameWidth,
        VideoFrameHeight,
        VideoSampleSize
    }
}
