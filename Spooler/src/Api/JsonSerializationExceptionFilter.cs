/*
 * Turns a Newtonsoft JsonSerializationException thrown during an MVC action into a 400 response
 * whose body is the JSON path where serialization failed; other exceptions are left as they are.
 */
using System.IO;
using System.Net;
using System.Text.Unicode;

using JetBrains.Annotations;

using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Mvc.Infrastructure;
using Microsoft.Extensions.Logging;

using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Spooler.Api {
    [UsedImplicitly]
    public class JsonSerializationExceptionFilter : IExceptionFilter {
        public void OnException(ExceptionContext context) {
            if (context.Exception is JsonSerializationException jsonException) {
                context.Result = new ObjectResult(jsonException.Path) { StatusCode = (int)HttpStatusCode.BadRequest };
                // Marking the exception handled stops it propagating, so the ObjectResult reaches
                // the client.
                context.ExceptionHandled = true;
            }
        }
    }
}
