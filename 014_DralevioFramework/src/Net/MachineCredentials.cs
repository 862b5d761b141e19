/*
 * Holds a machine's GUID, registration token bytes and remote endpoint, keeping the endpoint as an
 * address string and port so JSON serialization can store it.
 */
using Newtonsoft.Json;
using System;
using System.Net;

namespace Dralevio.Framework.Net
{
	public struct MachineCredentials
	{
		public MachineCredentials( Guid machineGuid,
												 byte[] registrationToken,
												 IPEndPoint remoteEndPoint )
		{
			Guid = machineGuid;
			RegistrationToken = registrationToken;
			RemoteAddress = remoteEndPoint.Address.ToString();
			RemotePort = remoteEndPoint.Port;
		}

		public Guid Guid { get; set; }

		public byte[] RegistrationToken { get; set; }

		public string RemoteAddress { get; set; }

		public int RemotePort { get; set; }

		/// <summary>
		/// Rebuilt on every read by parsing RemoteAddress, so a missing or malformed address throws
		/// here.
		/// </summary>
		[JsonIgnore]
		public IPEndPoint RemoteEndPoint => new IPEndPoint( IPAddress.Parse( RemoteAddress ), RemotePort );
	}
}
