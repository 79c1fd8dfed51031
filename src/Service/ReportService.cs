/*
 * Builds the kiosk report lists with LINQ queries over the database context. Most lists join an
 * event table to KIOSKs, and to USERs where a person is named. Each keeps only rows whose
 * timestamp lies inside the inclusive start to end range, then turns the result into a list. Four
 * of the lists take an optional search key, which Search applies in memory after the query has
 * run. Prints and Verifications give both kinds of transaction the same row shape, so the two can
 * be concatenated and filtered together.
 */
using SignalBroker.Models;
using SignalBroker.ViewModels;

namespace SignalBroker.Service
{
    /// <summary>
    /// The kiosk reports' lists over the program's own tables, for a range from a day's start to
    /// another day's last second. The four period lists answer null for an empty period (end
    /// before start), which the downloads report as "Data Report Not Found".
    /// </summary>
    public static class ReportService
    {
        /// <summary>
        /// Gives text such as "05 Mar 2024 14:07:09". The month name follows the current culture.
        /// </summary>
        const string Format = "dd MMM yyyy HH:mm:ss";

        /// <summary>Verifications of the period at known kiosks.</summary>
        public static List<ReportVerificationViewModel> ListVerificationDetails(PostgreDbContext db, DateTime start, DateTime end)
        {
            if (start > end) return null;
            return db.VERIFICATIONs.Where(v => v.created_at >= start && v.created_at <= end)
                .Join(db.KIOSKs, v => v.kd_kiosk, k => k.kd_kiosk, (v, k) => new ReportVerificationViewModel
                {
                    id = v.id, transaction_id = v.transaction_id, pic = v.pic, kd_kiosk = v.kd_kiosk, client_id = v.client_id,
                    province = k.province, location = k.location, address = k.address, created_at = v.created_at,
                    created_at_formatted = v.created_at.HasValue ? v.created_at.Value.ToString(Format) : null
                }).ToList();
        }

        /// <summary>Every kiosk's timeline of the period: prints, verifications, paper and toner refills.</summary>
        public static IEnumerable<DetailVerificationViewModel> ListData_VerificationDetails(PostgreDbContext db, DateTime start, DateTime end)
        {
            // There is no start > end check here. A reversed range matches nothing and gives an
            // empty list, not null.
            var kiosks = db.KIOSKs;
            var prints = db.PRINTs.Where(p => !p.is_deleted && p.created_at >= start && p.created_at <= end)
                .Join(kiosks, p => p.kd_kiosk, k => k.kd_kiosk, (p, k) => new DetailVerificationViewModel { id = k.id, transaction_type = "Print", transaction_date = p.created_at });
            var verifications = db.VERIFICATIONs.Where(v => v.created_at >= start && v.created_at <= end)
                .Join(kiosks, v => v.kd_kiosk, k => k.kd_kiosk, (v, k) => new DetailVerificationViewModel { id = k.id, transaction_type = "Verification", transaction_date = v.created_at });
            var papers = db.PAPERs.Where(p => p.created_at >= start && p.created_at <= end)
                .Join(kiosks, p => p.kd_kiosk, k => k.kd_kiosk, (p, k) => new DetailVerificationViewModel { id = k.id, transaction_type = "Add Paper", transaction_date = p.created_at });
            var toners = db.TONERs.Where(t => t.created_at >= start && t.created_at <= end)
                .Join(kiosks, t => t.kd_kiosk, k => k.kd_kiosk, (t, k) => new DetailVerificationViewModel { id = k.id, transaction_type = "Refill Toner", transaction_date = t.created_at });
            // Each query runs on its own and the results are joined in memory. All prints come
            // first, then verifications, paper refills and toner refills, with no sorting by date.
            return prints.ToList().Concat(verifications.ToList()).Concat(papers.ToList()).Concat(toners.ToList()).ToList();
        }

        /// <summary>Kiosk printers whose levels were last reported in the period.</summary>
        public static List<PrinterDetailViewModel> ListPrinterDetails(PostgreDbContext db, DateTime start, DateTime end, string key)
        {
            if (start > end) return null;
            // created_date is the last update when there is one, otherwise the creation time. The
            // range is applied to it after the projection. A printer created inside the period but
            // updated after it is therefore left out.
            var rows = db.PRINTERs.Join(db.KIOSKs, p => p.kd_kiosk, k => k.kd_kiosk, (p, k) => new PrinterDetailViewModel
            {
                kd_kiosk = p.kd_kiosk, province = k.province, location = k.location, address = k.address, papers_qty = p.papers_qty,
                toner_cyan = p.toner_cyan, toner_magenta = p.toner_magenta, toner_yellow = p.toner_yellow, toner_black = p.toner_black,
                created_date = p.updated_at ?? p.created_at
            }).Where(x => x.created_date >= start && x.created_date <= end).ToList();
            return Search(rows, key, x => [x.kd_kiosk, x.province, x.location, x.address]);
        }

        /// <summary>Paper refills of the period by known users at known kiosks.</summary>
        public static List<AddPaperDetailViewModel> ListAddPaperDetails(PostgreDbContext db, DateTime start, DateTime end, string key)
        {
            if (start > end) return null;
            // Both joins are inner joins, so a refill whose kiosk or creating user is missing from
            // those tables is dropped.
            var rows = (from p in db.PAPERs
                        join k in db.KIOSKs on p.kd_kiosk equals k.kd_kiosk
                        join u in db.USERs on p.created_by equals u.user_id
                        where p.created_at >= start && p.created_at <= end
                        select new AddPaperDetailViewModel
                        {
                            kd_kiosk = p.kd_kiosk, province = k.province, location = k.location, address = k.address, amount_added = p.amount_added,
                            remaining_paper = p.remaining_paper, pic = u.username, created_date = p.created_at,
                            created_at_formatted = p.created_at.HasValue ? p.created_at.Value.ToString(Format) : null
                        }).ToList();
            return Search(rows, key, x => [x.kd_kiosk, x.province, x.location, x.address, x.pic]);
        }

        /// <summary>Toner refills of the period by known users at known kiosks.</summary>
        public static List<TonerDetailViewModel> ListTonerDetails(PostgreDbContext db, DateTime start, DateTime end, string key)
        {
            if (start > end) return null;
            // A toner percentage of 80 gives toner_life_span_status "80%".
            var rows = (from t in db.TONERs
                        join k in db.KIOSKs on t.kd_kiosk equals k.kd_kiosk
                        join u in db.USERs on t.created_by equals u.user_id
                        where t.created_at >= start && t.created_at <= end
                        select new TonerDetailViewModel
                        {
                            kd_kiosk = t.kd_kiosk, province = k.province, location = k.location, address = k.address, color = t.color,
                            serial_number_toner = t.serial_number_toner, toner_percentage = t.toner_percentage,
                            toner_life_span_status = t.toner_percentage + "%", pic = u.username, created_date = t.created_at,
                            created_at_formatted = t.created_at.HasValue ? t.created_at.Value.ToString(Format) : null
                        }).ToList();
            return Search(rows, key, x => [x.kd_kiosk, x.province, x.location, x.address, x.color, x.serial_number_toner, x.pic]);
        }

        /// <summary>Prints and verifications of the period, of one type ("PRINT", "VERIFY") or both.</summary>
        public static List<TransactionDetailViewModel> ListVerifTransactionDetails(PostgreDbContext db, DateTime start, DateTime end, string key, string transaction_type)
        {
            // There is no start > end guard here, so a reversed range gives an empty list. The
            // type is compared after upper-casing, so "verify" matches "VERIFY", and a null or
            // empty type keeps both. Prints come before verifications.
            var rows = Prints(db.PRINTs).Where(x => x.created_date >= start && x.created_date <= end).ToList()
                .Concat(Verifications(db.VERIFICATIONs).Where(x => x.created_date >= start && x.created_date <= end).ToList())
                .Where(x => string.IsNullOrEmpty(transaction_type) || x.transaction_type == transaction_type.ToUpper()).ToList();
            // Verification rows have no blank or certificate numbers. Search treats those nulls as
            // empty text, so they never match a non-empty key.
            return Search(rows, key, x => [x.kd_kiosk, x.transaction_id, x.no_blangko, x.no_certificate, x.pic]);
        }

        /// <summary>
        /// A blank's prints ("PRINT", also by certificate when given), or the verifications of the
        /// person printed on it ("VERIFY": the same identity encrypts to the same cipher_text).
        /// </summary>
        public static IEnumerable<TransactionDetailViewModel> ListTransactionDetails(PostgreDbContext db, string no_blangko, string no_certificate, string type)
        {
            // A null no_certificate matches every certificate of the blank. This query still
            // includes deleted prints, but both branches below leave them out.
            var prints = db.PRINTs.Where(p => p.no_blangko == no_blangko && (no_certificate == null || p.no_certificate == no_certificate));
            // Here the type is compared as given, without upper-casing, so only exactly "PRINT" or
            // "VERIFY" returns rows and anything else gives an empty list.
            var rows = type == "PRINT" ? Prints(prints)
                : type == "VERIFY" ? Verifications(db.VERIFICATIONs.Where(v => prints.Where(p => !p.is_deleted).Select(p => p.cipher_text).Contains(v.cipher_text)))
                : Enumerable.Empty<TransactionDetailViewModel>().AsQueryable();
            // Rows are sorted oldest first by created_date.
            return rows.OrderBy(x => x.created_date).ToList();
        }

        /// <summary>
        /// Deleted prints are dropped, and pic is the printing person's name taken from
        /// nama_pencetak.
        /// </summary>
        static IQueryable<TransactionDetailViewModel> Prints(IQueryable<PRINT> prints) => prints.Where(p => !p.is_deleted).Select(p => new TransactionDetailViewModel
        {
            transaction_type = "PRINT", transaction_id = p.transaction_id, kd_kiosk = p.kd_kiosk, no_blangko = p.no_blangko,
            no_certificate = p.no_certificate, pic = p.nama_pencetak, created_date = p.created_at
        });

        /// <summary>
        /// Verification rows leave no_blangko and no_certificate unset.
        /// </summary>
        static IQueryable<TransactionDetailViewModel> Verifications(IQueryable<VERIFICATION> verifications) => verifications.Select(v => new TransactionDetailViewModel
        {
            transaction_type = "VERIFY", transaction_id = v.transaction_id, kd_kiosk = v.kd_kiosk, pic = v.pic, created_date = v.created_at
        });

        /// <summary>
        /// Matching ignores case and looks for the key anywhere inside a field: the key "jak"
        /// matches a location "Jakarta". A row is kept when any of its listed fields matches.
        /// </summary>
        static List<T> Search<T>(List<T> rows, string key, Func<T, string[]> fields)
        {
            // A null or empty key returns the list it was given, unfiltered.
            if (string.IsNullOrEmpty(key)) return rows;
            var search = key.ToLower();
            return rows.Where(x => fields(x).Any(f => (f ?? "").ToLower().Contains(search))).ToList();
        }
    }
}
