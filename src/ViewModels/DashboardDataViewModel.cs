/*
 * Gathers dashboard figures in one object: counts as ints with only the print and verification
 * totals nullable, latest dates already as strings, and three lists for kiosk details, chart
 * markers and grouped print and verification data.
 */
using System.Collections.Generic;

namespace SignalBroker.ViewModels
{
    /// <summary>
    /// Dashboard totals, latest dates, status counts and chart data.
    /// </summary>
    public class DashboardDataViewModel
    {
        public int total_kantah { get; set; }
        public string tgl_akhir_dibuat_kantah { get; set; }
        public int total_kiosk { get; set; }
        public string tanggal_akhir_dibuat_kiosk { get; set; }
        public int? total_cetak { get; set; }
        public string tanggal_akhir_cetak { get; set; }
        public int? total_verification { get; set; }
        public string tanggal_akhir_verifikasi { get; set; }
        public int totalKioskPerCetak { get; set; }
        public int totalKioskPerVerif { get; set; }
        public int total_kiosk_aktif { get; set; }
        public int total_kiosk_belum_aktif { get; set; }
        /// <summary>
        /// The lists have no initializer, so they read as null until whatever fills the object
        /// assigns them.
        /// </summary>
        public List<DetailKioskViewModel> detail_kiosk { get; set; }
        public List<MarkerKiosk> data_chart_kiosks { get; set; }
        public List<TransPrintVerifViewModel> trans_cetak_verif_group { get; set; }
    }
}
