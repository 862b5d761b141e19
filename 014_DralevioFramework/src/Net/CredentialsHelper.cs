using System;
using System.Net;
using Microsoft;

namespace Dralevio.Framework.Net
{
	/// <summary>
	/// Provides a helper to work with there <see cref="NetworkCredential"/> wrapper objects.
	/// </summary>
	public static class CredentialsHelper
	{
		/// <summary>
		/// Creates a new <see cref="NetworkCredential"/> from the <paramref name="machineGuid"/> and <paramref name="registrationToken"/> values.
		/// </summary>
		public static ICredentials CreateMachineNetworkCredentials(Guid machineGuid, byte[] registrationToken)
		{
			Requires.NotNull(registrationToken, nameof(registrationToken));

			return new NetworkCredential("machine:" + machineGuid.ToString(), Convert.ToBase64String(registrationToken));
		}

		/// <summary>
		/// Creates a new network credentials from the <paramref name="userName"/> and <paramref name="password"/>.
		/// </summary>
		public static ICredentials CreateNetworkCredentials(string userName, string password)
		{
			return new NetworkCredential("password:" + userName, password);
		}

		/// <summary>
		/// Creates a new network credentials from the <paramref name="userToken"/>.
		/// </summary>
		public static ICredentials CreateNetworkCredentials(string userToken)
		{
			return new NetworkCredential("token:" + userToken, string.Empty);
		}

		/// <summary>
		/// Creates a new network credentials from the <paramref name="userName"/> and <see cref="JwtToken"/>.
		/// </summary>
		public static ICredentials CreateNetworkCredentials(string userName, JwtToken jwtToken)
		{
			return new NetworkCredential("jwt:" + userName, jwtToken.Token);
		}

		/// <summary>
		/// Creates a new network credentials from the <paramref name="userName"/> and <paramref name="passwordHash"/>.
		/// </summary>
		public static ICredentials CreateNetworkCredentials(string userName, byte[] passwordHash)
		{
			return new NetworkCredential("hash:" + userName, Convert.ToBase64String(passwordHash));
		}

		/// <summary>
		/// Creates a new semser service network credentials from the <paramref name="serviceName"/> and <paramref name="password"/>.
		/// </summary>
		public static ICredentials CreateServiceNetworkCredentials(string serviceName, string password)
		{
			return new NetworkCredential("service:" + serviceName, password);
		}


		/// <summary>
		/// HttpListener splits Basic "user:password" at the first ':', so "machine:{guid}" arrives as name "machine"
		/// with password "{guid}:{token}": joins the prefixed name back.
		/// </summary>
		private static HttpListenerBasicIdentity Rejoin(HttpListenerBasicIdentity identity)
		{
			int sep = identity.Name.IndexOf(':') < 0 && identity.Password != null ? identity.Password.IndexOf(':') : -1;
			return sep < 0 ? identity : new HttpListenerBasicIdentity(identity.Name + ":" + identity.Password.Substring(0, sep), identity.Password.Substring(sep + 1));
		}

		/// <summary>
		/// Check if identity is used with machine credentials.
		/// </summary>
		public static bool IsMachineCredentials(HttpListenerBasicIdentity identity)
		{
			Requires.NotNull(identity, nameof(identity));
			identity = Rejoin(identity);

			return identity.Name.StartsWith("machine:", StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Check if identity is used with user credentials.
		/// </summary>
		public static bool IsUserCredentials(HttpListenerBasicIdentity identity)
		{
			Requires.NotNull(identity, nameof(identity));
			identity = Rejoin(identity);

			return
				identity.Name.StartsWith("password:", StringComparison.OrdinalIgnoreCase) ||
				identity.Name.StartsWith("hash:", StringComparison.OrdinalIgnoreCase) ||
				identity.Name.StartsWith("token:", StringComparison.OrdinalIgnoreCase) ||
				identity.Name.StartsWith("jwt:", StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Check if identity is used with service credentials.
		/// </summary>
		public static bool IsServiceCredentials(HttpListenerBasicIdentity identity)
		{
			Requires.NotNull(identity, nameof(identity));
			identity = Rejoin(identity);

			return identity.Name.StartsWith("service:", StringComparison.OrdinalIgnoreCase);
		}



		/// <summary>
		/// Converts <paramref name="identity"/> to <see cref="MachineCredentials"/>.
		/// </summary>
		public static MachineCredentials CreateMachineCredentials(HttpListenerBasicIdentity identity, System.Net.IPEndPoint remoteEndPoint)
		{
			Requires.NotNull(identity, nameof(identity));
			identity = Rejoin(identity);

			if (identity.Name.StartsWith("machine:", StringComparison.OrdinalIgnoreCase))
			{
				string machineGuidText = identity.Name.Substring(8);
				byte[] registrationToken = Convert.FromBase64String(identity.Password);
				return new MachineCredentials(Guid.Parse(machineGuidText), registrationToken, remoteEndPoint);
			}

			throw new ArgumentException("To create machine credentials name should starts with 'machine:'.");
		}

		/// <summary>
		/// Converts <paramref name="identity"/> to <see cref="ServiceCredentials"/>.
		/// </summary>
		public static ServiceCredentials CreateServiceCredentials(HttpListenerBasicIdentity identity)
		{
			Requires.NotNull(identity, nameof(identity));
			identity = Rejoin(identity);

			if (identity.Name.StartsWith("service:", StringComparison.OrdinalIgnoreCase))
			{
				return new ServiceCredentials(identity.Name.Substring(8), identity.Password);
			}

			throw new ArgumentException("To create service network credentials name should starts with 'service:'.");
		}

		/// <summary>
		/// Converts <paramref name="identity"/> to <see cref="UserCredentials"/>.
		/// </summary>
		public static UserCredentials CreateUserCredentials(HttpListenerBasicIdentity identity)
		{
			Requires.NotNull(identity, nameof(identity));
			identity = Rejoin(identity);

			string prefix = "password:";
			if (identity.Name.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
			{
				return new UserCredentials(identity.Name.Substring(prefix.Length), identity.Password);
			}

			prefix = "hash:";
			if (identity.Name.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
			{
				string userName = identity.Name.Substring(prefix.Length);
				byte[] passwordHash = Convert.FromBase64String(identity.Password);
				return new UserCredentials(userName, passwordHash);
			}

			prefix = "token:";
			if (identity.Name.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
			{
				return new UserCredentials(identity.Name.Substring(prefix.Length));
			}

			prefix = "jwt:";
			if (identity.Name.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
			{
				return new UserCredentials(identity.Name.Substring(prefix.Length), new JwtToken(identity.Password));
			}

			throw new ArgumentException("To create user credentials name should starts with 'password:', 'hash:', 'token:' or 'jwt:'.");
		}
	}
}
