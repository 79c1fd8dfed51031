/*
 * Toner entry tied to a downtime_id and kiosk, holding the printer name and version, both serial
 * numbers, color, levels, jumlah_cetak and creator. It has no table or key attributes.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;

namespace SignalBroker.Models
{
    
    public class V_TONER
    {
        public int id { get; set; }
        public string downtime_id { get; set; }
        public string kd_kiosk { get; set; }
        public string printer_name { get; set; }
        public string printer_version { get; set; }
        public string serial_number_toner { get; set; }
        public string serial_number_before { get; set; }
        public string color { get; set; }
        public int? remaining_toner { get; set; }
        public int? toner_percentage { get; set; }
        public DateTime? created_at { get; set; }
        public string created_by { get; set; }
        public int? jumlah_cetak { get; set; }
        /// <summary>
        /// Same format as the other created_at_formatted properties: invariant culture and a
        /// 24-hour clock, with null when created_at is null.
        /// </summary>
        [NotMapped]
        public string created_at_formatted => created_at?.ToString("dd MMM yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
    }
}
