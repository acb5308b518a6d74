using System.Diagnostics;
using System.Text;
using System.Text.Json.Nodes;
using Spooler.Tests.Spooler;
using Xunit;

namespace Spooler.Tests.Reception;

/// <summary>IPP reception on the running spooler's IPP port, with Debian's ipptool as the client.</summary>
[Collection(nameof(SpoolerHostCollection))]
public class IppReceptionTests
{
    private readonly SpoolerHostFixture host;

    public IppReceptionTests(SpoolerHostFixture host) => this.host = host;

    [SkippableFact]
    public async Task PrintJobFromIpptoolLandsInTheJobStore()
    {
        const string testFile = "/usr/share/cups/ipptool/print-job.test";
        Skip.IfNot(File.Exists("/usr/bin/ipptool") && File.Exists(testFile), "ipptool (Debian package cups-ipp-utils) is not installed");
        var local = JsonNode.Parse(File.ReadAllText(Path.Combine(host.Folder, "configuration", "local.json")))!;
        var ippPort = (int)local["JobReceivingOptions"]!["IppPort"]!;
        var document = Path.Combine(host.Folder, "ipptool.ps");
        var payload = "%!PS\nshowpage\n" + Guid.NewGuid();
        await File.WriteAllTextAsync(document, payload);

        async Task Ipptool(string test)
        {
            var run = Process.Start(new ProcessStartInfo("/usr/bin/ipptool", $"-T 10 -t -f {document} ipp://127.0.0.1:{ippPort}/ipp/print {test}")
            {
                RedirectStandardOutput = true,
            })!;
            var report = await run.StandardOutput.ReadToEndAsync();
            await run.WaitForExitAsync();
            Assert.True(run.ExitCode == 0, report);
        }

        await Ipptool(testFile);
        Assert.Contains(Directory.GetFiles(host.JobStore, "*.job"), file => File.ReadAllText(file, Encoding.ASCII) == payload);

        // A Print-Job without printer-uri is refused: no job id, and nothing is stored.
        var refused = Path.Combine(host.Folder, "refused.test");
        await File.WriteAllTextAsync(refused, "{ OPERATION Print-Job GROUP operation-attributes-tag ATTR charset attributes-charset utf-8 ATTR language "
            + "attributes-natural-language en ATTR name requesting-user-name $user FILE $filename STATUS client-error-bad-request EXPECT !job-id }");
        using var watcher = new FileSystemWatcher(host.JobStore, "*.job") { EnableRaisingEvents = true };
        var stored = new TaskCompletionSource();
        watcher.Created += (_, _) => stored.TrySetResult();
        await Ipptool(refused);
        await Assert.ThrowsAsync<TimeoutException>(() => stored.Task.WaitAsync(TimeSpan.FromSeconds(1)));
    }
}
