/*
 * Queries a remote web server over HTTPS to decide whether a host can be used and whether its
 * domain signs in through an external provider. Every request follows the same pattern: a
 * reachability probe, then a GET on a new HttpClient whose certificate callback records a
 * rejection, so a failed handshake surfaces as CertificateValidationException instead of a plain
 * HttpRequestException. ValidateHostNameAsync, GetMachineHostInfoAsync and GetDomainInfoAsync each
 * call IsHostReachableAsync first. RequestHostInformation chains hostname validation and the
 * domain lookup, and folds every outcome and exception into a HostInformationResult.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace GarmeVan.SiteRemote
{
	public partial class RemoteServerDomainChecker
	{
		/// <summary>
		/// Sends a GET to the server's iswebserver path with a 2 second timeout and returns whether
		/// a web server answered. A timeout or cancellation throws rather than returning false.
		/// </summary>
		private async static Task<bool> IsHostReachableAsync(string serverHost, int port, bool ignoreCertificateErrors, CancellationToken cancellationToken)
		{
			string requestUri = string.Format("https://{0}:{1}/server/iswebserver", serverHost, port);
			// Captured by the validation callback below and read by the catch filter. This is how
			// a certificate rejection is told apart from other connection failures, which all
			// reach the caller as HttpRequestException.
			bool mustThrowCertificateException = false;
			HttpClientHandler httpClientHandler = new HttpClientHandler();
			httpClientHandler.ClientCertificateOptions = ClientCertificateOption.Automatic;
			httpClientHandler.ServerCertificateCustomValidationCallback = (HttpRequestMessage request, X509Certificate2 certificate, X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors) =>
			{
				if (sslPolicyErrors == System.Net.Security.SslPolicyErrors.None)
				{
					return true;
				}
				// A chain or name error is accepted only when the caller opted in. Otherwise the
				// flag is set before the handshake is refused.
				if (!ignoreCertificateErrors)
				{
					mustThrowCertificateException = true;
					return false;
				}
				return true;
			};
			using (HttpClientHandler handler = httpClientHandler)
			using (HttpClient httpClient = new HttpClient(handler))
			{
				httpClient.Timeout = TimeSpan.FromSeconds(2.0);
				using (HttpRequestMessage httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, requestUri))
				{
					HttpResponseMessage sentResponse;
					try
					{
						// Only the status code is inspected, so the call returns once headers
						// arrive instead of buffering the body.
						sentResponse = await httpClient.SendAsync(httpRequestMessage, HttpCompletionOption.ResponseHeadersRead, cancellationToken);
					}
					catch (HttpRequestException) when (mustThrowCertificateException)
					{
						throw new CertificateValidationException("Validation of certificate failed");
					}
					using (HttpResponseMessage httpResponseMessage = sentResponse)
					{
						// A 401 still proves a server is answering on this path, so it counts as
						// reachable just like any 2xx status.
						return httpResponseMessage.IsSuccessStatusCode || httpResponseMessage.StatusCode == System.Net.HttpStatusCode.Unauthorized;
					}
				}
			}
		}

		/// <summary>
		/// Asks the server how it sees its own host name and domain. It returns an empty result,
		/// whose IsValid is false because IsHostValid defaults to false, when the probe fails or
		/// the status is not a success. Malformed JSON throws.
		/// </summary>
		public async static Task<ValidateHostNameResult> ValidateHostNameAsync(string serverHost, int port, bool ignoreCertificateErrors, CancellationToken cancellationToken)
		{
			if (!await IsHostReachableAsync(serverHost, port, ignoreCertificateErrors, cancellationToken))
			{
				return new ValidateHostNameResult();
			}
			string requestUri = string.Format("https://{0}:{1}/server/networksettings/hostname", serverHost, port);
			bool mustThrowCertificateException = false;
			HttpClientHandler httpClientHandler = new HttpClientHandler();
			httpClientHandler.ClientCertificateOptions = ClientCertificateOption.Automatic;
			httpClientHandler.ServerCertificateCustomValidationCallback = (HttpRequestMessage request, X509Certificate2 certificate, X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors) =>
			{
				if (sslPolicyErrors == System.Net.Security.SslPolicyErrors.None)
				{
					return true;
				}
				if (!ignoreCertificateErrors)
				{
					mustThrowCertificateException = true;
					return false;
				}
				return true;
			};
			using (HttpClientHandler handler = httpClientHandler)
			using (HttpClient httpClient = new HttpClient(handler))
			{
				// The data requests allow 5 seconds, compared with 2 seconds for the probe.
				httpClient.Timeout = TimeSpan.FromSeconds(5.0);
				using (HttpRequestMessage httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, requestUri))
				{
					HttpResponseMessage sentResponse;
					try
					{
						sentResponse = await httpClient.SendAsync(httpRequestMessage, HttpCompletionOption.ResponseContentRead, cancellationToken);
					}
					catch (HttpRequestException) when (mustThrowCertificateException)
					{
						throw new CertificateValidationException("Validation of certificate failed");
					}
					using (HttpResponseMessage httpResponseMessage = sentResponse)
					{
						if (!httpResponseMessage.IsSuccessStatusCode)
						{
							return new ValidateHostNameResult();
						}
						string content = await httpResponseMessage.Content.ReadAsStringAsync();
						// The body is deserialized with Newtonsoft.Json into the result's
						// properties. DomainAuthentication stays Unknown if the JSON omits it.
						return JObject.Parse(content).ToObject<ValidateHostNameResult>();
					}
				}
			}
		}

		/// <summary>
		/// Fetches server info using Basic credentials built from the registration data. An
		/// unreachable host or a non-success status yields an empty result, whose IsValid is false
		/// because Host is null.
		/// </summary>
		public async static Task<GetMachineHostInfoResult> GetMachineHostInfoAsync(string serverHost, int port, bool ignoreCertificateErrors, RegistrationData registrationData, CancellationToken cancellationToken)
		{
			bool isResponsive = await IsHostReachableAsync(serverHost, port, ignoreCertificateErrors, cancellationToken);
			if (!isResponsive)
			{
				return new GetMachineHostInfoResult();
			}

			string requestUri = string.Format("https://{0}:{1}/server/info", serverHost, port);
			bool mustThrowCertificateException = false;
			HttpClientHandler httpClientHandler = new HttpClientHandler();
			httpClientHandler.ClientCertificateOptions = ClientCertificateOption.Automatic;
			httpClientHandler.ServerCertificateCustomValidationCallback = (HttpRequestMessage request, X509Certificate2 certificate, X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors) =>
			{
				if (sslPolicyErrors == System.Net.Security.SslPolicyErrors.None)
				{
					return true;
				}
				if (!ignoreCertificateErrors)
				{
					mustThrowCertificateException = true;
					return false;
				}
				return true;
			};
			using (HttpClientHandler handler = httpClientHandler)
			using (HttpClient httpClient = new HttpClient(handler))
			{
				httpClient.Timeout = TimeSpan.FromSeconds(5.0);
				using (HttpRequestMessage httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, requestUri))
				{
					// The user name is the MachineGuid prefixed with skadmin_, and the password is
					// the RegistrationToken. The pair is joined by a colon, UTF-8 encoded and then
					// Base64 encoded, as the Basic scheme requires.
					string cred = (Convert.ToBase64String(Encoding.UTF8.GetBytes(string.Format("skadmin_{0}:{1}", registrationData.MachineGuid, registrationData.RegistrationToken))) ?? string.Empty);
					httpRequestMessage.Headers.Authorization = new AuthenticationHeaderValue("Basic", cred);

					HttpResponseMessage sentResponse;
					try
					{
						sentResponse = await httpClient.SendAsync(httpRequestMessage, HttpCompletionOption.ResponseContentRead, cancellationToken);
					}
					catch (HttpRequestException) when (mustThrowCertificateException)
					{
						throw new CertificateValidationException("Validation of certificate failed");
					}
					using (HttpResponseMessage httpResponseMessage = sentResponse)
					{
						if (!httpResponseMessage.IsSuccessStatusCode)
						{
							return new GetMachineHostInfoResult();
						}
						string content = await httpResponseMessage.Content.ReadAsStringAsync();
						return JObject.Parse(content).ToObject<GetMachineHostInfoResult>();
					}
				}
			}
		}

		/// <summary>
		/// Unlike the other lookups, this returns null, not an empty object, when the host is
		/// unreachable or answers with a non-success status.
		/// </summary>
		public async static Task<DomainRequestResult> GetDomainInfoAsync(string domain, string serverHost, int port, bool ignoreCertificateErrors, CancellationToken cancellationToken)
		{
			bool isResponsive = await IsHostReachableAsync(serverHost, port, ignoreCertificateErrors, cancellationToken);
			if (!isResponsive)
			{
				return null;
			}

			// The domain identifier is placed into the query string exactly as given.
			string requestUri = string.Format("https://{0}:{1}/server/auth/GetDomainInfo?domain={2}", serverHost, port, domain);
			bool mustThrowCertificateException = false;
			HttpClientHandler httpClientHandler = new HttpClientHandler();
			httpClientHandler.ClientCertificateOptions = ClientCertificateOption.Automatic;
			httpClientHandler.ServerCertificateCustomValidationCallback = (HttpRequestMessage request, X509Certificate2 certificate, X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors) =>
			{
				if (sslPolicyErrors == System.Net.Security.SslPolicyErrors.None)
				{
					return true;
				}
				if (!ignoreCertificateErrors)
				{
					mustThrowCertificateException = true;
					return false;
				}
				return true;
			};
			using (HttpClientHandler handler = httpClientHandler)
			using (HttpClient httpClient = new HttpClient(handler))
			{
				httpClient.Timeout = TimeSpan.FromSeconds(5.0);
				using (HttpRequestMessage httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, requestUri))
				{
					HttpResponseMessage sentResponse;
					try
					{
						sentResponse = await httpClient.SendAsync(httpRequestMessage, HttpCompletionOption.ResponseContentRead, cancellationToken);
					}
					catch (HttpRequestException) when (mustThrowCertificateException)
					{
						throw new CertificateValidationException("Validation of certificate failed");
					}
					using (HttpResponseMessage httpResponseMessage = sentResponse)
					{
						if (!httpResponseMessage.IsSuccessStatusCode)
						{
							return null;
						}
						string content = await httpResponseMessage.Content.ReadAsStringAsync();
						// The server wraps the domain object in a Domain property, so the root
						// type is unwrapped here. If that property is missing, the result is null.
						return JObject.Parse(content).ToObject<DomainRequestResultRoot>().Domain;
					}
				}
			}
		}

		/// <summary>
		/// Never throws for request failures, because every exception becomes an InvalidHost
		/// result. A successful run makes at least four requests: probe and hostname, then probe
		/// and domain info when the domain uses an external provider.
		/// </summary>
		public async static Task<HostInformationResult> RequestHostInformation(string serverHost, int port, bool ignoreCertificateErrors, CancellationToken cancellationToken)
		{
			HostInformationResult result;
			try
			{
				if (string.IsNullOrEmpty(serverHost))
				{
					result = HostInformationResult.InvalidHost(HostInformationResult.InvalidHostReasons.NoHost);
				}
				else
				{
					ValidateHostNameResult validateHostNameResult = await ValidateHostNameAsync(serverHost, port, ignoreCertificateErrors, cancellationToken);
					if (!validateHostNameResult.IsValid)
					{
						// IsValid is false here, so there are two cases. First, IsHostValid is
						// true: then DomainIdentifier is set but authentication is Unknown, which
						// gives Incompatible. Second, IsHostValid is false: a null
						// DomainIdentifier gives Incompatible, and a non-null one gives
						// UnknownDomainName.
						result = HostInformationResult.InvalidHost(validateHostNameResult.IsHostValid ? HostInformationResult.InvalidHostReasons.Incompatible : ((validateHostNameResult.DomainIdentifier == null) ? HostInformationResult.InvalidHostReasons.Incompatible : HostInformationResult.InvalidHostReasons.UnknownDomainName));
					}
					else
					{
						if (validateHostNameResult.DomainAuthentication != DomainAuthentication.ExternalProvider)
						{
							result = HostInformationResult.NotEntraId;
						}
						else
						{
							// Targets the Host the server reported rather than the serverHost the
							// caller typed. EntraId is returned only if this call completes
							// without throwing, so a certificate or parse failure here still
							// yields an invalid result.
							await GetDomainInfoAsync(validateHostNameResult.DomainIdentifier, validateHostNameResult.Host, port, ignoreCertificateErrors, cancellationToken);
							result = HostInformationResult.EntraId;
						}
					}
				}
			}
			catch (CertificateValidationException)
			{
				result = HostInformationResult.InvalidHost(HostInformationResult.InvalidHostReasons.CertificateError);
			}
			catch (Exception)
			{
				result = HostInformationResult.InvalidHost(HostInformationResult.InvalidHostReasons.Unknown);
			}
			return result;
		}

		/// <summary>
		/// Either a failure carrying a reason, or a success carrying IsEntraId. Successes keep the
		/// default reason None, and failures keep IsEntraId false, so callers check
		/// InvalidHostReason against None to detect failure.
		/// </summary>
		public class HostInformationResult
		{
			/// <summary>
			/// RequestHostInformation produces only NoHost, Unknown, Incompatible, CertificateError
			/// and UnknownDomainName. None is the reason left on the two success instances.
			/// </summary>
			public enum InvalidHostReasons
			{
				None,
				NoHost,
				Unknown,
				Incompatible,
				CertificateError,
				UnknownDomainName,
				InvalidHost,
				Timeout,
				InstanceConflict,
				IncompatibleVersion,
				CommunicationFailure,
				UnsupportedVersion,
				NotSupportPasswordLogin,
				AzureADCredentialsProviderFailed
			}

			public readonly bool IsEntraId;

			public readonly InvalidHostReasons InvalidHostReason;

			/// <summary>
			/// Shared singletons: every success result returned is one of these two instances.
			/// </summary>
			public static readonly HostInformationResult NotEntraId = new HostInformationResult(false);

			public static readonly HostInformationResult EntraId = new HostInformationResult(true);

			private HostInformationResult(InvalidHostReasons reason)
			{
				InvalidHostReason = reason;
			}

			private HostInformationResult(bool existsAndIsEntraId)
			{
				IsEntraId = existsAndIsEntraId;
			}

			/// <summary>
			/// Builds a new instance for each call, unlike the shared success values.
			/// </summary>
			public static HostInformationResult InvalidHost(InvalidHostReasons reason)
			{
				return new HostInformationResult(reason);
			}
		}

		public class GetMachineHostInfoResult
		{
			public string DomainIdentifier { get; set; }

			public DomainAuthentication DomainAuthentication { get; set; }

			public string Host { get; set; }

			public int Port;

			/// <summary>
			/// Requires a non-blank Host. When a domain identifier is present, its authentication
			/// kind must also be known. With no domain, a host alone is enough.
			/// </summary>
			public bool IsValid
			{
				get
				{
					if (string.IsNullOrWhiteSpace(Host))
					{
						return false;
					}
					if (DomainIdentifier != null)
					{
						return DomainAuthentication != DomainAuthentication.Unknown;
					}
					return true;
				}
			}
		}

		public class ValidateHostNameResult
		{
			public string DomainIdentifier { get; set; }

			public bool IsHostValid { get; set; }

			public DomainAuthentication DomainAuthentication { get; set; }

			public string Host { get; set; }

			/// <summary>
			/// Mirrors GetMachineHostInfoResult.IsValid but gates on the server's IsHostValid flag
			/// instead of on Host. For example, IsHostValid true with DomainIdentifier "x" and
			/// authentication Unknown gives false.
			/// </summary>
			public bool IsValid
			{
				get
				{
					if (!IsHostValid)
					{
						return false;
					}
					if (DomainIdentifier != null)
					{
						return DomainAuthentication != DomainAuthentication.Unknown;
					}
					return true;
				}
			}
		}

		public enum DomainAuthentication
		{
			/// <summary>
			/// Being the zero value, Unknown is what a missing or unmatched JSON field leaves
			/// behind, and it makes a result with a domain invalid.
			/// </summary>
			Unknown,
			LocalProvider,
			ExternalProvider
		}

		public class DomainRequestResult
		{
			public string Identifier { get; set; }

			public string DisplayName { get; set; }

			public string Description { get; set; }

			public bool AuthenticateBeforeTeamSelect { get; set; }

			public string ProviderType { get; set; }

			public string LoginRelativeUrl { get; set; }

			public string LogoutRelativeUrl { get; set; }
		}

		/// <summary>
		/// Exists only to unwrap the Domain property in GetDomainInfoAsync's response.
		/// </summary>
		private class DomainRequestResultRoot
		{
			public DomainRequestResult Domain { get; set; }
		}
	}
}
