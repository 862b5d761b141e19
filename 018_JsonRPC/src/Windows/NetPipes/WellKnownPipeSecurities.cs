namespace JsonRPC.Windows.NetPipes
{
    /// <summary>
    /// The access rules a <see cref="NetPipeServer"/> puts on its pipe.
    /// </summary>
    public enum WellKnownPipeSecurities
    {
        /// <summary>Everyone may read and write the pipe.</summary>
        World,

        /// <summary>The default access rules of a new pipe.</summary>
        Normal
    }
}
