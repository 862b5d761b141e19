namespace Dralevio.Framework.Net
{
    public static class MimeConstants
    {
        public const string Json = "application/json";
        public const string OctetStream = "application/octet-stream";
    }
}
