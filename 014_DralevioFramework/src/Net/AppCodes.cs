namespace Dralevio.Framework.Net
{
    // Application codes sent as the HTTP status description.
    public static class AppCodes
    {
        public const string ERR_CLIENT_SCHEMA = "ERR_CLIENT_SCHEMA";
    }

    // Reply texts of the servers.
    public static class Messages
    {
        public const string Error_NotASecurityPacket = "The request is not a WebSocket upgrade request.";
    }
}
