/*
 * Carries an authentication outcome: a login of type T, a success flag, and a failure status with
 * text.
 */
using System.Net;

namespace Dralevio.Framework.Net.Messaging
{
	public class AuthenticationResult<T>
	{
		public AuthenticationResult()
		{
		}

		public T Login { get; set; }

		public bool IsAuthenticated { get; set; }

		public HttpStatusCode FailureReason { get; set; }

		public string ErrorText { get; set; }
	}
}
