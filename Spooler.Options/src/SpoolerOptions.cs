using System;
using System.Collections.Generic;
using WelsaRio.Api.Spooler.Models;

namespace Spooler.Options;

/// <summary>
/// Record type, so two instances compare equal when every property matches. Collection properties
/// such as AvailableFeatures are compared by reference, not by their items. Every property has a
/// public setter, so configuration binding can fill it. Unset nullable strings stay null, and the
/// defaults below apply when a key is missing. HostUserInterface gates UserInterfacePort, so
/// changing the port alone never starts the interface.
/// </summary>
public sealed record SpoolerOptions
{
    /// <summary>
    /// Unique identifier of the Spooler instance.
    /// </summary>
    public Guid Guid { get; set; } = Guid.Empty;

    /// <summary>
    /// Size of buffer (in bytes) to be used when transferring data.
    /// </summary>
    public int BufferSize { get; set; } = 1064 * 1024;

    /// <summary>
    /// Port on which the internal HTTP server for user interface host will listen.
    /// </summary>
    public int UserInterfacePort { get; set; } = 25480;

    /// <summary>
    /// Hosts the user interface for spooler.
    /// If set to false, the <see cref="UserInterfacePort"/> has no effect.
    /// </summary>
    public bool HostUserInterface { get; set; } = true;

    /// <summary>
    /// Cache accepted user provided credentials.
    /// </summary>
    public bool CacheCredentials { get; set; } = true;

    /// <summary>
    /// Gets or sets a value that determines whether the feedback button is enabled.
    /// </summary>
    public bool EnableFeedbackForm { get; set; } = false;

    /// <summary>
    /// Enable the management of job queues, including preview, restart and delete jobs.
    /// </summary>
    public bool EnableQueueManagementInClient { get; set; } = false;

    /// <summary>
    /// Gets or sets the mode at which spooler launches spooler client.
    /// </summary>
    public SpoolerMode Mode { get; set; } = SpoolerMode.Desktop;

    /// <summary>
    /// Directory to look for spooler driver configuration and supporting files.
    /// </summary>
    public string? DriverConfigurationFolderPath { get; set; }

    /// <summary>
    /// The name of the driver used to print.
    /// </summary>
    public string? DriverName { get; set; }

    /// <summary>
    /// Path to the driver configuration file.
    /// </summary>
    public string? DriverConfigurationFileName { get; set; }


    /// <summary>
    /// Set to false to disable offline printing.
    /// </summary>
    public bool OfflinePrintEnabled { get; set; } = false;

    /// <summary>
    /// The time in seconds in which the available server-side devices will be refreshed.
    /// </summary>
    public int OfflinePrintAvailableServersideDevicesRefreshInterval { get; set; } = 30;

    /// <summary>
    /// The maximum number of offline devices.
    /// </summary>
    public int MaximumOfflinePrinters { get; set; } = 500;

    /// <summary>
    /// The directory where offline devices are stored.
    /// </summary>
    public string DeviceRepositoryPath { get; set; } = "Devices";

    /// <summary>
    /// The file with the information about last used offline devices.
    /// </summary>
    public string LastUsedDevicesFileName { get; set; } = "last_used_devices";

    /// <summary>
    /// Path to the folder where Spooler will store its databases.
    /// Empty by default (such folder won't be used since there is no persistent data).
    /// </summary>
    public string DatabaseDirectoryPath { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets a value indicating whether event engine is enabled.
    /// </summary>
    public bool EventEngineEnabled { get; set; } = false;

    /// <summary>
    /// Gets or sets a value indicating whether to start the Spooler Client section.
    /// </summary>
    public bool? StartSpoolerClient { get; set; }

    /// <summary>
    /// Enables S3 exposure and service integration.
    /// </summary>
    public bool EnableFarRoaming { get; set; } = false;

    /// <summary>
    /// No default is assigned, so this holds whatever configuration binding supplies for the
    /// Branding section. Callers must not assume a populated instance exists when that section is
    /// absent.
    /// </summary>
    public Branding Branding { get; set; }

    /// <summary>
    /// Require validation of client's JWT tokens.
    /// </summary>
    public bool RequireClientJwtAuthentication { get; set; } = false;

    /// <summary>
    /// Require the client JWT tokens to contain the specified scopes.
    /// </summary>
    public string? RequiredScope { get; set; } = null;

    /// <summary>
    /// The tenant identifier.
    /// </summary>
    public string? TenantId { get; set; } = null;

    /// <summary>
    /// The claim type for the tenant identifier.
    /// </summary>
    public string? TenantIdClaimType { get; set; } = null;

    /// <summary>
    /// Gets or sets the available features.
    /// <remarks>
    /// Overwrites the list of features returned by the server.
    /// Use this option only for testing or troubleshooting purposes.
    /// </remarks>
    /// </summary>
    public ICollection<Features>? AvailableFeatures { get; set; } = null;
}
