using System;
using System.Reflection;
using System.Threading.Tasks;
using Asp.Versioning;
using Microsoft;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using GarmeVan.Remote.Client.Grpc.Registration;

namespace GarmeVan.Remote.Client.Controllers;

/// <summary>
///     Remote client registration.
/// </summary>
/// <seealso cref="ControllerBase" />
[ApiVersion("1.0")]
[ApiController]
[Route("Registration", Order = 1)]
[Produces("application/json")]
public class ClientRegistrationController : ControllerBase
{
	private static readonly Version ClientVersion = Assembly.GetExecutingAssembly().GetName().Version!;
	private readonly ILogger<ClientRegistrationController> _logger;
	private readonly ClientRegistrationService _service;

	/// <summary>
	///     Initializes a new instance of the <see cref="ClientRegistrationController" /> class.
	/// </summary>
	/// <param name="logger">The logger.</param>
	/// <param name="service">The registration service.</param>
	public ClientRegistrationController(ILogger<ClientRegistrationController> logger,
		ClientRegistrationService service)
	{
		_logger = logger;
		_service = service;
	}

	/// <summary>
	///     Gets the GarmeVan Remote Client auto registration Status.
	/// </summary>
	/// <returns>Status Async.</returns>
	[HttpGet]
	[Route("AutoRegistrationStatus")]
	[ProducesResponseType(statusCode: 200, type: typeof(GetAutoregistrationStatusResponse))]
	[ProducesResponseType(statusCode: 400)]
	[ProducesResponseType(statusCode: 500)]
	public async Task<IActionResult> GetAutoRegistrationStatusAsync()
	{
		var serviceResult = await _service.GetAutoregistrationStatus(
			new GetAutoregistrationStatusRequest(), null!).ConfigureAwait(false);

		return Ok(serviceResult);
	}

	/// <summary>
	///     Get registration data of Remote Client.
	/// </summary>
	/// <returns>Registration data Async.</returns>
	[HttpGet]
	[ProducesResponseType(statusCode: 200, type: typeof(GetRegistrationDataResponse))]
	[ProducesResponseType(statusCode: 400)]
	[ProducesResponseType(statusCode: 500)]
	public async Task<IActionResult> GetRegistrationDataAsync()
	{
		var serviceResult = await _service.GetRegistrationData(
			new GetRegistrationDataRequest(), null!).ConfigureAwait(false);

		return Ok(serviceResult);
	}

	/// <summary>
	///     Registers the remote client with a GarmeVan Server.
	/// </summary>
	/// <param name="request">The request.</param>
	/// <returns>Async task.</returns>
	[HttpPost]
	[ProducesResponseType(statusCode: 200, type: typeof(RegisterResponse))]
	[ProducesResponseType(statusCode: 400)]
	[ProducesResponseType(statusCode: 500)]
	public async Task<IActionResult> PostRegisterAsync([FromBody] RegisterRequest request)
	{
		Requires.NotNull(request, nameof(request));

		if (request.UserCredentials == null)
		{
			return BadRequest();
		}

		if (request.Server == null)
		{
			return BadRequest();
		}

		var serviceResult = await _service.Register(request, null!).ConfigureAwait(false);

		return Ok(serviceResult);
	}

	/// <summary>
	///     UnRegister a Remote Client.
	/// </summary>
	[HttpPut]
	[ProducesResponseType(statusCode: 200, type: typeof(UnregisterResponse))]
	[ProducesResponseType(statusCode: 400)]
	[ProducesResponseType(statusCode: 500)]
	public async Task<IActionResult> UnregisterAsync([FromBody] UnregisterRequest request)
	{
		Requires.NotNull(request, nameof(request));

		if (request.UserCredentials == null)
		{
			return BadRequest();
		}

		var serviceResult = await _service.Unregister(request, null!).ConfigureAwait(false);

		return Ok(serviceResult);
	}

	/// <summary>
	///     UnRegister a Remote Client, and following delete/remove all registration data.
	/// </summary>
	/// <returns>Async task.</returns>
	[HttpDelete]
	[ProducesResponseType(statusCode: 200, type: typeof(RemoveRegistrationDataResponse))]
	[ProducesResponseType(statusCode: 400)]
	[ProducesResponseType(statusCode: 500)]
	public async Task<IActionResult> RemoveRegistrationDataAsync([FromBody] RemoveRegistrationDataRequest request)
	{
		Requires.NotNull(request, nameof(request));

		var serviceResult = await _service.RemoveRegistrationData(request, null!).ConfigureAwait(false);

		return Ok(serviceResult);
	}

	/// <summary>
	///     Set state if a remote client validates a certificate of contacted server.
	/// </summary>
	[HttpPut]
	[Route("ValidateServerCertificate")]
	[ProducesResponseType(statusCode: 200, type: typeof(SetValidateServerCertificateResponse))]
	[ProducesResponseType(statusCode: 400)]
	[ProducesResponseType(statusCode: 500)]
	public async Task<IActionResult> SetValidateServerCertificateAsync([FromBody] SetValidateServerCertificateRequest request)
	{
		var serviceResult = await _service.SetValidateServerCertificate(request, null!).ConfigureAwait(false);

		return Ok(serviceResult);
	}
}
