using System;

namespace Spooler.Options;

/// <summary>
/// Configures behaviour of JobService when invoking spawned processes such as Parser or Renderer before submitting
/// the job to the Session API.
/// </summary>
public sealed class JobAnalysisOptions : IEquatable<JobAnalysisOptions>
{
    /// <summary>
    /// Timeout for Parser process.
    /// </summary>
    public TimeSpan ParserProcessTimeout { get; set; } = TimeSpan.FromMinutes(3);

    /// <summary>
    /// Timeout of Renderer input transformation process.
    /// </summary>
    public TimeSpan RendererProcessTimeout { get; set; } = TimeSpan.FromMinutes(3);

    /// <summary>
    /// This constructor has no parameters and keeps the three-minute defaults, which binding then
    /// overwrites.
    /// </summary>
    public JobAnalysisOptions()
    {
    }

    public bool Equals(JobAnalysisOptions? other)
    {
        if (other is null) return false;
        if (ReferenceEquals(this, other)) return true;

        return ParserProcessTimeout.Equals(other.ParserProcessTimeout) &&
               RendererProcessTimeout.Equals(other.RendererProcessTimeout);
    }

    public override bool Equals(object? obj)
    {
        // This also compares with a derived type, which cannot exist because the class is sealed.
        return ReferenceEquals(this, obj) || obj is JobAnalysisOptions other && Equals(other);
    }

    public override int GetHashCode()
    {
        unchecked
        {
            // Each timeout's hash is combined with 397 in the same way as AuthenticationOptions.
            return (ParserProcessTimeout.GetHashCode() * 397) ^ RendererProcessTimeout.GetHashCode();
        }
    }
}
