/*
 * Holds two parallel sets of eight request counters, one plain and one suffixed _all; all are
 * non-nullable ints, so a counter nobody fills reads 0.
 */
namespace SignalBroker.ViewModels
{
    /// <summary>Counts of the caller's named report requests and, for sa, of all of them (_all).</summary>
    public class StatisticsViewModel
    {
        public int total_requests { get; set; }
        public int queued { get; set; }
        public int done { get; set; }
        public int inprogress { get; set; }
        public int signalsToBeVerified { get; set; }
        public int noConfirmedAreacode { get; set; }
        public int noUnconfirmedAreacode { get; set; }
        public int runningNow { get; set; }
        /// <summary>
        /// The _all set mirrors the first eight names one for one, so adding a counter means adding
        /// its twin here as well.
        /// </summary>
        public int total_requests_all { get; set; }
        public int queued_all { get; set; }
        public int done_all { get; set; }
        public int inprogress_all { get; set; }
        public int signalsToBeVerified_all { get; set; }
        public int noConfirmedAreacode_all { get; set; }
        public int noUnconfirmedAreacode_all { get; set; }
        public int runningNow_all { get; set; }
    }
}
