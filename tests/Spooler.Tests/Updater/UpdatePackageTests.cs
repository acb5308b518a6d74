using System.IO.Compression;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Microsoft.Extensions.DependencyInjection;
using Spooler.AutoUpdates;
using Spooler.Tests.Spooler;
using Xunit;

namespace Spooler.Tests.Updater;

/// <summary>
/// The spooler's side of an update (the UpdateSpooler command's handler calls ISpoolerUpdater):
/// the package comes from the job service on 127.0.0.1.
/// </summary>
[Collection(nameof(SpoolerHostCollection))]
public class UpdatePackageTests
{
    private readonly SpoolerHostFixture host;

    public UpdatePackageTests(SpoolerHostFixture host) => this.host = host;

    [Fact]
    public async Task Update_RefusesAPackageWhoseSignatureDoesNotVerify()
    {
        var package = new MemoryStream();
        using (var zip = new ZipArchive(package, ZipArchiveMode.Create, true))
        {
            await using var entry = zip.CreateEntry("SpoolerUpdater.Host").Open();
            await entry.WriteAsync("#!/bin/sh\n"u8.ToArray());
        }

        using var listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{host.JobServicePort}/");
        listener.Start();
        var downloads = 0;
        _ = Task.Run(async () =>
        {
            while (listener.IsListening)
            {
                var context = await listener.GetContextAsync();
                var isUpdate = context.Request.Url!.AbsolutePath.EndsWith("/update");
                downloads += isUpdate ? 1 : 0;
                context.Response.StatusCode = isUpdate ? 200 : 404;
                await context.Response.OutputStream.WriteAsync(isUpdate ? package.ToArray() : Array.Empty<byte>());
                context.Response.Close();
            }
        });

        using var key = RSA.Create(2048);
        using var certificate = new CertificateRequest("CN=Northwind Traders Ltd., C=CZ", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
            .CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1));
        var signatureOfOtherData = key.SignData(Encoding.ASCII.GetBytes("another package"), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        var version = new Version(9, 9, 9, Random.Shared.Next(1000));
        var target = Path.Combine(Path.GetDirectoryName(host.Folder)!, version.ToString());

        var updated = await host.Services.GetRequiredService<ISpoolerUpdater>()
            .Update(version, "SpoolerUpdater.Host", Convert.ToBase64String(signatureOfOtherData), certificate);

        Assert.False(updated);
        Assert.Equal(1, downloads);
        Assert.False(Directory.Exists(target));
    }
}
