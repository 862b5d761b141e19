/*
 * Lets a server error set its own retry delay. Content parsed as whole seconds is used, so "30"
 * gives 30 seconds, while missing or unparsable content falls back to the base policy's
 * OnServerError timeout.
 */
using System;
using System.Xml;
using Dralevio.Framework.Net.DataSources;
using Dralevio.Framework.Net.Messaging;

internal sealed class ServerRetryPolicy : SendingPolicy, ISendingPolicy
{
	public ServerRetryPolicy(TimeSpan timeout1, TimeSpan timeout2, TimeSpan timeout3, TimeSpan timeout4, TimeSpan timeout5) :
		base(timeout1, timeout2, timeout3, timeout4, timeout5)
	{ }

	TimeSpan ISendingPolicy.OnServerError(ServerException exception, string target)
	{
		TimeSpan retryTimeout;

		if (exception.Content != null)
		{
			try
			{
				retryTimeout = TimeSpan.FromSeconds(XmlConvert.ToInt32(exception.Content.ToString()));
			}
			catch (Exception)
			{
				retryTimeout = this.OnServerError(exception, target);
			}
		}
		else
			return this.OnServerError(exception, target);

		return retryTimeout;
	}
}
