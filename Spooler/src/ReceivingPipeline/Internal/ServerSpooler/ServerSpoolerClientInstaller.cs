using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Polly;
using WelsaRio.Api.Spooler;
using WelsaRio.Api.Spooler.Models;
using Spooler.Options;

namespace Spooler.ReceivingPipeline.Internal.ServerSpooler;

internal static class ServerSpoolerClientInstaller
{
    public static IServiceCollection InstallServerSpoolerClient(this IServiceCollection serviceCollection)
    {
        serviceCollection.AddTransient<BaseSpoolerUriDelegatingHandler>();

        serviceCollection.AddHttpClient(nameof(ServerSpoolerClient), ConfigureClient)
            .ConfigurePrimaryHttpMessageHandler(ConfigureHttpMessageHandlerCallback)
            .ConfigureHttpMessageHandlerBuilder(builder =>
                builder.AdditionalHandlers.Add(builder.Services.GetService<BaseSpoolerUriDelegatingHandler>()!))
            .AddPolicyHandler(PolicySelector);

        serviceCollection.AddSingleton<ISpooler, ServerSpoolerClient>();

        return serviceCollection;
    }

    private static void ConfigureClient(HttpClient client)
    {
        client.Timeout = Timeout.InfiniteTimeSpan;
        client.BaseAddress = new Uri("http://toSiPoslechenteNaCOMessage.dot");
    }

    private static HttpMessageHandler ConfigureHttpMessageHandlerCallback(IServiceProvider provider)
    {
        var siteServerOptions = provider.GetService<IOptions<SiteServerOptions>>()!;
        var httpClientLogger = provider.GetService<ILogger<ServerSpoolerClient>>()!;
        var disableCertificateValidation = siteServerOptions.Value.DisableCertificateValidation;
        if (disableCertificateValidation)
        {
            httpClientLogger.LogWarning("Certificate validation is disabled. Client will communicate with server even when the server certificate is not valid.");
        }

        return new DefaultServerSpoolerClientHandler(disableCertificateValidation, provider.GetService<ILogger<DefaultServerSpoolerClientHandler>>()!);
    }

    private static IAsyncPolicy<HttpResponseMessage> PolicySelector(IServiceProvider serviceProvider, HttpRequestMessage requestMessage)
    {
        return requestMessage.RequestUri!.AbsolutePath switch
        {
            { } path when path.StartsWith("/jobs") => RetryWithTimeoutIndefinitely(serviceProvider),
            _ => Policy.NoOpAsync<HttpResponseMessage>()
        };
    }

    private static IAsyncPolicy<HttpResponseMessage> RetryWithTimeoutIndefinitely(IServiceProvider provider)
    {
        var writeTimeout = Policy
            .TimeoutAsync(_ => TimeSpan.FromSeconds(100));

        return Policy
            .HandleResult<HttpResponseMessage>(message => !(message.IsSuccessStatusCode || message.StatusCode is HttpStatusCode.Unauthorized or HttpStatusCode.Forbidden))
            .Or<HttpRequestException>()
            .Or<TaskCanceledException>()
            .Or<Polly.Timeout.TimeoutRejectedException>()
            .WaitAndRetryForeverAsync(
                sleepDurationProvider: ExponentialBackoff,
                onRetry: OnRetry(provider)
            )
            .WrapAsync(writeTimeout);
    }

    private static TimeSpan ExponentialBackoff(int retryAttempt)
    {
        return TimeSpan.FromSeconds(Math.Min(Math.Pow(2, retryAttempt), 100));
    }

    private static Action<DelegateResult<HttpResponseMessage>, TimeSpan> OnRetry(IServiceProvider provider)
    {
        return (dr, ts) => OnRetry(dr, provider);
    }

    private static void OnRetry(DelegateResult<HttpResponseMessage> delegatedResult, IServiceProvider provider)
    {
        var logger = provider.GetService<ILogger<ServerSpoolerClient>>()!;
        logger.LogWarning("Connection failed, retrying. Check that server is available and port is not blocked. Reason: {Reason}",
            delegatedResult.Exception?.Message ?? delegatedResult.Result?.StatusCode.ToString());
    }
}
