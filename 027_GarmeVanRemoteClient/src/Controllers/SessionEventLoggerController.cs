using System.Threading.Tasks;
using Asp.Versioning;
using Microsoft;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using GarmeVan.Remote.Client.Grpc.SessionEvents;
using GarmeVan.Remote.Client.Monitoring;

namespace GarmeVan.Remote.Client.Controllers;

/// <summary>
///     API Controller for session events.
/// </summary>
/// <seealso cref="ControllerBase" />
[ApiVersion("1.0")]
[ApiController]
[Route("SessionEvents", Order = 1)]
[Produces("application/json")]
public class SessionEventLoggerController : ControllerBase
{
	private readonly ILogger<SessionEventLoggerController> _logger;
	private readonly SystemEventLoggerService _service;

	/// <summary>
	///     Initializes a new instance of the <see cref="SessionEventLoggerController" /> class.
	/// </summary>
	/// <param name="logger">The logger.</param>
	/// <param name="service">The event logger service.</param>
	public SessionEventLoggerController(ILogger<SessionEventLoggerController> logger,
		SystemEventLoggerService service)
	{
		_logger = logger;
		_service = service;
	}

	/// <summary>
	/// Add/Writes an custom Windows Event to the Windows Event Log.
	/// </summary>
	/// <param name="request">The request data for an event entry.</param>
	/// <returns>Async task.</returns>
	[HttpPost]
	[ProducesResponseType(statusCode: 200, type: typeof(AddSessionEventResponse))]
	[ProducesResponseType(statusCode: 400)]
	public async Task<IActionResult> PostAddAsync([FromBody] AddSessionEventRequest request)
	{
		if (request == null || string.IsNullOrEmpty(request.Source))
		{
			return BadRequest();
		}

		var serviceResponse = await _service.Add(request, null!).ConfigureAwait(false);

		return Ok(serviceResponse);
	}
}
