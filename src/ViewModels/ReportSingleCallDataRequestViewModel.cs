/*
 * Asks for one phone number's call data within a start-to-end range held in the nested class.
 */
using System;

namespace SignalBroker.ViewModels
{
    public class ReportSingleCallDataRequestViewModel
    {
        public string phoneNumber { get; set; }
        public DateRangeViewModel dateRange { get; set; }

        public class DateRangeViewModel
        {
            public DateTime start { get; set; }
            public DateTime end { get; set; }
        }
    }
}
