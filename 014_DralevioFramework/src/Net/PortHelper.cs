using System;
using System.Linq;
using System.Net.NetworkInformation;

namespace Dralevio.Framework.Net
{
    public static class PortHelper
    {
        /// <summary>
        /// Get the first TCP port that is not in use within the range [<paramref name="startPort"/>,<paramref name="startPort"/> + <paramref name="size"/>)
        /// </summary>
        /// <param name="startPort">First port of the bindable port range</param>
        /// <param name="size">Number of ports in the binding range</param>
        /// <returns>first unused TCP port in range (inclusive-exclusive)</returns>
        public static int GetNextUnusedTcpPort(int startPort, int size)
        {
            if(size < 1) throw new ArgumentException("Size of range must be 1 or more", nameof(size));

            var ipProperties = IPGlobalProperties.GetIPGlobalProperties();

            // keeping in an array avoid deferred evaluation and new networking call for each range member
            var usedPorts = ipProperties.GetActiveTcpConnections()
                .Where(cx => cx.State != TcpState.Closed)
                .Select(cx => cx.LocalEndPoint)
                .Concat(ipProperties.GetActiveTcpListeners())
                .Select(ep => ep.Port)
                .ToArray();

            var freePorts = Enumerable.Range(startPort, size).Except(usedPorts);
            if (!freePorts.Any()) throw new Exception($"No free ports within requested range [{startPort}, {startPort + size})");

            return freePorts.First();
        }
    }
}
