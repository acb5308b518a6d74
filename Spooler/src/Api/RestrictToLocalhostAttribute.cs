/*
 * Short-circuits any request not from a loopback address with 401 Unauthorized, so the action
 * never runs; loopback requests continue through the normal filter pipeline.
 */
using System.Net;

using JetBrains.Annotations;

using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.Hosting;

namespace Spooler.Api {
    [UsedImplicitly]
    public class RestrictToLocalhostAttribute : ActionFilterAttribute {
        public override void OnActionExecuting(ActionExecutingContext context) {
            if (!IPAddress.IsLoopback(context.HttpContext.Connection.RemoteIpAddress)) {
                context.Result = new UnauthorizedResult();
                return;
            }

            base.OnActionExecuting(context);
        }
    }
}
