# Runs when a desktop client connects (EventEngineEnabled). $variable.Value holds ClientId, QueueManager and PrintQueues.
$logger.LogInformation("Client $($variable.Value.ClientId) connected; its print queues: $(@($variable.Value.PrintQueues | ForEach-Object QueueName) -join ', ')")
