/*
 * Lets applications report their lifecycle over HTTP under the Apps route. Each request goes to
 * the in-process AppTrackerService with a null gRPC call context. Every PUT action shares one
 * guard, IsValidApplication, which returns 400 for a missing body, a missing Application or an
 * empty name. The three running-state actions add a second step: they ask the same service whether
 * the application is registered and return 404 if it is not. As a result, the service's
 * running-state methods only receive registered names. IsRegistered itself never returns 404, and
 * an unregistered name yields 200 with Registered set to false.
 */
using System.Threading.Tasks;

using Asp.Versioning;

using Grpc.Core;

using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;

using GarmeVan.Remote.Client.Grpc.ApplicaionTracking;
using GarmeVan.Remote.Client.Monitoring;

namespace GarmeVan.Remote.Client.Controllers
{
	[ApiVersion("1.0")]
	[ApiController]
	[Route("Apps", Order = 1)]
	[Produces("application/json")]
	public class AppTrackerController : ControllerBase
	{
		private readonly ILogger<ClientRegistrationController> _logger;
		private readonly AppTrackerService _service;

		public AppTrackerController (ILogger<ClientRegistrationController> logger, AppTrackerService service)
		{
			_logger = logger;
			_service = service;
		}

		[HttpPut]
		[Route("NotifyStarted")]
		[ProducesResponseType (200, Type = typeof(NotifyStartedResponse))]
		[ProducesResponseType (400)]
		public async Task<IActionResult> PutNotifyStartedAsync ([FromBody] NotifyStartedRequest request)
		{
			// Registration is not checked here, unlike in the running-state actions, so any
			// request with a named application is forwarded.
			if (request is null || !IsValidApplication(request.Application))
			{
				return BadRequest();
			}

			var response = await _service.NotifyStarted(request, default(ServerCallContext));
			return Ok(response);
		}

		[HttpPut]
		[Route("NotifyClosed")]
		[ProducesResponseType (200, Type = typeof(NotifyClosedResponse))]
		[ProducesResponseType (400)]
		public async Task<IActionResult> PutNotifyClosedAsync ([FromBody] NotifyClosedRequest request)
		{
			if (request is null || !IsValidApplication(request.Application))
			{
				return BadRequest();
			}

			var response = await _service.NotifyClosed(request, default(ServerCallContext));
			return Ok(response);
		}

		[HttpPut]
		[Route("NotifyCrashed")]
		[ProducesResponseType (200, Type = typeof(NotifyCrashedResponse))]
		[ProducesResponseType (400)]
		public async Task<IActionResult> PutNotifyCrashedAsync ([FromBody] NotifyCrashedRequest request)
		{
			if (request is null || !IsValidApplication(request.Application))
			{
				return BadRequest();
			}

			var response = await _service.NotifyCrashed(request, default(ServerCallContext));
			return Ok(response);
		}

		/// <summary>
		/// Notify idle.
		/// </summary>
		/// <returns>The task result contains the additional information for the response.</returns>
		/// <param name="request">Request.</param>
		[HttpPut]
		[Route("NotifyIdle")]
		[ProducesResponseType (200, Type = typeof(NotifyIdleResponse))]
		[ProducesResponseType (400)]
		public async Task<IActionResult> PutNotifyIdleAsync ([FromBody] NotifyIdleRequest request)
		{
			if (request is null || !IsValidApplication(request.Application))
			{
				return BadRequest();
			}

			var response = await _service.NotifyIdle(request, default(ServerCallContext));
			return Ok(response);
		}

		[HttpPut]
		[Route("NotifyIdleResumed")]
		[ProducesResponseType (200, Type = typeof(NotifyIdleResumedResponse))]
		[ProducesResponseType (400)]
		public async Task<IActionResult> PutNotifyIdleResumedAsync ([FromBody] NotifyIdleResumedRequest request)
		{
			if (request is null || !IsValidApplication(request.Application))
			{
				return BadRequest();
			}

			var response = await _service.NotifyIdleResumed(request, default(ServerCallContext));
			return Ok(response);
		}

		[HttpPut]
		[Route("NotifyEvent")]
		[ProducesResponseType (200, Type = typeof(NotifyEventResponse))]
		[ProducesResponseType (400)]
		public async Task<IActionResult> PutNotifyEventAsync ([FromBody] NotifyEventRequest request)
		{
			if (request is null || !IsValidApplication(request.Application))
			{
				return BadRequest();
			}

			var response = await _service.NotifyEvent(request, default(ServerCallContext));
			return Ok(response);
		}

		[HttpGet]
		[Route("{applicationName}/RunningStateStamp")]
		[ProducesResponseType (200, Type = typeof(GetRunningStateStampResponse))]
		[ProducesResponseType (400)]
		[ProducesResponseType (404)]
		public async Task<IActionResult> GetRunningStateStampAsync (string applicationName)
		{
			// The name comes from the path, so GET Apps/MyApp/RunningStateStamp gives "MyApp".
			if (string.IsNullOrEmpty(applicationName))
			{
				return BadRequest();
			}

			// An unregistered name stops here with 404, so each successful request makes two
			// service calls: IsRegistered, then GetRunningStateStamp.
			if (!await IsApplicationRegisteredAsync(applicationName))
			{
				return NotFound();
			}

			// The service expects a request object, so the path value is wrapped in a new
			// Applicaion that carries only the name.
			var request = new GetRunningStateStampRequest( )
			{
				Application = new Applicaion() { Name = applicationName }
			};
			var response = await _service.GetRunningStateStamp(request, default(ServerCallContext));
			return Ok(response);
		}

		[HttpPut]
		[Route("NotifyRunningState")]
		[ProducesResponseType (200, Type = typeof(NotifyRunningStateResponse))]
		[ProducesResponseType (400)]
		[ProducesResponseType (404)]
		public async Task<IActionResult> PutNotifyRunningStateAsync ([FromBody] NotifyRunningStateRequest request)
		{
			if (request is null || !IsValidApplication(request.Application))
			{
				return BadRequest();
			}

			// Validation must run before this line, because the overload used here reads
			// request.Application.Name, which IsValidApplication has just checked is non-null and
			// non-empty.
			if (!await IsApplicationRegisteredAsync(request.Application))
			{
				return NotFound();
			}

			var response = await _service.NotifyRunningState(request, default(ServerCallContext)) .ConfigureAwait(false);
			return Ok(response);
		}

		[HttpPut]
		[Route("RemoveRunningState")]
		[ProducesResponseType (200, Type = typeof(RemoveRunningStateResponse))]
		[ProducesResponseType (400)]
		[ProducesResponseType (404)]
		public async Task<IActionResult> PutRemoveRunningStateAsync ([FromBody] RemoveRunningStateRequest request)
		{
			if (request is null || !IsValidApplication(request.Application))
			{
				return BadRequest();
			}

			// Applies the same registration gate as NotifyRunningState, so removing state for an
			// unknown application returns 404 without reaching RemoveRunningState.
			if (!await IsApplicationRegisteredAsync(request.Application))
			{
				return NotFound();
			}

			var response = await _service.RemoveRunningState(request, default(ServerCallContext));
			return Ok(response);
		}

		[HttpGet]
		[Route("{applicationName}/IsRegistered")]
		[ProducesResponseType (200, Type = typeof(IsRegisteredResponse))]
		[ProducesResponseType (400)]
		[ProducesResponseType (500)]
		public async Task<IActionResult> GetIsRegisteredAsync (string applicationName)
		{
			if (string.IsNullOrEmpty(applicationName))
			{
				return BadRequest();
			}

			var request = new IsRegisteredRequest()
			{
				Application = new Applicaion() { Name = applicationName }
			};
			// Returns the service reply unchanged, including Registered set to false, so this
			// route serves as a lookup rather than a gate.
			var response = await _service.IsRegistered(request, default(ServerCallContext));
			return Ok(response);
		}

		/// <summary>
		/// Returns true only for a non-null application with a non-empty name; a whitespace-only
		/// name such as " " still passes.
		/// </summary>
		private static bool IsValidApplication(Applicaion application)
		{
			return application is not null && !string.IsNullOrEmpty(application.Name);
		}

		/// <summary>
		/// Forwards only the name, so callers must validate the application first; a null argument
		/// would throw on .Name.
		/// </summary>
		private Task<bool> IsApplicationRegisteredAsync(Applicaion application) => IsApplicationRegisteredAsync(application.Name);

		/// <summary>
		/// Builds the same IsRegisteredRequest as GetIsRegisteredAsync and reduces the reply to its
		/// Registered flag.
		/// </summary>
		private async Task<bool> IsApplicationRegisteredAsync(string applicationName)
		{
			var request = new IsRegisteredRequest()
			{
				Application = new Applicaion() { Name = applicationName }
			};
			var isRegisteredResponse = await _service.IsRegistered(request, default(ServerCallContext));
			return isRegisteredResponse.Registered;
		}
	}
}
