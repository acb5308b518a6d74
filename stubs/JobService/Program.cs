// STAND-IN: the cloud job service (a server that commands other machines), which this repository
// does not hold. It serves on 127.0.0.1 only what the spooler calls: the remote configuration, the
// SignalR hub /spoolershub, the job-ticket, preview, print-session, status, update, direct-queue and
// recent-device operations of the job service client, and a plain sign-in stand-in at /connect/token
// (with an OIDC discovery document and its signing key) that issues a token for the grant it gets.
// It is no identity provider: it checks no credentials. What it receives is kept in memory and shown
// at GET /received. POST /spoolers/{spoolerId}/commands/{method} sends a hub command (PrintJobs,
// DeleteJobs, GeneratePreview, NotifyUser, UpdateConfiguration, UpdateSpooler) to a connected spooler.
// Settings (command line or environment): --urls (default http://127.0.0.1:5000),
// --SpoolerConfigurationFile (flat JSON served at /configuration/CLIENT_V3, read per request),
// --DirectQueues:0=name..., --UpdatesPath (folder with {version}.zip update packages),
// --Cards:{number}=user and --Pins:{pin}=user (the user a terminal's card or PIN signs in as).
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Rest;
using Newtonsoft.Json;
using WelsaRio.Api.JobService.Models;

namespace JobService.StandIn;

public static class JobServiceStandIn
{
    private static readonly Dictionary<string, Type> Commands = new()
    {
        ["PrintJobs"] = typeof(PrintJobCommand),
        ["DeleteJobs"] = typeof(DeleteJobCommand),
        ["GeneratePreview"] = typeof(GeneratePreviewCommand),
        ["NotifyUser"] = typeof(NotifyUserCommand),
        ["UpdateConfiguration"] = typeof(UpdateConfigurationCommand),
        ["UpdateSpooler"] = typeof(UpdateSpoolerCommand),
    };

    public static void Main(string[] args) => Create(args).Run();

    public static WebApplication Create(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        if (string.IsNullOrEmpty(builder.Configuration["urls"]))
        {
            builder.WebHost.UseUrls("http://127.0.0.1:5000");
        }

        // The spooler closes the connection when nothing came for SiteServerOptions.ServerConnectionTimeout
        // (10 s by default), so keep-alives go out at half of that.
        builder.Services.AddSignalR(options => options.KeepAliveInterval = TimeSpan.FromSeconds(5));
        builder.Services.AddSingleton<Received>();
        builder.Services.AddSingleton<TokenIssuer>();
        var app = builder.Build();
        var received = app.Services.GetRequiredService<Received>();
        var tokens = app.Services.GetRequiredService<TokenIssuer>();
        var configuration = app.Configuration;

        app.MapHub<SpoolersHub>("/spoolershub");

        app.MapGet("/configuration/CLIENT_V3", () =>
        {
            var path = configuration["SpoolerConfigurationFile"];
            return Results.Content(string.IsNullOrEmpty(path) ? "{}" : File.ReadAllText(path), "application/json");
        });

        app.MapGet("/.well-known/openid-configuration", (HttpRequest request) => Results.Json(tokens.Discovery(Issuer(request))));
        app.MapGet("/.well-known/openid-configuration/jwks", () => Results.Json(tokens.Keys()));
        app.MapPost("/connect/token", async (HttpRequest request) =>
        {
            var form = (await request.ReadFormAsync()).ToDictionary(field => field.Key, field => field.Value.ToString());
            // Client credentials may come as HTTP Basic (RFC 6749 2.3.1), each part form-encoded.
            if (AuthenticationHeaderValue.TryParse(request.Headers.Authorization, out var basic) && basic.Scheme == "Basic")
            {
                var client = Encoding.UTF8.GetString(Convert.FromBase64String(basic.Parameter ?? string.Empty)).Split(':');
                form["client_id"] = Uri.UnescapeDataString(client[0].Replace('+', ' '));
            }

            var (token, error) = tokens.Issue(Issuer(request), form);
            return error == null ? Results.Json(token) : Results.Json(new { error }, statusCode: StatusCodes.Status400BadRequest);
        });

        app.MapPost("/jobs", async (HttpRequest request) =>
        {
            var ticket = await Body(request);
            var jobId = ticket?["jobId"]?.GetValue<Guid>();
            if (jobId == null)
            {
                return Results.BadRequest();
            }

            received.Tickets[jobId.Value] = ticket;
            return Results.Created($"/jobs/{jobId}", ticket);
        });
        app.MapGet("/jobs", (string? userName) => received.Tickets.Values.Where(ticket => userName == null || (string)ticket["owner"] == userName));
        app.MapGet("/jobs/{jobId:guid}", (Guid jobId) => received.Tickets.TryGetValue(jobId, out var ticket) ? Results.Json(ticket) : Results.NotFound());
        app.MapPatch("/jobs/{jobId:guid}", async (Guid jobId, HttpRequest request) =>
        {
            var patch = (await Body(request)).AsObject();
            if (!received.Tickets.TryGetValue(jobId, out var ticket))
            {
                return Results.NotFound();
            }

            foreach (var (name, value) in patch.ToList())
            {
                ticket[name] = value?.DeepClone();
            }

            return Results.Json(ticket);
        });
        app.MapDelete("/jobs/{jobId:guid}", (Guid jobId) => received.Tickets.TryRemove(jobId, out _) ? Results.NoContent() : Results.NotFound());
        app.MapPut("/jobs/{jobId:guid}/preview", async (Guid jobId, HttpRequest request) =>
        {
            using var image = new MemoryStream();
            await request.Body.CopyToAsync(image);
            received.Previews[jobId] = (request.ContentType, image.ToArray());
            return Results.NoContent();
        });
        app.MapGet("/users/{userId}/jobs/{jobId:guid}", (string userId, Guid jobId) =>
            received.Tickets.TryGetValue(jobId, out var ticket) && (string)ticket["owner"] == userId ? Results.Ok() : Results.NotFound());
        app.MapPatch("/print-session/{printSessionId:guid}", async (Guid printSessionId, HttpRequest request) =>
        {
            received.Add(received.PrintSessions, printSessionId.ToString(), await Body(request));
            return Results.NoContent();
        });

        app.MapPut("/spoolers/{spoolerId:guid}/status", async (Guid spoolerId, HttpRequest request) =>
        {
            received.Add(received.Statuses, spoolerId.ToString(), await Body(request));
            return Results.NoContent();
        });
        app.MapGet("/spoolers/{spoolerId:guid}/update", (Guid spoolerId, string version) =>
        {
            var package = Path.Combine(configuration["UpdatesPath"] ?? "updates", Path.GetFileName(version) + ".zip");
            return File.Exists(package) ? Results.File(Path.GetFullPath(package), "application/zip") : Results.NotFound();
        });

        app.MapGet("/direct-queues", (HttpResponse response, int? page, int? limit, string? substring) =>
        {
            var names = configuration.GetSection("DirectQueues").Get<string[]>() ?? Array.Empty<string>();
            var queues = names.Where(name => substring == null || name.Contains(substring, StringComparison.OrdinalIgnoreCase)).ToList();
            response.Headers["Total-Count"] = queues.Count.ToString();
            var size = limit ?? queues.Count;
            return queues.Skip((page ?? 0) * size).Take(size).Select(name => new { name });
        });
        app.MapGet("/users/{username}/deployed-direct-queues", (string username, HttpResponse response) =>
        {
            var queues = received.DeployedQueues.Where(entry => entry.Key.User == username).Select(entry => new { name = entry.Key.Queue }).ToList();
            response.Headers["Total-Count"] = queues.Count.ToString();
            return queues;
        });
        app.MapPut("/users/{username}/deployed-direct-queues/{queueName}", (string username, string queueName) =>
        {
            received.DeployedQueues[(username, queueName)] = DateTime.UtcNow;
            return Results.StatusCode(StatusCodes.Status201Created);
        });
        app.MapDelete("/users/{username}/deployed-direct-queues/{queueName}", (string username, string queueName) =>
            received.DeployedQueues.TryRemove((username, queueName), out _) ? Results.NoContent() : Results.NotFound());
        app.MapGet("/users/{username}/recent-devices", (string username) =>
            received.RecentDevices.TryGetValue(username, out var devices) ? devices.Values.ToList() : new List<RecentDevice>());

        app.MapPost("/spoolers/{spoolerId:guid}/commands/{method}", async (Guid spoolerId, string method, HttpRequest request, IHubContext<SpoolersHub> hub) =>
        {
            if (!Commands.TryGetValue(method, out var type))
            {
                return Results.NotFound($"Unknown command {method}; known: {string.Join(", ", Commands.Keys)}");
            }

            if (!received.Spoolers.TryGetValue(spoolerId, out var spooler))
            {
                return Results.NotFound($"Spooler {spoolerId} is not connected");
            }

            Command command;
            try
            {
                using var reader = new StreamReader(request.Body);
                command = (Command)JsonConvert.DeserializeObject(await reader.ReadToEndAsync(), type) ?? (Command)Activator.CreateInstance(type);
                Validate(command);
            }
            catch (Exception e) when (e is JsonException or ValidationException)
            {
                return Results.BadRequest(e.Message);
            }

            command.CorrelationId ??= Guid.NewGuid();
            if (command is PrintJobCommand { User.Username: not null } print)
            {
                var devices = received.RecentDevices.GetOrAdd(print.User.Username, _ => new());
                devices[print.Device.Id] = new RecentDevice(print.Device, DateTime.UtcNow);
            }

            await hub.Clients.Client(spooler.ConnectionId).SendAsync(method, command);
            return Results.Accepted(value: command);
        });

        app.MapGet("/received", () => new
        {
            spoolers = received.Spoolers.Values,
            tickets = received.Tickets.Values,
            previews = received.Previews.Select(preview => new { jobId = preview.Key, contentType = preview.Value.ContentType, length = preview.Value.Data.Length }),
            printSessions = received.PrintSessions,
            statuses = received.Statuses,
        });

        return app;
    }

    private static void Validate(Command command)
    {
        switch (command)
        {
            case PrintJobCommand print:
                print.Validate();
                break;
            case GeneratePreviewCommand preview:
                preview.Validate();
                break;
            case NotifyUserCommand notify:
                notify.Validate();
                break;
        }
    }

    private static string Issuer(HttpRequest request) => $"{request.Scheme}://{request.Host}";

    private static async Task<JsonNode> Body(HttpRequest request) => await JsonNode.ParseAsync(request.Body);
}
