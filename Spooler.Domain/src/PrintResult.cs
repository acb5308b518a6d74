/*
 * Outcome of one job: its Guid, result code and optional result data, plus an accounting report
 * that may be null.
 */
using System;
using Newtonsoft.Json;

namespace Spooler.Domain
{
    public class PrintResult
    {
        public readonly Guid JobGuid;
        public readonly PrintReport PrintReport;
        public readonly ResultCode ResultCode;
        public readonly string? ResultData;

        public PrintResult(Guid jobGuid, ResultCode resultCode, string? resultData, PrintReport? printReport)
        {
            JobGuid = jobGuid;
            ResultCode = resultCode;
            ResultData = resultData;
            PrintReport = printReport;
        }
    }
}
