/*
 * Answers health probes. Liveness always returns 200, on GET at the controller route and its
 * liveness subpath and on POST /ping. Readiness returns 503 until the command receiving service
 * reports it is connected, then 200. Both allow cross-origin calls through a named CORS policy.
 */
using Spooler.JobServiceCommunication.Commands;
using Microsoft.AspNetCore.Cors;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace Spooler.Api;

[Route("[controller]")]
public class HealthController : ControllerBase
{
    private readonly ICommandReceivingService commandReceivingService;

    public HealthController(ICommandReceivingService commandReceivingService)
    {
        this.commandReceivingService = commandReceivingService;
    }

    [HttpGet]
    [HttpGet("liveness")]
    [HttpPost("/ping")]
    [EnableCors("AllowAllPolicy")]
    public IActionResult GetLiveness()
    {
        return Ok();
    }

    [HttpGet("readiness")]
    [EnableCors("AllowAllPolicy")]
    public IActionResult GetReadiness()
    {
        if (!commandReceivingService.IsConnected)
        {
            return StatusCode(StatusCodes.Status503ServiceUnavailable);
        }

        return Ok();
    }
}
