/*
 * Bundles a job, a user and a target printer with an optional PathToPrintingSpooler queue and an
 * offline flag.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Spooler.Domain
{
    public class PrintRequest
    {
        /// <summary>
        /// Used by JSON deserialization. Offline is not serialized, so a deserialized request
        /// always has Offline false.
        /// </summary>
        [JsonConstructor]
        public PrintRequest(PrintJob printJob, User user, Printer printer, Queue<string>? pathToPrintingSpooler = null) : this(printJob, user, printer, false, pathToPrintingSpooler)
        {
        }
        
        public PrintRequest(PrintJob printJob, User user, Printer printer, bool offline, Queue<string>? pathToPrintingSpooler = null)
        {
            PrintJob = printJob;
            User = user;
            Printer = printer;
            PathToPrintingSpooler = pathToPrintingSpooler;
            Offline = offline;
        }

        [JsonIgnore]
        public readonly bool Offline;
        public readonly Queue<string>? PathToPrintingSpooler;
        public readonly Printer Printer;
        public readonly PrintJob PrintJob;
        public readonly User User;

        /// <summary>
        /// Also not serialized; it holds Pjl, the enum's first value, until it is set.
        /// </summary>
        [JsonIgnore]
        public FinishingOptionsApplicationMode IppDeliveryFinishingOptionsApplicationMode { get; set; }
    }
}
