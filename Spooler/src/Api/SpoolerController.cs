/*
 * Serves GET Spooler/info with the running program's version and the features listed in the
 * current spooler options.
 */
using System;
using System.Linq;
using System.Reflection;

using JetBrains.Annotations;

using Microsoft.AspNetCore.Mvc;

using WelsaRio.Api.Spooler.Models;

using Spooler.Options;

namespace Spooler.Api {
    [Route("[controller]")]
    [UsedImplicitly]
    public class SpoolerController : ControllerBase {
        private readonly IOptionsModifiedMonitor<SpoolerOptions> spoolerOptionsMonitor;

        public SpoolerController(IOptionsModifiedMonitor<SpoolerOptions> spoolerOptionsMonitor) {
            this.spoolerOptionsMonitor = spoolerOptionsMonitor;
        }

        [HttpGet("info")]
        public IActionResult GetSpoolerInfo() {
            // The version comes from the entry assembly; if that assembly or its version is
            // missing, Version is null in the response.
            var currentVersion = Assembly.GetEntryAssembly()?.GetName().Version;

            var spoolerInformation = new SpoolerInformation() {
                Version = currentVersion?.ToString(),
                AvailableFeatures = spoolerOptionsMonitor.CurrentValue.AvailableFeatures.ToList()
            };
            return Ok(spoolerInformation);
        }
    }
}
