/*
 * A job info whose Properties start from PrintJobProperties3D.WithDefaults() instead of null.
 */
using Newtonsoft.Json;

namespace Spooler.Domain;

public class JobInfo3D: JobInfo
{
    public JobInfo3D() : base() { }

    public PrintJobProperties3D Properties { get; set; } = PrintJobProperties3D.WithDefaults();
}
