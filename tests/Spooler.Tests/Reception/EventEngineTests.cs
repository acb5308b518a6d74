using System.IO.Abstractions;
using Microsoft.Extensions.DependencyInjection;
using Spooler.Events;
using Spooler.Options;
using WelsaRio.Api.JobService.Models;
using Xunit;

namespace Spooler.Tests.Reception;

/// <summary>
/// The event engine as the spooler installs it with EventEngineEnabled, running PowerShell scripts
/// from event-handlers/ in the working directory.
/// </summary>
[Collection(nameof(Updater.CurrentDirectory))]
public sealed class EventEngineTests : IDisposable
{
    private readonly string previousDirectory = Directory.GetCurrentDirectory();
    private readonly string folder = Directory.CreateTempSubdirectory("event-engine-").FullName;

    [Fact]
    public void PrintCommandScriptReroutesTheCommand()
    {
        var command = Emit("$variable.Value.Device.PrintingEndpoint = 'lpr://127.0.0.1/rerouted'");

        Assert.Equal("lpr://127.0.0.1/rerouted", command.Device.PrintingEndpoint);
    }

    [Fact]
    public void ScriptReplacingThePayloadWithAnotherTypeLeavesTheCommand()
    {
        var command = Emit("$variable.Value = 'not a print command'");

        Assert.Equal("ipp://127.0.0.1/ipp/print", command.Device.PrintingEndpoint);
    }

    private PrintJobCommand Emit(string script)
    {
        Directory.CreateDirectory(Path.Combine(folder, "event-handlers"));
        File.WriteAllText(Path.Combine(folder, "event-handlers", "PrintCommandReceived.ps1"), script);
        Directory.SetCurrentDirectory(folder);
        var services = new ServiceCollection().AddLogging().AddSingleton<IFileSystem, FileSystem>();
        services.InstallEventEngine(new SpoolerOptions { EventEngineEnabled = true });
        var command = new PrintJobCommand(new List<PrintTicket>(), new Device { PrintingEndpoint = "ipp://127.0.0.1/ipp/print" });

        services.BuildServiceProvider().GetRequiredService<IEventEngine>().EmitEvent("PrintCommandReceived", ref command);

        return command;
    }

    public void Dispose()
    {
        Directory.SetCurrentDirectory(previousDirectory);
        Directory.Delete(folder, recursive: true);
    }
}
