namespace Spooler.Options;

/// <summary>
/// The token timeout below must cover a whole print batch, not a single request.
/// </summary>
public sealed record SpoolerApiOptions
{
    /// <summary>
    /// User authentication timeout.
    /// </summary>
    public TimeSpan UserAuthenticationTimeout { get; set; } = TimeSpan.FromHours(2);

    /// <summary>
    /// Time after which the expiration token for job data should expire.
    /// </summary>
    /// <remarks>
    /// This token is used to fetch the job data on the Site Server. The token authenticates the
    /// service's request with the Site Server. The token is issued by the Client and remains valid
    /// for a certain amount of time. The timeout should be long enough to print thousands of jobs.
    /// </remarks>
    public TimeSpan JobDataTemporaryTokenExpirationTimeout { get; set; } = TimeSpan.FromHours(2);
}
