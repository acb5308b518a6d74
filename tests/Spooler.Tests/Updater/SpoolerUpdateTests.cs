using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using SpoolerUpdater;
using SpoolerUpdater.Configuration;
using SpoolerUpdater.SpoolerLifecycle;
using SpoolerUpdater.StandIns;
using Xunit;

namespace Spooler.Tests.Updater;

[CollectionDefinition(nameof(CurrentDirectory), DisableParallelization = true)]
public class CurrentDirectory { }

/// <summary>
/// The update pipeline on a temporary "versions" layout, run the way the updater runs it: from
/// inside the next version's folder.
/// </summary>
[Collection(nameof(CurrentDirectory))]
public class SpoolerUpdateTests : IDisposable
{
    private const string Guid = "6c1f7a52-3f0e-4d0c-9d1e-2d4c5a8b9e10";
    private readonly string root = Directory.CreateTempSubdirectory("updater").FullName;
    private readonly string previousDirectory = Directory.GetCurrentDirectory();

    private string Versions => Path.Combine(root, "versions");
    private string Previous => Path.Combine(Versions, "1.0.0.70");
    private string Next => Path.Combine(Versions, "2.0.0.0");
    private string Latest => Path.Combine(Versions, "latest");

    private class FakeSpooler : ISpoolerManager, ISpoolerState
    {
        public readonly List<string> Calls = new();
        public int StartFailures;
        public int CheckedPort;

        public bool StartSpooler()
        {
            Calls.Add("start");
            return StartFailures-- <= 0;
        }

        public bool StopSpooler()
        {
            Calls.Add("stop");
            return true;
        }

        public Task<bool> IsRunning(int spoolerPort, CancellationToken token)
        {
            CheckedPort = spoolerPort;
            return Task.FromResult(true);
        }
    }

    public SpoolerUpdateTests()
    {
        Directory.CreateDirectory(Path.Combine(Previous, "configuration"));
        Directory.CreateDirectory(Path.Combine(Previous, "jobs"));
        Directory.CreateDirectory(Path.Combine(Previous, "event-engine"));
        Directory.CreateDirectory(Path.Combine(Next, "configuration"));
        Directory.CreateDirectory(Path.Combine(Versions, "0.9.0.0"));
        File.WriteAllText(Path.Combine(Previous, "configuration", "local.json"), $$"""
            {
              "SpoolerOptions": { "Guid": "{{Guid}}" },
              "JobReceivingOptions": { "IppPort": 631, "IppsPort": 18631, "UseIpp": false, "UseIpps": true },
              "JobStoreOptions": { "Path": "jobs" }
            }
            """);
        File.WriteAllText(Path.Combine(Previous, "jobs", "a.job"), "job");
        File.WriteAllText(Path.Combine(Previous, "event-engine", "rule.js"), "rule");
        File.WriteAllText(Path.Combine(Next, "configuration", "local.json"), "{}");
        Directory.CreateSymbolicLink(Latest, Previous);
        Directory.SetCurrentDirectory(Next);
    }

    public void Dispose()
    {
        Directory.SetCurrentDirectory(previousDirectory);
        Directory.Delete(root, true);
    }

    private IServiceProvider Services(FakeSpooler spooler)
    {
        var services = new ServiceCollection().AddLogging();
        services.InstallSpoolerUpdater();
        services.AddSingleton<ISpoolerManager>(spooler);
        services.AddSingleton<ISpoolerState>(spooler);
        services.InstallStandIns();
        services.Configure<ConfigurationReloadOptions>(o => o.Timeout = TimeSpan.Zero);
        services.Configure<SpoolerUpdaterOptions>(o => o.IsSpoolerRunningRetryDelay = TimeSpan.Zero);
        return services.BuildServiceProvider();
    }

    private string LatestTarget => new DirectoryInfo(Latest).ResolveLinkTarget(true)!.FullName;

    private JObject Configuration(string file) =>
        JObject.Parse(File.ReadAllText(Path.Combine(Next, "configuration", file)));

    [Fact]
    public async Task Update_MigratesConfigurationMovesJobStoreAndSwitchesLink()
    {
        var spooler = new FakeSpooler();

        Assert.True(await Services(spooler).GetRequiredService<ISpoolerUpdateExecutor>().UpdateSpooler());

        Assert.Equal(Next, LatestTarget);
        var local = Configuration("local.json");
        Assert.Null(local.SelectToken("SpoolerOptions.Guid"));
        Assert.Equal(Guid, (string)Configuration("static.json").SelectToken("SpoolerOptions.Guid"));
        Assert.Equal(18631, (int)local.SelectToken("JobReceivingOptions.IppPort"));
        Assert.Null(local.SelectToken("JobReceivingOptions.IppsPort"));
        Assert.True((bool)local.SelectToken("JobReceivingOptions.IppReceivingEnabled"));
        Assert.Null(local.SelectToken("JobStoreOptions.Path"));
        Assert.True(File.Exists(Path.Combine(root, "jobs", "a.job")));
        Assert.False(Directory.Exists(Path.Combine(Previous, "jobs")));
        Assert.True(File.Exists(Path.Combine(Next, "event-engine", "rule.js")));
        Assert.False(Directory.Exists(Path.Combine(Versions, "0.9.0.0")));
        Assert.Equal(18631, spooler.CheckedPort);
        Assert.Equal(new[] { "stop", "start" }, spooler.Calls);
    }

    [Fact]
    public async Task Update_RollsBackWhenTheSpoolerDoesNotStart()
    {
        var spooler = new FakeSpooler { StartFailures = 1 };

        Assert.False(await Services(spooler).GetRequiredService<ISpoolerUpdateExecutor>().UpdateSpooler());

        Assert.Equal(Previous, LatestTarget);
        Assert.True(File.Exists(Path.Combine(Previous, "jobs", "a.job")));
        Assert.True(Directory.Exists(Path.Combine(Versions, "0.9.0.0")));
        Assert.Equal(new[] { "stop", "start", "stop", "start" }, spooler.Calls);
    }

    [Fact]
    public void MigrationChain_AppliesOnlyNewerAndAlwaysRunMigrations()
    {
        var output = Directory.CreateDirectory(Path.Combine(root, "out")).FullName;
        var chain = Services(new FakeSpooler()).GetRequiredService<IMigrationChain>();

        Assert.True(chain.Migrate(new Version("7.0.0.0"), Path.Combine(Previous, "configuration"), output));

        var local = JObject.Parse(File.ReadAllText(Path.Combine(output, "local.json")));
        Assert.Equal(Guid, (string)local.SelectToken("SpoolerOptions.Guid"));
        Assert.Equal(18631, (int)local.SelectToken("JobReceivingOptions.IppsPort"));
        Assert.Null(local.SelectToken("JobStoreOptions.Path"));
        Assert.False(File.Exists(Path.Combine(output, "static.json")));
    }
}
