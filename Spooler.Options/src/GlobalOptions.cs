/*
 * Enumerations for global spooler settings: the authentication type, the rendering resolution
 * level, the mode the spooler runs in, and the branding variant.
 */
namespace Spooler.Options;

public enum AuthenticationType
{
    DOMAIN_USERNAME,
    DOMAIN_USERNAME_FROM_CLIENT,
    USERNAME_AND_PASSWORD,
    STORED_USERNAME
}

public enum Resolution
{
    NO_RENDERING,
    LOW_RESOLUTION_RENDERING,
    HIGH_RESOLUTION_RENDERING
}

public enum SpoolerMode
{
    Server,
    ClientSpooling,
    ClientNonSpooling,
    Cloud,
    Desktop,
    Client,
    Server3D,
    Remote,
    Multiuser,
    Production,
    Test,
    Simulator,
    Debug
}

public enum Branding
{
    WelsaRio,
    DispatcherParagon,
    ObreNo
}
