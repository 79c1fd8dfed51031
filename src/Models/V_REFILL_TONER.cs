/*
 * Per-kiosk toner record with location text: color, serial_number_before and serial_number_toner,
 * remaining_toner and toner_percentage, pic and created_at. created_at_formatted is derived on
 * read and is not stored.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;

namespace SignalBroker.Models
{
    public class V_REFILL_TONER
    {
        public int id { get; set; }

        public string kd_kiosk { get; set; }
        public string client_id { get; set; }
        public string province { get; set; }
        public string location { get; set; }
        public string address { get; set; }
        public DateTime? created_at { get; set; }
        public string color { get; set; }
        public string serial_number_before { get; set; }
        /// <summary>
        /// Unlike in V_PRINTER, these numbers have no 0 default, so a new object starts with null.
        /// </summary>
        public int? remaining_toner { get; set; }
        public string serial_number_toner { get; set; }
        public int? toner_percentage { get; set; }
        public string pic { get; set; }
        /// <summary>
        /// Preformatted text of created_at, computed from it on each read; not a column of the
        /// query.
        /// </summary>
        [NotMapped]
        public string created_at_formatted => created_at?.ToString("dd MMM yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);

    }
}
