using System.Threading.Tasks;
using Asp.Versioning;
using Microsoft;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using GarmeVan.Remote.Client.Grpc.Configurations;
using GarmeVan.Remote.Client.Monitoring;

namespace GarmeVan.Remote.Client.Controllers;

/// <summary>
///     API Controller for a GarmeVan Remote Client Configurations.
/// </summary>
/// <seealso cref="Controller" />
[ApiVersion("1.0")]
[ApiController]
[Route("[controller]", Order = 1)]
[Produces("application/json")]
public class ConfigurationsController : Controller
{
	private readonly ILogger<ConfigurationsController> _logger;
	private readonly ConfigurationsService _service;

	/// <summary>
	///     Initializes a new instance of the <see cref="ConfigurationsController" /> class.
	/// </summary>
	/// <param name="logger">The logger.</param>
	/// <param name="service">The configurations service.</param>
	public ConfigurationsController(ILogger<ConfigurationsController> logger, ConfigurationsService service)
	{
		_logger = logger;
		_service = service;
	}

	/// <summary>
	///     Gets the default configuration.
	/// </summary>
	/// <param name="request">The request.</param>
	/// <returns>The default configuration.</returns>
	[HttpGet]
	public async Task<IActionResult> GetDefaultAsync([FromQuery] GetDefaultRequest request)
	{
		var response = await _service.GetDefault(request, null!);

		return Ok(response);
	}

	/// <summary>
	///     Sets an default configuration as GarmeVan Remote Client configuration Base64 string data.
	/// </summary>
	/// <returns>Async task.</returns>
	[HttpPut]
	[ProducesResponseType(statusCode: 400)]
	public async Task<IActionResult> PutDefaultAsync([FromBody] SetDefaultRequest request)
	{
		if (request is not { DataAsBase64String.Length: > 0 })
		{
			return BadRequest();
		}

		var serviceResult = await _service.SetDefault(request, null!).ConfigureAwait(false);

		return Ok(serviceResult);
	}
}
