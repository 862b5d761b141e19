/*
 * Builds a HubClient around the given connection after checking that the connection is not null.
 */
using Microsoft;
using Dralevio.Framework.Net.Security;

namespace Dralevio.Framework.Net.Hubs
{
	public class HubClientFactory : IHubClientFactory
	{
		public HubClientFactory()
		{
		}

		public IHubClient Create(IHubConnection connection, ISecurityContext context)
		{
			Requires.NotNull(connection, nameof(connection));

			return new HubClient(connection);
		}
	}
}
