// STAND-IN: the desktop client, a program outside this repository that runs in each user's session
// beside a client-mode spooler. It connects to the spooler's hub /clientshub?clientID=<user>, answers
// SendAccessToken and SendCachedAccessToken by posting the user's access token with the request's
// nonce to POST /access-tokens, and prints every notification it receives. The token comes from the
// job service's /connect/token (password grant for the user; the job-service stand-in checks no
// password). No sign-in window, no stored credentials: the token is kept in memory only.
// Usage: DesktopClient [spoolerUrl (http://127.0.0.1:9631)] [user (alice)] [jobServiceUrl (http://127.0.0.1:5000)]
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.AspNetCore.SignalR.Client;

var spoolerUrl = (args.Length > 0 ? args[0] : "http://127.0.0.1:9631").TrimEnd('/');
var user = args.Length > 1 ? args[1] : "alice";
var jobServiceUrl = (args.Length > 2 ? args[2] : "http://127.0.0.1:5000").TrimEnd('/');

using var http = new HttpClient();
string cachedToken = null;

async Task<string> Token(bool useCache)
{
    if (useCache && cachedToken != null)
    {
        return cachedToken;
    }

    var response = await http.PostAsync(jobServiceUrl + "/connect/token", new FormUrlEncodedContent(new Dictionary<string, string>
    {
        ["grant_type"] = "password",
        ["client_id"] = "desktop-client",
        ["username"] = user,
        ["password"] = string.Empty,
    }));
    response.EnsureSuccessStatusCode();
    using var body = JsonDocument.Parse(await response.Content.ReadAsStringAsync());
    return cachedToken = body.RootElement.GetProperty("access_token").GetString();
}

async Task Answer(string method, JsonElement command, bool useCache)
{
    var nonce = command.GetProperty("nonce").GetString();
    string token = null;
    try
    {
        token = await Token(useCache);
    }
    catch (Exception e) when (e is HttpRequestException or JsonException)
    {
        Console.WriteLine($"{method}: no token from {jobServiceUrl}: {e.Message}");
    }

    // A null token tells the spooler that none is to be had.
    using var request = new HttpRequestMessage(HttpMethod.Post, spoolerUrl + "/access-tokens")
    {
        Content = JsonContent.Create(new { nonce, accessToken = token }),
    };
    if (token != null)
    {
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
    }

    var response = await http.SendAsync(request);
    Console.WriteLine($"{method} {command}: token {(token == null ? "none" : "sent")}, spooler answered {(int)response.StatusCode}");
}

var connection = new HubConnectionBuilder()
    .WithUrl($"{spoolerUrl}/clientshub?clientID={Uri.EscapeDataString(user)}")
    .WithAutomaticReconnect()
    .Build();

connection.On<JsonElement>("SendAccessToken", command =>
    Answer("SendAccessToken", command, !(command.TryGetProperty("clearCachedCredentials", out var clear) && clear.GetBoolean())));
connection.On<JsonElement>("SendCachedAccessToken", command => Answer("SendCachedAccessToken", command, true));
foreach (var method in new[] { "SendPrintJobNotification", "SendServerConnectionStatusChanged", "SendUndeliveredJobNotification", "ShowEmergencyPrint" })
{
    connection.On<JsonElement>(method, command => Console.WriteLine($"{method} {command}"));
}

connection.Reconnecting += error => { Console.WriteLine($"Connection lost ({error?.Message}), reconnecting"); return Task.CompletedTask; };
connection.Reconnected += _ => { Console.WriteLine("Reconnected"); return Task.CompletedTask; };
connection.Closed += error => { Console.WriteLine($"Connection closed ({error?.Message})"); return Task.CompletedTask; };

await connection.StartAsync();
Console.WriteLine($"Connected to {spoolerUrl}/clientshub as {user}; Ctrl+C ends");
var stop = new TaskCompletionSource();
Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.TrySetResult(); };
await stop.Task;
await connection.DisposeAsync();
