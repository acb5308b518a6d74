// STAND-IN: the cloud print-job storage service, which this repository does not hold. It serves on
// 127.0.0.1 the paths that the spooler's remote job store and 015's print-job clients spell, and
// keeps everything in memory: per tenant and job, the "data", "metadata" and "preview" contents.
// A request without a bearer token is refused with 401; the token itself is not checked.
// GET /received lists what is stored. Settings: --urls (default http://127.0.0.1:5010).
using System.Collections.Concurrent;
using System.Text.Json;

namespace PrintJobStorage.StandIn;

public static class PrintJobStorageStandIn
{
    private static readonly string[] Types = { "data", "metadata", "preview" };

    public static void Main(string[] args) => Create(args).Run();

    public static WebApplication Create(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        if (string.IsNullOrEmpty(builder.Configuration["urls"]))
        {
            builder.WebHost.UseUrls("http://127.0.0.1:5010");
        }

        var app = builder.Build();
        // Key: (tenant, job, type).
        var store = new ConcurrentDictionary<(string Tenant, Guid Job, string Type), byte[]>();

        app.MapGet("/health/readiness", () => Results.Ok());
        app.MapGet("/health/liveness", () => Results.Ok());
        app.MapGet("/received", () => store.Select(entry => new { tenant = entry.Key.Tenant, jobId = entry.Key.Job, type = entry.Key.Type, length = entry.Value.Length }));

        var jobs = app.MapGroup("/tenants/{tenantId}/print-jobs").AddEndpointFilter(async (context, next) =>
            context.HttpContext.Request.Headers.Authorization.ToString().StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase)
                ? await next(context)
                : Results.Unauthorized());

        IEnumerable<Guid> Ids(string tenantId) => store.Keys.Where(key => key.Tenant == tenantId).Select(key => key.Job).Distinct();
        jobs.MapGet("/ids", (string tenantId) => Ids(tenantId));
        jobs.MapPost("/ids", async (string tenantId, HttpRequest request) =>
        {
            // The spooler writes the filter in Pascal case, 015's client in camel case.
            var filter = await JsonDocument.ParseAsync(request.Body);
            var requested = filter.RootElement.EnumerateObject()
                .Where(property => property.Name.Equals("printJobIds", StringComparison.OrdinalIgnoreCase))
                .SelectMany(property => property.Value.EnumerateArray().Select(id => id.GetGuid()));
            return Ids(tenantId).Intersect(requested);
        });

        jobs.MapGet("/{jobId:guid}/{type}", (string tenantId, Guid jobId, string type, long? length) =>
            Types.Contains(type) && store.TryGetValue((tenantId, jobId, type), out var content)
                ? Results.Bytes(length is { } first && first < content.Length ? content[..(int)first] : content, "application/octet-stream")
                : Results.NotFound());
        jobs.MapMethods("/{jobId:guid}/{type}", new[] { HttpMethods.Head }, (string tenantId, Guid jobId, string type, HttpResponse response) =>
        {
            if (!Types.Contains(type) || !store.TryGetValue((tenantId, jobId, type), out var content))
            {
                return Results.NotFound();
            }

            response.ContentLength = content.Length;
            return Results.Ok();
        });
        jobs.MapPut("/{jobId:guid}/{type}", async (string tenantId, Guid jobId, string type, bool? syncToRemote, HttpRequest request) =>
        {
            if (!Types.Contains(type))
            {
                return Results.NotFound();
            }

            using var content = new MemoryStream();
            await request.Body.CopyToAsync(content);
            store[(tenantId, jobId, type)] = content.ToArray();
            return Results.Created();
        });
        jobs.MapDelete("/{jobId:guid}/{type}", (string tenantId, Guid jobId, string type) =>
            store.TryRemove((tenantId, jobId, type), out _) ? Results.NoContent() : Results.NotFound());

        return app;
    }
}
