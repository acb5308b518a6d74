/*
 * Puts a given connection factory and endpoint into a hub connection builder's services, which the
 * built HubConnection resolves to open its transport in place of a URL set with WithUrl.
 */
using System.Net;
using Microsoft.AspNetCore.Connections;
using Microsoft.AspNetCore.SignalR;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.DependencyInjection;

namespace Spooler.JobServiceCommunication.Commands;


internal static class HubConnectionBuilderExtensions
{
    internal static IHubConnectionBuilder WithConnectionFactoryAndEndpoint(this IHubConnectionBuilder hubConnectionBuilder, IConnectionFactory connectionFactory, EndPoint endPoint)
    {
        hubConnectionBuilder.Services.AddSingleton(connectionFactory);
        hubConnectionBuilder.Services.AddSingleton(endPoint);
        return hubConnectionBuilder;
    }
}
