/*
 * Carries one verification: kiosk, source and pic, the cipher text beside its decrypted name, NIK,
 * sex, birthplace and birth date, and the creation time both as a DateTime and as preformatted
 * text.
 */
using System;

namespace SignalBroker.ViewModels
{
    /// <summary>
    /// A verification with its decrypted identity.
    /// </summary>
    public class DetailVerifTransactionViewModel
    {
        public string kd_kiosk { get; set; }
        public string source { get; set; }
        public string pic { get; set; }
        public string cipher_text { get; set; }
        public string decrypt_nama { get; set; }
        public string decrypt_nik { get; set; }
        public string decrypt_jenis_kelamin { get; set; }
        public string decrypt_tempat_lahir { get; set; }
        public string decrypt_tanggal_lahir { get; set; }
        public DateTime? created_at { get; set; }
        public string created_at_formatted { get; set; }
    }
}
