// STAND-IN: the cloud print-job storage service, which this repository does not hold. It serves on
// 127.0.0.1 the paths that the spooler's remote job store and the print-job clients of
// WelsaRio.Api.PrintJobStorage spell, and keeps everything in memory: per tenant and job, the "data",
// "metadata" and "preview" contents.
// A request needs a bearer token signed with a key that the job service (the job-service stand-in at
// --Authority) publishes at the time, else it is refused with 401; a tenant other than the token's
// tenant_id is refused with 403. GET /received lists what is stored.
// Settings: --urls (default http://127.0.0.1:5010), --Authority (default http://127.0.0.1:5000).
using System.Collections.Concurrent;
using System.Text.Json;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.IdentityModel.Tokens;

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

        var authority = (builder.Configuration["Authority"] ?? "http://127.0.0.1:5000").TrimEnd('/');
        var keys = new HttpClient();
        builder.Services.AddAuthorization();
        builder.Services.AddAuthentication(JwtBearerDefaults.AuthenticationScheme).AddJwtBearer(options =>
            options.TokenValidationParameters = new TokenValidationParameters
            {
                ValidIssuer = authority,
                ValidAudience = authority + "/resources",
                // Read for every token, so a restarted job service's new key holds at once and its old one no longer.
                IssuerSigningKeyResolver = (_, _, _, _) =>
                    new JsonWebKeySet(keys.GetStringAsync(authority + "/.well-known/openid-configuration/jwks").GetAwaiter().GetResult()).GetSigningKeys(),
            });
        var app = builder.Build();
        // Key: (tenant, job, type).
        var store = new ConcurrentDictionary<(string Tenant, Guid Job, string Type), byte[]>();

        app.MapGet("/health/readiness", () => Results.Ok());
        app.MapGet("/health/liveness", () => Results.Ok());
        app.MapGet("/received", () => store.Select(entry => new { tenant = entry.Key.Tenant, jobId = entry.Key.Job, type = entry.Key.Type, length = entry.Value.Length }));

        var jobs = app.MapGroup("/tenants/{tenantId}/print-jobs").RequireAuthorization().AddEndpointFilter(async (context, next) =>
            context.HttpContext.User.FindFirst("tenant_id")?.Value == (string)context.HttpContext.GetRouteValue("tenantId")
                ? await next(context)
                : Results.Forbid());

        IEnumerable<Guid> Ids(string tenantId) => store.Keys.Where(key => key.Tenant == tenantId).Select(key => key.Job).Distinct();
        jobs.MapGet("/ids", (string tenantId) => Ids(tenantId));
        jobs.MapPost("/ids", async (string tenantId, HttpRequest request) =>
        {
            // The spooler writes the filter in Pascal case, WelsaRio.Api.PrintJobStorage's client in camel case.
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
