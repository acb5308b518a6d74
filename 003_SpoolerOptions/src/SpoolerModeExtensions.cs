namespace Spooler.Options;

public static class SpoolerModeExtensions
{
    /// <summary>
    /// The Cloud mode counts as a server role as well.
    /// </summary>
    public static bool IsServer(this SpoolerMode spoolerMode) => spoolerMode is SpoolerMode.Server or SpoolerMode.Cloud;
    /// <summary>
    /// Every mode that is not a server, including any new value, counts as a client.
    /// </summary>
    public static bool IsClient(this SpoolerMode spoolerMode) => !IsServer(spoolerMode);
}
