/*
 * Accounting record holding the user name and finishing options of a print.
 */
namespace Spooler.Domain
{
    public class PrintReport
    {
        public readonly FinishingOptions FinishingOptions;
        public readonly string UserName;

        public PrintReport(string userName, FinishingOptions? finishingOptions)
        {
            UserName = userName;
            FinishingOptions = finishingOptions;
        }

        public static PrintReport? FromRequest(PrintRequest request)
        {
            // Returns null when the printer does not use offline accounting, and always returns
            // null for 3D requests.
            if (!request.Printer.OfflineAccounting ||
                request is PrintRequest3D)
                return null;

            return new PrintReport(request.User.UserName, request.PrintJob.FinishingOptions);
        }
    }
}
