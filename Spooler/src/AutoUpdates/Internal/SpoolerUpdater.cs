/*
 * Drives one update from start to finish: it validates the request, downloads the package for the
 * target version and optionally verifies its signature. It then extracts the package beside the
 * current install, deletes the download and runs the named file from the extracted folder. Any
 * failing step ends the run with false, except a failed deletion, which is only logged. Signature
 * checking follows the RequireValidSignature option, read afresh on every call.
 */
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Spooler.Options;

namespace Spooler.AutoUpdates.Internal
{
    internal class SpoolerUpdater : ISpoolerUpdater
    {
        private readonly ILogger<SpoolerUpdater> logger;
        private readonly IPackage package;
        private readonly Regex regexForExecutable;
        private readonly IOptionsModifiedMonitor<SpoolerUpdateOptions> spoolerUpdateOptions;
        private readonly IUpdateExecutor updateExecutor;

        public SpoolerUpdater(IPackage package, IUpdateExecutor updateExecutor,
            IOptionsModifiedMonitor<SpoolerUpdateOptions> spoolerUpdateOptions, ILogger<SpoolerUpdater> logger)
        {
            this.package = package;
            this.updateExecutor = updateExecutor;
            this.spoolerUpdateOptions = spoolerUpdateOptions;
            this.logger = logger;
            // Allows letters, digits and dots only: "update.ps1" passes, while "sub/run.sh" fails,
            // so the name can hold no path separator when joined to the extraction folder.
            regexForExecutable = new Regex("^[a-zA-Z0-9.]+$");
        }

        public async Task<bool> Update(Version targetVersion, string updateExecutable, string packageSignature,
            X509Certificate2 signatureValidationCertificate)
        {
            ThrowIfArgumentsAreInvalid(targetVersion, updateExecutable, packageSignature,
                signatureValidationCertificate);

            logger.LogInformation("Downloading update package with version {UpdatePackageVersion}.",
                targetVersion.ToString());
            var pathToPackage = await package.Download(targetVersion);
            if (string.IsNullOrEmpty(pathToPackage))
            {
                return false;
            }

            logger.LogInformation("Validating downloaded package against required package signature {@PackageSignature}.",
                packageSignature);
            // Read from the options monitor on each call, so a changed setting applies to the next
            // update; when the setting is off, the signature must still be passed as an argument
            // but is never checked.
            if (!spoolerUpdateOptions.CurrentValue.RequireValidSignature)
            {
                logger.LogWarning("Signature {Signature} will not be validated because the validation is disabled.",
                    packageSignature);
            }
            else
            {
                var isSignatureValid = package.VerifySignature(pathToPackage, packageSignature, signatureValidationCertificate);
                if (!isSignatureValid)
                {
                    return false;
                }
            }

            // The version folder is a sibling of the current working directory: with
            // /opt/spooler/1.2.0 as the current directory and target version 1.3.0, the package is
            // extracted to /opt/spooler/1.3.0.
            var currentDirectory = Directory.GetCurrentDirectory();
            var updatesDirectory = Directory.GetParent(currentDirectory)!.FullName;
            var targetFolder = Path.Combine(updatesDirectory, targetVersion.ToString());
            logger.LogInformation("Extracting package to {TargetPath}.", targetFolder);
            if (!package.Extract(pathToPackage, targetFolder))
            {
                return false;
            }

            logger.LogDebug("Deleting temporary update package from {TemporaryPath}.", pathToPackage);
            if (!package.Delete(pathToPackage))
            {
                logger.LogWarning("Could not delete temporary update package at {TemporaryPath}.", pathToPackage);
            }

            logger.LogInformation("Executing update executable {UpdateExecutable}.", updateExecutable);
            // The executable path is the extracted folder joined with the validated name, so the
            // file must sit at the top level of the package.
            if (!updateExecutor.Execute(Path.Combine(targetFolder, updateExecutable)))
            {
                return false;
            }

            logger.LogInformation("Updater from {UpdateExecutablePath} executed.",
                Path.Combine(targetFolder, updateExecutable));
            return true;
        }

        /// <summary>
        /// Throws for a null version or certificate, for an empty or badly formed executable name,
        /// and for an empty signature; nothing is downloaded until all of these pass.
        /// </summary>
        private void ThrowIfArgumentsAreInvalid(Version targetVersion, string updateExecutable, string packageSignature,
            X509Certificate2 signatureValidationCertificate)
        {
            if (targetVersion == null)
            {
                throw new ArgumentNullException(nameof(targetVersion), "Target version is null.");
            }

            if (string.IsNullOrEmpty(updateExecutable))
            {
                throw new ArgumentException("Update executable is null or empty.", nameof(updateExecutable));
            }

            if (!regexForExecutable.IsMatch(updateExecutable))
            {
                throw new ArgumentException("Update executable is invalid.", nameof(updateExecutable));
            }

            if (string.IsNullOrEmpty(packageSignature))
            {
                throw new ArgumentNullException(nameof(packageSignature), "Package signature is null or empty.");
            }

            if (signatureValidationCertificate == null)
            {
                throw new ArgumentException("Signature validation certificate is null.",
                    nameof(signatureValidationCertificate));
            }
        }
    }
}
