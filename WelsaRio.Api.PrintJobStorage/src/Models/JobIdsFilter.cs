using System;
using System.Collections.Generic;
using System.Linq;
using Azure.Core;

namespace WelsaRio.Api.PrintJobStorage.Models
{
    /// <summary> JobIdsFilter. </summary>
    public partial class JobIdsFilter
    {
        /// <summary> Initializes a new instance of JobIdsFilter. </summary>
        /// <param name="printJobIds"> The Ids to filter by. </param>
        /// <exception cref="ArgumentNullException"> <paramref name="printJobIds"/> is null. </exception>
        public JobIdsFilter(IEnumerable<Guid> printJobIds)
        {
            // Rejected early because a null list could not be serialized as the filter array.
            if (printJobIds == null)
            {
                throw new ArgumentNullException(nameof(printJobIds));
            }

            // Copies the input once, so later changes to the caller's sequence do not alter the
            // filter and a lazy query is run only here.
            PrintJobIds = printJobIds.ToList();
        }

        /// <summary> The Ids to filter by. </summary>
        public IList<Guid> PrintJobIds { get; }
    }
}
