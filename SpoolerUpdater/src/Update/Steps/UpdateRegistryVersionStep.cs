/*
 * On Windows, sets the DisplayVersion of up to four uninstall registry entries to the next
 * version's directory name. Two entries are found by branded display names under the Uninstall
 * key. The other two are found by product codes looked up from fixed upgrade codes. Each entry is
 * changed only if it already has a non-empty DisplayName. On other platforms the step does nothing
 * and succeeds.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Pipeline.Context;
using Pipeline.Steps;
using SpoolerUpdater.Configuration;
using Spooler.Options;

namespace SpoolerUpdater.Update.Steps
{
    public class UpdateRegistryVersionStep : PipelineStep
    {
        private readonly IRegistryWrapper registryWrapper;
        private readonly IRuntimeInformationWrapper runtimeInformation;
        /// <summary>
        /// Fixed upgrade codes passed to GetProductCode to find each product's current product
        /// code.
        /// </summary>
        private readonly Guid diPaUpgradeCode = new ("FAE0AE9B-7975-49FA-A2A6-A7D39DF6A61D");
        private readonly Guid welsaRioUpgradeCode = new ("5D5BDA4B-9907-4DF8-A9D9-80950D2448C6");

        public UpdateRegistryVersionStep(IRuntimeInformationWrapper runtimeInformation, IRegistryWrapper registryWrapper, ILogger<UpdateRegistryVersionStep> logger)
            : base(logger)
        {
            this.runtimeInformation = runtimeInformation;
            this.registryWrapper = registryWrapper;
        }

        public override bool CancelPipelineOnError => true;

        protected override bool Validate(IPipelineContext context)
        {
            // Execute indexes and casts "NextVersionPath" without checking, so the key must be
            // present.
            return context.Items.ContainsKey("NextVersionPath");
        }

        protected override Task<bool> Execute(IPipelineContext context, CancellationToken cancellationToken)
        {
            if (!runtimeInformation.IsWindowsPlatform())
            {
                return Task.FromResult(true);
            }

            // The version written is the last segment of the next version path, for example 2.4.1
            // from C:\App\versions\2.4.1.
            var nextVersion = new DirectoryInfo((string) context.Items["NextVersionPath"]).Name;
            var specificSpoolerPath = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\" + Branding.WelsaRio.ToFriendlyName() + " Client";
            // A null or empty DisplayName, including the "" default when the value is absent,
            // means the entry is skipped; otherwise its DisplayVersion is overwritten.
            if (!string.IsNullOrEmpty((string) registryWrapper.GetValue(specificSpoolerPath, "DisplayName", "")))
            {
                logger.LogInformation("Setting the registry value of `DisplayVersion` to next version {NextVersion}.", nextVersion);
                registryWrapper.SetValue(specificSpoolerPath, "DisplayVersion", nextVersion);
            }

            var defaultSpoolerInstallerPath = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\" + Branding.ObreNo.ToFriendlyName() + " Client";
            if (!string.IsNullOrEmpty((string) registryWrapper.GetValue(defaultSpoolerInstallerPath, "DisplayName", "")))
            {
                logger.LogInformation("Setting the registry value of `DisplayVersion` to next version {NextVersion}.", nextVersion);
                registryWrapper.SetValue(defaultSpoolerInstallerPath, "DisplayVersion", nextVersion);
            }

            var welsaRioProductCode = registryWrapper.GetProductCode(welsaRioUpgradeCode);
            // The tripled braces in this interpolated string emit literal braces, so the subkey
            // name is the product code enclosed in { and }.
            var welsaRioPath = $@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{{{welsaRioProductCode}}}";
            if (!string.IsNullOrEmpty((string) registryWrapper.GetValue(welsaRioPath, "DisplayName", "")))
            {
                logger.LogInformation("Setting the registry value of `DisplayVersion` to next version {NextVersion}.", nextVersion);
                registryWrapper.SetValue(welsaRioPath, "DisplayVersion", nextVersion);
            }

            var diPaProductCode = registryWrapper.GetProductCode(diPaUpgradeCode);
            var pricelessPrintAssistantPath = $@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{{{diPaProductCode}}}";
            if (!string.IsNullOrEmpty((string) registryWrapper.GetValue(pricelessPrintAssistantPath, "DisplayName", "")))
            {
                logger.LogInformation("Setting the registry value of `DisplayVersion` to next version {NextVersion}.", nextVersion);
                registryWrapper.SetValue(pricelessPrintAssistantPath, "DisplayVersion", nextVersion);
            }

            return Task.FromResult(true);
        }
    }
}
