/*
 * Holds the problem-type strings that the emergency print controller attaches to its 404, 400 and
 * 403 problem responses.
 */
namespace Spooler.Api;

public class HttpResponseTypeDefinitions
{
    #region Constants definitions

    public const string httpNotFoundTypeDefinitionPath = "https://www.w3.org/Protocols/rfc2616/rfc2616-sec10.html#sec10.4.5";
    public const string httpBadRequestTypeDefinitionPath = "https://www.w3.org/Protocols/rfc2616/rfc2616-sec10.html#sec10.4.1";
    public const string httpForbiddenTypeDefinitionPath = "https://www.w3.org/Protocols/rfc2616/rfc2616-sec10.html#sec10.4.4";

    #endregion
}
