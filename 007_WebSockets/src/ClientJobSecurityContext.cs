/*
 * Holds a client job creator and job manager passed in at construction, so code with this security
 * context can reach both.
 */
using Dralevio.Framework.Diagnostic;
using Dralevio.Framework.Net.Security;
using Dralevio.Longinus.Client.Net;

internal sealed class ClientJobSecurityContext : SecurityContext
{
    private readonly IClientJobManager m_jobManager;
    private readonly IClientJobCreator m_jobCreator;

    /// <summary>
    /// Both are stored without null checks, so the getters return exactly what was passed.
    /// </summary>
    public ClientJobSecurityContext(ILoggerFactory loggerFactory, IClientJobCreator clientJobCreator, IClientJobManager clientJobManager) : base(loggerFactory)
    {
        m_jobManager = clientJobManager;
        m_jobCreator = clientJobCreator;
    }

    public IClientJobCreator GetJobCreator()
    {
        return m_jobCreator;
    }

    public IClientJobManager GetJobManager()
    {
        return m_jobManager;
    }
    /// <summary>
    /// The display text comes from ResourceStringDecoder, not from a literal here.
    /// </summary>
    public override string ToString() => ResourceStringDecoder.GetString(-1797224237);
}
