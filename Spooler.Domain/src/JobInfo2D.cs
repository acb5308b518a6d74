/*
 * A job info whose Properties start from PrintJobProperties.WithDefaults() instead of null.
 */
using Newtonsoft.Json;

namespace Spooler.Domain;

public class JobInfo2D : JobInfo
{
    public JobInfo2D() : base() { }

    public PrintJobProperties Properties { get; set; } = PrintJobProperties.WithDefaults();
}
