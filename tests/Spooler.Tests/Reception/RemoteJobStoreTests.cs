using System.IO.Abstractions;
using JobService.StandIn;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using PrintJobStorage.StandIn;
using Spooler.Domain;
using Spooler.JobReception;
using Spooler.JobReception.Store;
using Spooler.JobReception.Store.Cloud;
using Spooler.Options;
using Xunit;

namespace Spooler.Tests.Reception;

/// <summary>
/// The job store that the Remote mode installs, against the print-job storage stand-in, with its token
/// from the job-service stand-in (password grant, tenant in the token).
/// </summary>
public sealed class RemoteJobStoreTests : IAsyncLifetime
{
    private WebApplication jobService;
    private WebApplication storage;
    private ServiceProvider services;

    public async Task InitializeAsync()
    {
        jobService = JobServiceStandIn.Create(new[] { "--urls=http://127.0.0.1:0", "--TenantId=tenant-a", "--Logging:LogLevel:Default=Warning" });
        await jobService.StartAsync();
        storage = PrintJobStorageStandIn.Create(new[] { "--urls=http://127.0.0.1:0", $"--Authority={jobService.Urls.Single()}", "--Logging:LogLevel:Default=Warning" });
        await storage.StartAsync();

        var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string>
        {
            ["RemoteJobStoreOptions:Uri"] = storage.Urls.Single() + "/",
            ["PrintJobStorageAccountOptions:Kind"] = "OidcPassword",
            ["PrintJobStorageAccountOptions:OidcPassword:Authority"] = jobService.Urls.Single(),
            ["PrintJobStorageAccountOptions:OidcPassword:ClientId"] = "spooler",
            ["PrintJobStorageAccountOptions:OidcPassword:Username"] = "alice",
            ["PrintJobStorageAccountOptions:OidcPassword:Password"] = "secret",
        }).Build();
        var collection = new ServiceCollection().AddLogging().AddSingleton<IFileSystem, FileSystem>();
        collection.ConfigureOptionsUpdatedMonitor<SpoolerOptions>(configuration.GetSection("SpoolerOptions"));
        collection.ConfigureOptionsUpdatedMonitor<RemoteJobStoreOptions>(configuration.GetSection("RemoteJobStoreOptions"));
        collection.ConfigureOptionsUpdatedMonitor<PrintJobStorageAccountOptions>(configuration.GetSection("PrintJobStorageAccountOptions"));
        collection.InstallJobStore(SpoolerMode.Remote);
        services = collection.BuildServiceProvider();
    }

    [Fact]
    public async Task JobIsStoredReadBackAndDeleted()
    {
        var store = services.GetRequiredService<IJobStore>();
        var id = Guid.NewGuid();
        var data = "%!PS\nshowpage\n"u8.ToArray();

        Assert.True(await store.SaveJobInfo(new JobInfo2D { Id = id, Title = "Quarterly report", QueueName = "secure" }, default));
        Assert.True(await store.SaveJobData(id, new MemoryStream(data), default));

        var info = Assert.IsType<JobInfo2D>(await store.GetJobInfo(id, default));
        Assert.Equal("Quarterly report", info.Title);
        using var read = new MemoryStream();
        await (await store.GetJobData(id, default)).CopyToAsync(read);
        Assert.Equal(data, read.ToArray());
        Assert.Equal(new[] { id }, await store.GetFilteredJobIds(new[] { id, Guid.NewGuid() }, default));

        await store.Delete(id, default);
        Assert.False(await store.JobDataExists(id, default));
        Assert.Null(await store.GetJobInfo(id, default));

        // The job service restarted with a new signing key: the storage refuses the store's token, which is renewed.
        var tokens = services.GetRequiredService<ICloudTokenManager<PrintJobStorageAccountOptions>>();
        var refused = await tokens.GetToken();
        var url = jobService.Urls.Single();
        await jobService.DisposeAsync();
        jobService = JobServiceStandIn.Create(new[] { $"--urls={url}", "--TenantId=tenant-a", "--Logging:LogLevel:Default=Warning" });
        await jobService.StartAsync();
        Assert.True(await store.SaveJobInfo(new JobInfo2D { Id = id, Title = "Renewed" }, default));
        Assert.NotEqual(refused, await tokens.GetToken());
    }

    public async Task DisposeAsync()
    {
        await services.DisposeAsync();
        await storage.DisposeAsync();
        await jobService.DisposeAsync();
    }
}
