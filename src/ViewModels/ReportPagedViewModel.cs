/*
 * Returns one page of reports together with the total number of records available.
 */
using System.Collections.Generic;

namespace SignalBroker.ViewModels
{
    public class ReportPagedViewModel
    {
        public List<ReportViewModel> innerReports { get; set; }
        public int availableRecords { get; set; }
    }
}
