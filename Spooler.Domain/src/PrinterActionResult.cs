/*
 * Result of a printer action; by default it holds Success and an empty error message.
 */
namespace Spooler.Domain
{
    public class PrinterActionResult
    {
        public readonly string ErrorMessage;
        public readonly ResultCode ResultCode;

        public PrinterActionResult(ResultCode resultCode = ResultCode.Success, string errorMessage = "")
        {
            ResultCode = resultCode;
            ErrorMessage = errorMessage;
        }
    }
}
