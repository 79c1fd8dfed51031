/*
 * Holds a kiosk's place with its paper count and four toner levels, each nullable so that a
 * missing reading stays null instead of becoming zero.
 */
using System;

namespace SignalBroker.ViewModels
{
    /// <summary>
    /// A kiosk's printer levels as last reported (created_date).
    /// </summary>
    public class PrinterDetailViewModel
    {
        public string kd_kiosk { get; set; }
        public string province { get; set; }
        public string location { get; set; }
        public string address { get; set; }
        public int? papers_qty { get; set; }
        public int? toner_cyan { get; set; }
        public int? toner_magenta { get; set; }
        public int? toner_yellow { get; set; }
        public int? toner_black { get; set; }
        public DateTime? created_date { get; set; }
    }
}
