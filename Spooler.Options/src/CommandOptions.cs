/*
 * Holds a timeout, with one distinct options type per Command type.
 */
using System;
using WelsaRio.Api.JobService.Models;

namespace Spooler.Options;

public class CommandOptions<T> where T : Command
{
    public TimeSpan Timeout { get; set; }
}
