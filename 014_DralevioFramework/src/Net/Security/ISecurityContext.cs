namespace Dralevio.Framework.Net.Security
{

#region INCLUDED NAMESPACES
    using System;

    using Dralevio.Framework.Diagnostic;
#endregion


    /// <summary>
    /// The security context interface that gathers the key services related to the security, such as logging.
    /// </summary>
    public interface ISecurityContext : IDisposable
    {
        ILoggerFactory LogFactory { get; }
    }
}
