/*
 * Accepts client log messages over HTTP and hands them to the in-process
 * ClientMessageLoggerService with a null gRPC call context, then returns the service's reply. The
 * same action answers on both the plain Messages route and the versioned route, for example POST
 * v1.0/Messages.
 */
using System;
using System.Threading.Tasks;

using Asp.Versioning;

using Grpc.Core;

using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;

using Dralevio;

using GarmeVan.Remote.Client.Grpc.LogMessages;
using GarmeVan.Remote.Client.Monitoring;

namespace GarmeVan.Remote.Client.Controllers
{
	[ApiVersion("1.0")]
	[ApiController]
	[Route("Messages", Order = 1)]
	[Route("v{version:apiVersion}/Messages", Order = 2)]
	[Produces("application/json")]
	public class ClientMessagesController : ControllerBase
	{
		private readonly ILogger<ClientMessagesController> _logger;
		private readonly ClientMessageLoggerService _service;

		public ClientMessagesController(ILogger<ClientMessagesController> logger, ClientMessageLoggerService service)
		{
			 _logger = logger;
			 _service = service;
		}

		[HttpPost]
		[ProducesResponseType (200, Type = typeof(AddClientLogMessageResponse))]
		[ProducesResponseType (400)]
		public async Task<IActionResult> PostAddAsync ([FromBody] AddClientLogMessageRequest request)
		{
			// A request whose Message is null is rejected with 400 before the service is called;
			// no other field is checked here.
			if (request is null || request.Message is null)
			{
				return BadRequest();
			}

			var response = await _service.Add(request, default(ServerCallContext)) .ConfigureAwait(false);
			return Ok(response);
		}
	}
}
