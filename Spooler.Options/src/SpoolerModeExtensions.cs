namespace Spooler.Options;

public static class SpoolerModeExtensions
{
    /// <summary>
    /// The Cloud and Server3D modes count as a server role as well.
    /// </summary>
    public static bool IsServer(this SpoolerMode spoolerMode) => spoolerMode is SpoolerMode.Server or SpoolerMode.Cloud or SpoolerMode.Server3D;
    /// <summary>
    /// Every mode that is not a server, including any new value, counts as a client.
    /// </summary>
    public static bool IsClient(this SpoolerMode spoolerMode) => !IsServer(spoolerMode);
}
