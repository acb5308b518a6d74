/*
 * Builds per-user names of the form "Q-{username}-{queueName}", which serve as port names and, as
 * a prefix, as search patterns.
 */
namespace Spooler.Queues.Management;

internal static class QueueNameHelpers
{
    internal static string PrefixedQueueName(string username, string queueName)
    {
        return QueuePrefix(username) + queueName;
    }

    internal static string QueuePrefix(string username)
    {
        return "Q-" + username + "-";
    }
}
