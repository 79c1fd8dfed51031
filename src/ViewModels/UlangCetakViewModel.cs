/*
 * Holds one reprint request for display, pairing each nullable timestamp with a _text twin and the
 * numeric status_updated with status_updated_text, and adding the kiosk location and updated_by,
 * which the request model lacks.
 */
using System;

namespace SignalBroker.ViewModels
{
    /// <summary>
    /// One reprint request row of the lists, with its kiosk location, status text and dates as text.
    /// </summary>
    public class UlangCetakViewModel
    {
        public int id { get; set; }
        public string locationKiosk { get; set; }
        public string kd_kiosk { get; set; }
        public string kd_blangko { get; set; }
        public string no_berkas { get; set; }
        public string tahun { get; set; }
        public string keterangan { get; set; }
        public int? status { get; set; }
        public int? status_updated { get; set; }
        /// <summary>
        /// The _text fields are independent strings; nothing here formats them from their DateTime
        /// or status partners, so code that fills one must fill the other.
        /// </summary>
        public string status_updated_text { get; set; }
        public DateTime? pengajuan_at { get; set; }
        public string pengajuan_at_text { get; set; }
        public string pengajuan_by { get; set; }
        public DateTime? verifikator_at { get; set; }
        public string verifikator_at_text { get; set; }
        public string verifikator_by { get; set; }
        public string updated_by { get; set; }
        public DateTime? updated_at { get; set; }
        public string updated_at_text { get; set; }
        public string created_by { get; set; }
        public DateTime? created_at { get; set; }
        public string created_at_text { get; set; }
    }
}
