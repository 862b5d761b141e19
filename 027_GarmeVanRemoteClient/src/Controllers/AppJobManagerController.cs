/*
 * Exposes job-manager operations over HTTP under the Jobs route. Each action forwards its request
 * to the in-process AppJobManagerService and passes no gRPC call context, since
 * default(ServerCallContext) is null. Each action checks its input first and returns 400 before
 * the service is touched. Otherwise it wraps the service reply in a 200. The two POST actions turn
 * an ArgumentOutOfRangeException from the service into 404, so the caller sees "not found" rather
 * than a server error.
 */
using System;
using System.Threading.Tasks;

using Asp.Versioning;

using Grpc.Core;

using Microsoft;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;

using GarmeVan.Remote.Client.Grpc.ApplicationJobs;
using GarmeVan.Remote.Client.Monitoring;

namespace GarmeVan.Remote.Client.Controllers
{
	[ApiVersion("1.0")]
	[ApiController]
	[Route("Jobs", Order = 1)]
	[Produces("application/json")]
	public class AppJobManagerController : ControllerBase
	{
		private readonly ILogger<AppJobManagerController> _logger;
		private readonly AppJobManagerService _service;

		public AppJobManagerController (ILogger<AppJobManagerController> logger, AppJobManagerService service)
		{
			_logger = logger;
			_service = service;
		}

		[HttpGet]
		[Route("{methodPrefix}")]
		[ProducesResponseType (200, Type = typeof(GetResponse))]
		[ProducesResponseType (400)]
		public async Task<IActionResult> GetAsync (string methodPrefix)
		{
			if (string.IsNullOrEmpty(methodPrefix))
			{
				return BadRequest();
			}

			// GET Jobs/Update sends "Update" as the method prefix to the service.
			var jobs = await _service.Get(new GetRequest() { MethodPrefix = methodPrefix }, default(ServerCallContext)) .ConfigureAwait(false);
			return Ok(jobs);
		}

		[HttpPost("MarkAsReceived")]
		[ProducesResponseType (200, Type = typeof(MarkJobAsReceivedResponse))]
		[ProducesResponseType (400)]
		public async Task<IActionResult> PostMarkAsReceivedAsync ([FromBody] MarkJobAsReceivedRequest request)
		{
			Requires.NotNull(request, nameof(request));

			// A body without an Ids list is rejected here, but an empty list passes through to the
			// service.
			if (request.Ids is null)
			{
				return BadRequest();
			}

			try
			{
				// Only ArgumentOutOfRangeException is mapped to 404, and any other exception from
				// the service propagates.
				var response = await _service.MarkJobAsReceived(request, default(ServerCallContext)) .ConfigureAwait(false);
				return Ok(response);
			}
			catch (ArgumentOutOfRangeException)
			{
				return NotFound();
			}
		}

		[HttpPost("SetResponse")]
		[ProducesResponseType (200, Type = typeof(SetJobResponseResponse))]
		[ProducesResponseType (400)]
		[ProducesResponseType (500)]
		public async Task<IActionResult> PostSetResponseAsync ([FromBody] SetJobResponseRequest request)
		{
			// Both the request and its Response payload must be present before the service is
			// called.
			if (request is null || request.Response is null)
			{
				return BadRequest();
			}

			try
			{
				var response = await _service.SetJobResponse(request, default(ServerCallContext)) .ConfigureAwait(false);
				return Ok(response);
			}
			catch (ArgumentOutOfRangeException)
			{
				return NotFound();
			}
		}
	}
}
