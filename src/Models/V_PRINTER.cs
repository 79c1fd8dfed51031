/*
 * Per-kiosk printer snapshot with location text, a paper quantity, four toner levels and a serial
 * number for each toner color. It has no table or key attributes.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;

namespace SignalBroker.Models
{
    public class V_PRINTER
    {
        public int id { get; set; }

        public string kd_kiosk { get; set; }
        public string client_id { get; set; }
        public string province { get; set; }
        public string location { get; set; }
        public string address { get; set; }
        /// <summary>
        /// Counts start at 0 on new objects rather than null, but the nullable type still lets a
        /// null be held.
        /// </summary>
        public int? papers_qty { get; set; } = 0;
        public int? toner_black { get; set; } = 0;
        public int? toner_cyan { get; set; } = 0;
        public int? toner_magenta { get; set; } = 0;
        public int? toner_yellow { get; set; } = 0;
        public string sn_black { get; set; }
        public string sn_cyan { get; set; }
        public string sn_magenta { get; set; }
        public string sn_yellow { get; set; }

    }
}
