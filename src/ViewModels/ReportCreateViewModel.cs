/*
 * Bundles one request record or a list of them with verification limits, a confidence range and a
 * period.
 */
using System;
using System.Collections.Generic;

namespace SignalBroker.ViewModels
{
    /// <summary>A report request: its parameters and period, and one record or several.</summary>
    public class ReportCreateViewModel
    {
        public ReportSingleRecordRequestViewModel singleRecordRequest { get; set; }
        public List<ReportSingleRecordRequestViewModel> multiRecordRequests { get; set; }
        public int maxNoToBeVerified { get; set; }
        public int maxNoToBeVerifiedForRepeat { get; set; }
        public double minConfidence { get; set; }
        public double maxConfidence { get; set; }
        /// <summary>
        /// The dates are not nullable, so a request that omits them binds DateTime.MinValue rather
        /// than null.
        /// </summary>
        public DateTime startDate { get; set; }
        public DateTime endDate { get; set; }
    }
}
