using Microsoft.EntityFrameworkCore;
using SignalBroker.Models;

namespace SignalBroker.Repositories
{
    /// <summary>
    /// The transaction reports' reads: prints, verifications and kiosks, over the program's own
    /// context.
    /// </summary>
    public class UnitOfWork
    {
        public UnitOfWork(SignalDataContext context)
        {
            TrCetak = new TrCetakRepository(context);
            TrVerif = new TrVerifRepository(context);
            Kiosk = new KioskRepository(context);
        }

        public TrCetakRepository TrCetak { get; }
        public TrVerifRepository TrVerif { get; }
        public KioskRepository Kiosk { get; }
    }

    public class TrCetakRepository(SignalDataContext context)
    {
        /// <summary>
        /// The prints that are not deleted, of one kiosk and print type when given, within the
        /// period when both dates are given (the end day included).
        /// </summary>
        public Task<List<PRINT>> GetDataPrint(DateTime start_date, DateTime end_date, string jenis_print, string kd_kiosk)
        {
            var query = context.PRINTs.AsNoTracking().Where(p => !p.is_deleted);
            if (!string.IsNullOrEmpty(kd_kiosk)) query = query.Where(p => p.kd_kiosk == kd_kiosk);
            if (!string.IsNullOrEmpty(jenis_print)) query = query.Where(p => p.jenis_cetak == jenis_print);
            if (start_date != default && end_date != default)
                query = query.Where(p => p.created_at >= start_date.Date && p.created_at < end_date.Date.AddDays(1));
            return query.ToListAsync();
        }
    }

    public class TrVerifRepository(SignalDataContext context)
    {
        /// <summary>
        /// The verifications of one kiosk when given, within the period when both dates are given.
        /// Verifications carry no print type, so jenis_print is not applied to them.
        /// </summary>
        public Task<List<VERIFICATION>> GetDataVerif(DateTime start_date, DateTime end_date, string jenis_print, string kd_kiosk)
        {
            var query = context.VERIFICATIONs.AsNoTracking();
            if (!string.IsNullOrEmpty(kd_kiosk)) query = query.Where(v => v.kd_kiosk == kd_kiosk);
            if (start_date != default && end_date != default)
                query = query.Where(v => v.created_at >= start_date.Date && v.created_at < end_date.Date.AddDays(1));
            return query.ToListAsync();
        }
    }

    public class KioskRepository(SignalDataContext context)
    {
        public Task<List<KIOSK>> SelectAllAsync() => context.KIOSKs.AsNoTracking().ToListAsync();
    }
}
