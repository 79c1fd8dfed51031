namespace SignalBroker.ViewModels
{
    /// <summary>
    /// One event in the reprint history of a form code, with its status text and user names.
    /// </summary>
    public class RiwayatUlangCetakViewModel
    {
        public int id { get; set; }
        public string no_berkas { get; set; }
        public string tahun { get; set; }
        public string keterangan { get; set; }
        public int? status { get; set; }
        public string statusAjuDanVerif { get; set; }
        public string kd_blangko { get; set; }
        public string kd_kiosk { get; set; }
        public string tanggalAjuDanVerif { get; set; }
        public string pengajuan_by { get; set; }
        public string verifikator_by { get; set; }
    }
}
