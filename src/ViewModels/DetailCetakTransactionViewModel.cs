/*
 * Carries one print record: kiosk, certificate and form numbers, print type, printer name and
 * source, the cipher text beside the decrypted name, NIK, sex, birthplace and birth date as
 * separate strings, and the creation time.
 */
using System;

namespace SignalBroker.ViewModels
{
    /// <summary>
    /// A print with the decrypted identity of the person printed for.
    /// </summary>
    public class DetailCetakTransactionViewModel
    {
        public string kd_kiosk { get; set; }
        public string no_certificate { get; set; }
        public string no_blangko { get; set; }
        public string cipher_text { get; set; }
        public string jenis_cetak { get; set; }
        public string nama_pencetak { get; set; }
        public string source_print { get; set; }
        public DateTime? created_at { get; set; }
        public string decrypt_nama { get; set; }
        public string decrypt_nik { get; set; }
        public string decrypt_jenis_kelamin { get; set; }
        public string decrypt_tempat_lahir { get; set; }
        public string decrypt_tanggal_lahir { get; set; }
        /// <summary>
        /// Nothing here ties created_at_formatted to created_at; whoever fills the object must set
        /// both.
        /// </summary>
        public string created_at_formatted { get; set; }
    }
}
