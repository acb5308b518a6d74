using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Spooler.JobServiceCommunication.Commands.Descriptors;
using Spooler.JobServiceCommunication.Commands.Handlers;
using Spooler.JobServiceCommunication.Commands.Handling;
using WelsaRio.Api.JobService;
using WelsaRio.Api.JobService.Models;
using Xunit;

namespace Spooler.Tests.JobService;

public class JobServiceClientTests
{
    [Fact]
    public void ExtendedPolymorphicConverter_falls_back_to_the_default_type_without_a_kind()
    {
        var settings = new JsonSerializerSettings { Converters = { new ExtendedPolymorphicConverter<BaseJobProperties, JobProperties>("kind") } };

        var plain = JsonConvert.DeserializeObject<JobTicket>("{\"properties\":{\"copies\":3}}", settings);
        var printed3D = JsonConvert.DeserializeObject<JobTicket>("{\"properties\":{\"kind\":\"JobProperties3D\",\"printDurationInMins\":7}}", settings);
        var written = JObject.Parse(JsonConvert.SerializeObject(plain, settings));

        Assert.Equal(3, Assert.IsType<JobProperties>(plain.Properties).Copies);
        Assert.Equal(7, Assert.IsType<JobProperties3D>(printed3D.Properties).PrintDurationInMins);
        Assert.Equal("JobProperties", (string)written["properties"]["kind"]);
    }

    [Fact]
    public async Task ACommandThatTimesOutDoesNotStopTheHandlingOfTheNext()
    {
        var descriptor = new FirstNotifyNeverEnds();
        var services = new ServiceCollection().AddLogging();
        services.InstallCommandHandling();
        services.AddSingleton<ICommandDescriptor<NotifyUserCommand>>(descriptor);
        await using var provider = services.BuildServiceProvider();
        var handlingType = services.Single(service => service.ServiceType == typeof(IHostedService)
            && service.ImplementationType!.GetGenericArguments().SequenceEqual(new[] { typeof(NotifyUserCommand) })).ImplementationType!;
        var handling = (IHostedService)ActivatorUtilities.CreateInstance(provider, handlingType);
        await handling.StartAsync(default);
        var queue = provider.GetRequiredService<ICommandHandlingQueue<NotifyUserCommand>>();

        await queue.EnqueueCommandForProcessing(new NotifyUserCommand(), default);
        await queue.EnqueueCommandForProcessing(new NotifyUserCommand(), default);
        for (var i = 0; i < 50 && descriptor.Calls < 2; i++)
        {
            await Task.Delay(100);
        }

        Assert.Equal(2, descriptor.Calls);
        await handling.StopAsync(default);
    }

    private sealed class FirstNotifyNeverEnds : ICommandDescriptor<NotifyUserCommand>, ICommandHandler<NotifyUserCommand>
    {
        public int Calls;

        public string SignalRMethodName => "NotifyUser";

        public TimeSpan HandlingTimeout => TimeSpan.FromMilliseconds(200);

        public ICommandHandler<NotifyUserCommand> CreateHandler(IServiceScope scope) => this;

        public Task<bool> Handle(NotifyUserCommand command, CancellationToken cancellationToken) =>
            Interlocked.Increment(ref Calls) == 1 ? new TaskCompletionSource<bool>().Task : Task.FromResult(true);
    }
}
