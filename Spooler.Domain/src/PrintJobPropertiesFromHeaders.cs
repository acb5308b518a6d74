/*
 * Immutable job settings read from headers, which PrintJobProperties.Apply folds in; a null Copies
 * means no copy count was given.
 */
namespace Spooler.Domain
{
    public class PrintJobPropertiesFromHeaders
    {
        public PrintJobPropertiesFromHeaders(bool isBw, bool isDuplex, int? copies, bool forceBw)
        {
            IsBw = isBw;
            IsDuplex = isDuplex;
            Copies = copies;
            ForceBw = forceBw;
        }

        public bool IsBw { get; }

        public bool IsDuplex { get; }

        public int? Copies { get; }

        public bool ForceBw { get; }
    }
}
