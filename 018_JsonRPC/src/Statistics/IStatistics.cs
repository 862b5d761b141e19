namespace JsonRPC.Statistics
{
    /// <summary>
    /// When implemented provides a statistics API.
    /// </summary>
    public interface IStatistics
    {
        void AddSentEntry(string sender, string data);
        void AddReceivedEntry(string sender, string data);

        Entry[] Collect();

    }
}
