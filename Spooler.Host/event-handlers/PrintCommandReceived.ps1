# Runs for each print command from the job service when SpoolerOptions:EventEngineEnabled is true.
# $variable.Value is the PrintJobCommand: what this script changes in it is what the spooler prints.
$command = $variable.Value
$logger.LogInformation("Print command for session $($command.PrintSessionId): $($command.PrintTickets.Count) job(s) to $($command.Device.PrintingEndpoint)")
