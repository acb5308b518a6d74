# Runs when a desktop client disconnects (EventEngineEnabled). $variable.Value holds ClientId, QueueManager and PrintQueues.
$logger.LogInformation("Client $($variable.Value.ClientId) disconnected; deployed print queues: $(@($variable.Value.PrintQueues | ForEach-Object QueueName) -join ', ')")
