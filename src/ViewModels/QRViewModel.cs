using System;

namespace SignalBroker.ViewModels
{
    /// <summary>
    /// The person's e-KTP data carried in a QR code; the names are the JSON names.
    /// </summary>
    public class QRViewModel
    {
        public string transaction_id { get; set; }
        public string nik { get; set; }
        public string nama { get; set; }
        public string jenis_kelamin { get; set; }
        public string tempat_lahir { get; set; }
        public string tanggal_lahir { get; set; }
        public DateTime created_at { get; set; }
        public DateTime expired { get; set; }
    }
}
