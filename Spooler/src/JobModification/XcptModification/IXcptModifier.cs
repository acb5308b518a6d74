/*
 * Rewrites an XCPT section found in a job for a request and returns the result as a string.
 */
using Spooler.Domain;

namespace Spooler.JobModification.XcptModification
{
    public interface IXcptModifier
    {
        string ModifyXcpt(XcptInJob xcpt, PrintRequest request);
    }
}
