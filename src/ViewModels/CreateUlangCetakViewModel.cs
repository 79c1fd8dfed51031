/*
 * Carries a reprint request as settable properties: the kiosk, form code, file number and year, a
 * note, two nullable status integers, and who and when for submission, verification, creation and
 * update.
 */
using System;

namespace SignalBroker.ViewModels
{
    /// <summary>
    /// A reprint request or its verification, with the caller's branch (kantor_id).
    /// </summary>
    public class CreateUlangCetakViewModel
    {
        public int id { get; set; }
        /// <summary>
        /// kantor_id is the one field here that the list row UlangCetakViewModel does not carry.
        /// </summary>
        public string kantor_id { get; set; }
        public string kd_kiosk { get; set; }
        public string kd_blangko { get; set; }
        public string no_berkas { get; set; }
        public string tahun { get; set; }
        public string keterangan { get; set; }
        public int? status { get; set; }
        public int? status_updated { get; set; }
        public DateTime? pengajuan_at { get; set; }
        public string pengajuan_by { get; set; }
        public DateTime? verifikator_at { get; set; }
        public string verifikator_by { get; set; }
        public DateTime? created_at { get; set; }
        public string created_by { get; set; }
        public DateTime? updated_at { get; set; }
    }
}
