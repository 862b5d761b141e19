using System.Threading.Tasks;
using Asp.Versioning;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Dralevio.Longinus.Client.Net;
using GarmeVan.Remote.Client.Grpc.ApplicationJobs;
using GarmeVan.Remote.Client.States;

namespace GarmeVan.Remote.Client.Controllers;

/// <summary>
///     API states of Remote Client
/// </summary>
/// <seealso cref="ControllerBase" />
[ApiVersion("1.0")]
[ApiController]
[Route("States", Order = 1)]
[Produces("application/json")]
public class StatesController : ControllerBase
{
	private readonly IClient _client;
	private readonly ILogger<StatesController> _logger;

	/// <summary>
	///     Initializes a new instance of the <see cref="StatesController" /> class.
	/// </summary>
	/// <param name="logger">The logger.</param>
	/// <param name="client">The standard client.</param>
	public StatesController(ILogger<StatesController> logger, IClient client)
	{
		_logger = logger;
		_client = client;
	}

	/// <summary>
	///     Current connection state.
	/// </summary>
	/// <returns>The connection state to the server.</returns>
	[HttpGet("ConnectionToServer")] 
	[ProducesResponseType(statusCode: 200, type: typeof(GetConnectionToServerResponse))]
	public async Task<GetConnectionToServerResponse> GetConnectionToServerAsync()
	{
		return new GetConnectionToServerResponse
		{
			IsConnected = _client.IsConnectedToServer,
			IsConnectionFailed = _client.IsConnectionToServerFailed,
			IsSynchronizationFinished = _client.IsSklStateSynchronizationFinished
		};
	}
}
