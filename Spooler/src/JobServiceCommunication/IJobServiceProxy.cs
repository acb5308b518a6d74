/*
 * Declares forwarding of an ASP.NET Core request, matched against a string RequestPattern.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace Spooler.JobServiceCommunication
{
    public interface IJobServiceProxy
    {
        string RequestPattern { get; }
        
        ValueTask ForwardRequest(HttpContext httpContext);
    }
}
