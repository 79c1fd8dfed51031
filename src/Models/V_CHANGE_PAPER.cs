/*
 * Read-only shape with no table or key attributes, holding a kiosk's paper fields with location
 * text: a start and end kd_blangko range, gramation, remaining_paper, amount_added and pic.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;

namespace SignalBroker.Models
{
    public class V_CHANGE_PAPER
    {
        public int id { get; set; }
        public string kd_kiosk { get; set; }
        public string client_id { get; set; }
        public string province { get; set; }
        public string location { get; set; }
        public string address { get; set; }
        public DateTime? created_at { get; set; }
        public string start_kd_blangko { get; set; }
        public string end_kd_blangko { get; set; }
        /// <summary>
        /// The three counts start at 0 on a new object rather than null, though their type still
        /// allows null.
        /// </summary>
        public int? gramation { get; set; } = 0;
        public int? remaining_paper { get; set; } = 0;
        public int? amount_added { get; set; } = 0;
        public string pic { get; set; }
        /// <summary>
        /// Uses invariant culture, so the month is an English three-letter abbreviation whatever
        /// the server locale; a null created_at gives null.
        /// </summary>
        [NotMapped]
        public string created_at_formatted => created_at?.ToString("dd MMM yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);

    }
}
