/*
 * Checks the license status every ten minutes through the base checker and reacts to each change
 * by logging it and setting the runtime's emergency mode or the trial watermark. The base class
 * gets a service proxy resolved from the container by name. The status query is overridden to
 * answer NotRegistered without asking the service while the remote module is unregistered.
 */
using System;
using GarmeVan.Common.Contracts;
using GarmeVan.Common.Contracts.Service;
using GarmeVan.Modules.Contracts.Areas;
using GarmeVan.Modules.Contracts.Logger;
using GarmeVan.Modules.Contracts.SiteRemote;
using GarmeVan.Runtime.Watermark;
using DryIoc;
using JsonRPC;

/// <summary>
///     Handles license changes of SiteRemote.
/// </summary>
internal sealed class LicenseWatcher : LicenseCheckerBase
{
    private readonly ISiteRemote _siteRemote;
    private readonly IRuntime _runtime;
    private readonly ILogger _logger;
    private readonly Watermark _watermark;

    /// <summary>
    ///     Creates a new instance of <see cref="LicenseWatcher" />.
    /// </summary>
    /// <param name="runtime">GarmeVan's runtime.</param>
    /// <param name="areas">The areas manager of GarmeVan.</param>
    /// <param name="logger">GarmeVan's logger.</param>
    /// <param name="siteRemote">The SiteRemote module.</param>
    /// <param name="container">The container of GarmeVan.</param>
    public LicenseWatcher(IRuntime runtime, IAreas areas, ILogger logger, ISiteRemote siteRemote, IContainer container) : base(
        TimeSpan.FromMinutes(10),
        CreateSiteRemoteServiceProxy(container),
        StringTable.aud(-1276466067))
    {
        _siteRemote = siteRemote;
        _runtime = runtime;
        _logger = logger;
        // Without an areas manager no watermark exists, so a Trial status then changes nothing
        // visible.
        if (areas != null)
            _watermark = new Watermark(areas);
    }

    private static IGarmeVanServiceSecureData CreateSiteRemoteServiceProxy(IContainer container)
    {
        return container.Resolve<MessageClient>(StringTable.aud(-1276466171)).GetProxy<IGarmeVanServiceSecureData>();
    }

    /// <summary>Gets the current license status.</summary>
    protected override LicenseStatus QueryLicenseStatus()
    {
        // A null remote module or null registration data counts as not registered. The service is
        // queried only once registration is confirmed.
        return _siteRemote?.RegistrationData?.IsRegistered == true
            ? base.QueryLicenseStatus()
            : LicenseStatus.NotRegistered;
    }

    /// <summary>Is called when the license status changes.</summary>
    /// <param name="licenseStatus">The new license status.</param>
    protected override void OnLicenseStatusChanged(LicenseStatus licenseStatus)
    {
        if (_logger == null)
            return;

        // A default status means no status was known yet, so the first report and later changes
        // are logged with different messages.
        if (LastKnownLicenseStatus == default)
            _logger.Verbose(string.Format(StringTable.aud(-1276466115), licenseStatus));
        else
            _logger.Verbose(string.Format(StringTable.aud(-1276465961), licenseStatus));

        Emergency(licenseStatus);
    }

    /// <summary>
    ///     Puts GarmeVan into emergency mode if no license was found or in case that
    ///     the license is invalid.
    /// </summary>
    /// <param name="licenseStatus">The current license status of GarmeVan.</param>
    private void Emergency(LicenseStatus licenseStatus)
    {
        // True when the current mode is one of the four license modes this method sets.
        bool inEmergencyMode = _runtime.CurrentEmergencyMode == EmergencyMode.NotRegistered ||
                               _runtime.CurrentEmergencyMode == EmergencyMode.NotFound ||
                               _runtime.CurrentEmergencyMode == EmergencyMode.LocalLicenseExpired ||
                               _runtime.CurrentEmergencyMode == EmergencyMode.Invalid;

        // Any other mode except None, including Offline, is left as it is, and the watermark is
        // not touched.
        if (_runtime.CurrentEmergencyMode != EmergencyMode.None && !inEmergencyMode)
            return;

        // Worked cases: with the mode at None, a Trial status shows the watermark. With the mode
        // at NotFound, a status not listed here resets the mode to None and leaves the watermark
        // unchanged on that call.
        if (licenseStatus == LicenseStatus.NotRegistered)
            _runtime.CurrentEmergencyMode = EmergencyMode.NotRegistered;
        else if (licenseStatus == LicenseStatus.NotFound)
            _runtime.CurrentEmergencyMode = EmergencyMode.NotFound;
        else if (licenseStatus == LicenseStatus.Invalid)
            _runtime.CurrentEmergencyMode = EmergencyMode.Invalid;
        else if (licenseStatus == LicenseStatus.LocalLicenseExpired)
            _runtime.CurrentEmergencyMode = EmergencyMode.LocalLicenseExpired;
        else if (licenseStatus == LicenseStatus.NoService)
            _runtime.CurrentEmergencyMode = EmergencyMode.Offline;
        else if (inEmergencyMode)
            _runtime.CurrentEmergencyMode = EmergencyMode.None;
        else if (licenseStatus == LicenseStatus.Trial)
            _watermark?.Show();
        else
            _watermark?.Hide();
    }

    /// <summary>Releases all resources allocated.</summary>
    public override void Dispose()
    {
        // The watermark is released before the base checker.
        _watermark?.Dispose();
        base.Dispose();
    }
}
