namespace GarmeVan.Common.Module
{
    /// <summary>Names shared by a starting GarmeVan instance and the SharedWindow that waits for it.</summary>
    internal static class Constants
    {
        public const string NewInstanceSharedWindowMutex = "GarmeVan.NewInstance.SharedWindow";
        public const string NewInstanceNonceMutex = "GarmeVan.NewInstance.Nonce";
        public const string NewInstanceSharedWindowTitle = "GarmeVan.NewInstance";

        public static class GarmeVan
        {
            public static class SharedWindow
            {
                /// <summary>Registered window message a new instance broadcasts once its window exists.</summary>
                public const string SYSTEM_IDENTIFICATION_MESSAGE_NAME = "GarmeVan.SystemIdentification";

                /// <summary>Window class of the new instance's window.</summary>
                public const string CLASS_NAME = "GarmeVan.SharedWindow";
            }
        }
    }

    internal static class MessageStrings
    {
        public const string Service_SharedWindow_Waited_too_long_for_messages = "Waited too long for the message of the new instance.";
        public const string Service_SharedWindow_Wrong_process_terminating = "The message came from another process than expected.";
    }
}
