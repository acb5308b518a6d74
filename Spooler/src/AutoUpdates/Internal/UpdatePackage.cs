/*
 * Handles the update archive as a file on disk: it fetches the archive from the job service into a
 * temp folder, checks the signing certificate and the signature, extracts it into a fresh folder
 * and deletes it. SpoolerUpdater calls these steps in that order and passes the path returned by
 * Download to each of the others. Certificate rules are switched on and off by options read afresh
 * on every call, so each rule applies only while its flag is set.
 */
using System;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using WelsaRio.Api.JobService;
using WelsaRio.Api.JobService.Models;
using Spooler.JobServiceCommunication.StatusReporting;
using Spooler.Options;

namespace Spooler.AutoUpdates.Internal
{
    internal class UpdatePackage : IPackage
    {
        private readonly ICertificateSubjectParser certificateSubjectParser;
        private readonly IFileSignatureVerifier fileSignatureVerifier;
        private readonly IFileSystem fileSystem;
        private readonly IJobService jobService;
        private readonly ILogger<UpdatePackage> logger;
        private readonly ISpoolerInfoProvider spoolerInfoProvider;
        private readonly IOptionsModifiedMonitor<SpoolerUpdateOptions> spoolerUpdateOptions;
        private readonly IZipExtractor zipExtractor;

        public UpdatePackage(
            IJobService jobService,
            IFileSystem fileSystem,
            IFileSignatureVerifier fileSignatureVerifier,
            ICertificateSubjectParser certificateSubjectParser,
            IZipExtractor zipExtractor,
            ISpoolerInfoProvider spoolerInfoProvider,
            IOptionsModifiedMonitor<SpoolerUpdateOptions> spoolerUpdateOptions,
            ILogger<UpdatePackage> logger)
        {
            this.jobService = jobService;
            this.fileSystem = fileSystem;
            this.fileSignatureVerifier = fileSignatureVerifier;
            this.certificateSubjectParser = certificateSubjectParser;
            this.zipExtractor = zipExtractor;
            this.spoolerInfoProvider = spoolerInfoProvider;
            this.spoolerUpdateOptions = spoolerUpdateOptions;
            this.logger = logger;
        }

        public async Task<string?> Download(Version version)
        {
            // All downloads share one folder under the system temp path, and each file is named
            // after its version, so version 1.3.0 is stored there as 1.3.0.zip.
            var spoolerUpdateTempFolder = fileSystem.Path.Combine(fileSystem.Path.GetTempPath(), "spooler-updates");
            if (!Directory.Exists(spoolerUpdateTempFolder))
            {
                Directory.CreateDirectory(spoolerUpdateTempFolder);
            }

            var tempPath = fileSystem.Path.Combine(spoolerUpdateTempFolder, $"{version}.zip");
            try
            {
                // FileMode.Create truncates any file left from an earlier download of the same
                // version, so the new content replaces it.
                await using var file = fileSystem.FileStream.Create(tempPath, FileMode.Create);
                var spoolerDetails = spoolerInfoProvider.RetrieveDetails();
                // The job service is asked for the package that matches this spooler's id,
                // platform and architecture, as well as the requested version.
                await using var downloadStream = await jobService.RetrieveUpdateAsync(spoolerDetails.Id,
                    version.ToString(),
                    spoolerDetails.Platform.ToString(), spoolerDetails.Architecture.ToString());
                logger.LogDebug("Downloading update package to temporary path at {TemporaryFolder}.", tempPath);
                await downloadStream.CopyToAsync(file);
            }
            catch (Exception e)
            {
                logger.LogError(e, "Update package with version {UpdatePackageVersion} could not be downloaded.",
                    version.ToString());
                // Any failure, from creating the file to copying the stream, is logged and
                // reported as null, which SpoolerUpdater treats as a failed update.
                return null;
            }

            return tempPath;
        }

        /// <summary>
        /// An existing target folder is deleted with all its contents before extraction, so the new
        /// version never mixes with files from an earlier extraction; if the deletion fails,
        /// nothing is extracted.
        /// </summary>
        public bool Extract(string sourcePath, string targetPath)
        {
            if (fileSystem.Directory.Exists(targetPath))
            {
                logger.LogWarning("Update package already exists at target path {TargetPath}. Deleting.", targetPath);
                try
                {
                    fileSystem.Directory.Delete(targetPath, true);
                }
                catch (Exception e)
                {
                    logger.LogError(e, "Old update package at target path {TargetPath} could not be deleted.",
                        targetPath);
                    return false;
                }
            }

            return zipExtractor.Extract(sourcePath, targetPath);
        }

        /// <summary>
        /// Runs its checks cheapest first: arguments, file presence, the certificate against the
        /// configured rules, then the signature over the file's bytes. A failure before the last
        /// step returns false before the file is opened.
        /// </summary>
        public bool VerifySignature(string path, string signature, X509Certificate2 signatureValidationCertificate)
        {
            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentException("Path cannot be null or empty", nameof(path));
            }

            if (string.IsNullOrEmpty(signature))
            {
                throw new ArgumentException("Expected signature cannot be null or empty", nameof(signature));
            }

            if (signatureValidationCertificate == null)
            {
                throw new ArgumentException("Certificate cannot be null or empty",
                    nameof(signatureValidationCertificate));
            }

            if (!fileSystem.File.Exists(path))
            {
                return false;
            }

            if (!ValidateCertificate(signatureValidationCertificate))
            {
                return false;
            }

            using var fileStream = fileSystem.FileStream.Create(path, FileMode.Open);
            if (!fileSignatureVerifier.Verify(fileStream, signatureValidationCertificate, signature))
            {
                logger.LogError("Update package signature {Signature} could not be verified.", signature);
                return false;
            }

            logger.LogInformation("Update package signature {Signature} was successfully verified.", signature);
            return true;
        }

        public bool Delete(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentException("Path cannot be null or empty.", nameof(path));
            }

            // A file that is already gone counts as deleted, so a second call for the same path
            // still returns true.
            if (!fileSystem.File.Exists(path))
            {
                return true;
            }

            try
            {
                fileSystem.File.Delete(path);
            }
            catch (Exception e)
            {
                logger.LogError(e, "Package could not be deleted from {PackagePath}.", path);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Applies two optional rules: the certificate must pass the operating system's chain
        /// validation through X509Certificate2.Verify, and its subject must contain the required
        /// values. With both flags off, every certificate passes.
        /// </summary>
        private bool ValidateCertificate(X509Certificate2 certificate)
        {
            if (spoolerUpdateOptions.CurrentValue.RequireTrustedCertificate && !certificate.Verify())
            {
                logger.LogError(
                    "Certificate for update package signature validation is not trusted by the operating system.");
                return false;
            }

            if (spoolerUpdateOptions.CurrentValue.RequireMatchingCertificateFields && !VerifyCertificateField())
            {
                return false;
            }

            return true;

            // Both attributes are parsed before any comparison, so a parse failure for either one
            // fails the check even when its list of required values is empty.
            bool VerifyCertificateField()
            {
                if (!certificateSubjectParser.TryParse(certificate, CertificateAttribute.CommonName,
                        out var commonNames))
                {
                    logger.LogError(
                        "Common names could not be parsed from the signatureValidationCertificate subject {CertificateSubject}.",
                        certificate.Subject);
                    return false;
                }

                if (!certificateSubjectParser.TryParse(certificate, CertificateAttribute.Country, out var countries))
                {
                    logger.LogError(
                        "Countries could not be parsed from the signatureValidationCertificate subject {CertificateSubject}.",
                        certificate.Subject);
                    return false;
                }

                // Except leaves the required names missing from the certificate: required
                // {"A","B"} against subject names {"A"} leaves {"B"}, so the check fails. An empty
                // required list always passes, and extra names on the certificate are ignored.
                if (spoolerUpdateOptions.CurrentValue.RequiredCommonNames.Except(commonNames).Any())
                {
                    logger.LogError(
                        "Certificate subject {CertificateSubject} does not contain all required common names {RequiredCommonNames}",
                        certificate.Subject, spoolerUpdateOptions.CurrentValue.RequiredCommonNames);
                    return false;
                }

                // Countries follow the same rule as common names: every required country must
                // appear in the subject.
                if (spoolerUpdateOptions.CurrentValue.RequiredCountries.Except(countries).Any())
                {
                    logger.LogError(
                        "Certificate subject {CertificateSubject} does not contain all required countries {RequiredCountries}",
                        certificate.Subject, spoolerUpdateOptions.CurrentValue.RequiredCountries);
                    return false;
                }

                return true;
            }
        }
    }
}
