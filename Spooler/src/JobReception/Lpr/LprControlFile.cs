/*
 * Collects job attributes from LPR control-file commands and can derive the user name from the job
 * title. SetAttributeFromCommand is called once per command and stores the operands of P, N and T.
 * ExtractUserFromTitle then splits the current title with the configured delimiter regex. If the
 * configured part exists and is not empty, it becomes UserName and is optionally stripped from the
 * title. Options are read from the monitor on every access.
 */
using System.Text.RegularExpressions;
using Microsoft.Extensions.Logging;
using Spooler.Options;

namespace Spooler.JobReception.Lpr;

internal class LprControlFile
{
    private readonly IOptionsModifiedMonitor<JobReceivingOptions> jobReceivingOptionsMonitor;
    private readonly ILogger<LprControlFile> logger;
    private string jobFileName;
    private string jobTitle;


    public string UserName { get; private set; } = "";

    public LprControlFile(ILogger<LprControlFile> logger, IOptionsModifiedMonitor<JobReceivingOptions> jobReceivingOptionsMonitor)
    {
        this.logger = logger;
        this.jobReceivingOptionsMonitor = jobReceivingOptionsMonitor;
    }

    private JobReceivingOptions JobReceivingOptions => jobReceivingOptionsMonitor.CurrentValue;

    /// <summary>
    /// A T title takes precedence over an N file name, and with neither set the title is an empty
    /// string.
    /// </summary>
    public string JobTitle => jobTitle ?? jobFileName ?? "";

    public void SetAttributeFromCommand(LprCommand command)
    {
        // Operands are rejoined with single spaces, so a multi-word title arrives as one string.
        // Codes other than P, N and T are ignored.
        var operands = string.Join(" ", command.Operands);
        logger.LogTrace($"Processing LPR command [{command}].");
        switch (command.Code)
        {
            case (byte) 'P':
                UserName = operands;
                break;
            case (byte) 'N':
                jobFileName = operands;
                break;
            case (byte) 'T':
                jobTitle = operands;
                break;
        }
    }

    public void ExtractUserFromTitle()
    {
        try
        {
            logger.LogDebug("Extracting username from job title.");

            var split = Regex.Split(JobTitle, JobReceivingOptions.ParseUserFromTitleDelimiter);
            // Example: title "jdoe_report" with delimiter "_" splits into two parts, so index 1
            // yields "report", while index 2 logs this warning and leaves UserName unchanged.
            if (split.Length <= JobReceivingOptions.ParseUserFromTitleIndex)
            {
                logger.LogWarning(
                    "Cannot extract username from title {JobTitle}. Title has only {TitleLength} parts, but user name index is {UserNameIndexInJobTitle}.",
                    JobTitle, split.Length, JobReceivingOptions.ParseUserFromTitleIndex);
                return;
            }

            if (string.IsNullOrEmpty(split[JobReceivingOptions.ParseUserFromTitleIndex]))
            {
                logger.LogWarning(
                    "Cannot extract username from title {JobTitle}. Part at user name index {UserNameIndexInJobTitle} is empty.",
                    JobTitle, JobReceivingOptions.ParseUserFromTitleIndex);
                return;
            }

            UserName = split[JobReceivingOptions.ParseUserFromTitleIndex];
            logger.LogInformation("Username {Username} was parsed from job title {JobTitle}.", UserName, JobTitle);

            if (JobReceivingOptions.ParseUserFromTitlePreserverTitle)
            {
                return;
            }

            // The pattern removes the user name together with the delimiter after it or before it.
            // For example, "jdoe_report" with "_" and the flag set loses "jdoe_". Any remaining
            // literal occurrences of the name are then removed as well.
            var removeRegEx = JobReceivingOptions.RemoveDelimiterAfterParsedUsername
                ? Regex.Escape(UserName) + JobReceivingOptions.ParseUserFromTitleDelimiter
                : JobReceivingOptions.ParseUserFromTitleDelimiter + Regex.Escape(UserName);

            var newJobTitle = Regex.Replace(JobTitle, removeRegEx, "").Replace(UserName, "");
            logger.LogDebug("Username {Username} is removed from job title {JobTitle}. New job title is {JobTitle}", UserName, JobTitle, newJobTitle);

            jobTitle = newJobTitle;
        }
        catch (Exception exception)
        {
            logger.LogError(exception, "Problem occurred when extracting username from title {JobTitle}.", JobTitle);
        }
    }
}
