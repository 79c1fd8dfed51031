/*
 * Serves read-only report endpoints for kiosk downtime, print and verification transactions, paper
 * changes and toner refills, under the svc/Reports route for the sa, admin, user and engineer
 * roles. Each action queries the injected SignalDataContext, mostly through raw SQL mapped onto
 * view entity sets, and fills a view model that is returned as the response. Actions share no
 * state beyond the per-request context, and each one can be called on its own in any order.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using SignalBroker.Models;
using Microsoft.Extensions.Options;
using Microsoft.EntityFrameworkCore;
using Npgsql;
using SignalBroker.ViewModels;
using Microsoft.AspNetCore.SignalR;
using SignalBroker.Repositories;

namespace SignalBroker.Controllers
{
    [Authorize(Roles = "sa, admin, user, engineer")]
    [Route("svc/[controller]")]
    [ApiController]
    public partial class ReportsController : ControllerBase
    {
        private readonly SignalDataContext _context;
        private readonly AppSettings _options;
        private readonly UnitOfWork _unitOfWork;

        /// <summary>
        /// Dependencies come from dependency injection; the options object is read once through
        /// Value and kept as a plain AppSettings for the controller's lifetime.
        /// </summary>
        public ReportsController(SignalDataContext context, IOptions<AppSettings> options, UnitOfWork unitOfWork)
        {
            _context = context;
            _options = options.Value;
            _unitOfWork = unitOfWork;
        }

        #region REPORT ERROR
        /// <summary>
        /// Builds the error report from three parts: open tamper downtimes, other open downtimes,
        /// and downtime counts per kiosk per month.
        /// </summary>
        [HttpGet("ErrorLog")]
        public async Task<ActionResult<ErrorLogVM>> GeRptErrorLog()
        {
            ErrorLogVM error = new ErrorLogVM();
            // All kiosks are loaded into memory, so the two joins below run as LINQ to Objects and
            // not in the database.
            List<KIOSK> kiosks = await _context.KIOSKs.OrderBy(m => m.id).ToListAsync();
            // The two filters split open downtimes on whether downtime_reason is exactly "Tamper",
            // so each open row fits at most one of the two lists.
            List<DOWNTIME> ErrorTampers = await _context.DOWNTIMEs.Where(m => m.status != "Closed" && m.downtime_reason == "Tamper").ToListAsync();
            List<DOWNTIME> ErrorNotification = await _context.DOWNTIMEs.Where(m => m.status != "Closed" && m.downtime_reason != "Tamper").ToListAsync();
            // The inner query counts downtime rows per kiosk per month, with tahun as the year
            // text and bulan as year-month text. The left join keeps counts whose kiosk code has
            // no kiosk row, giving null kiosk columns. Rows come highest count first, so a kiosk
            // with 7 downtimes in a month ranks above one with 3.
            List<V_FREQ_ERROR> freq_error = await _context.V_FREQ_ERRORs.FromSqlInterpolated($"select k.id, p.kd_kiosk, k.province , k.location , k.address , \r\ncoalesce(cetak,0) total, tahun,bulan from (select kd_kiosk, count(kd_kiosk) cetak,to_char(created_at, 'YYYY') tahun ,to_char(created_at, 'YYYY-MM') bulan from downtime group by kd_kiosk,to_char(created_at, 'YYYY'),to_char(created_at, 'YYYY-MM')) p left join kiosk k on p.kd_kiosk=k.kd_kiosk order by cetak desc").ToListAsync();

            // This is an inner join on kd_kiosk, so a downtime whose code has no kiosk is dropped.
            // A code shared by two kiosks would yield the downtime twice.
            var result_tamper = ErrorTampers.Join(kiosks, downtime => downtime.kd_kiosk, kiosk => kiosk.kd_kiosk, (downtime, kiosk) => new
            {
                downtime.id,
                downtime.downtime_id,
                downtime.kd_kiosk,
                downtime.client_id,
                kiosk.province,
                kiosk.location,
                kiosk.address,
                downtime.downtime_reason,
                downtime.system_impacted,
                downtime.resolution,
                downtime.responsible_team,
                downtime.status,
                downtime.start_time,
                downtime.end_time,
                downtime.created_at,
                downtime.created_by,
                downtime.action_time,
                downtime.enginer,
                downtime.closed_at,
                downtime.closed_by
            }).ToList();

            // Copies each joined row field by field into the view model type the client receives.
            List<DowntimeViewModel> tampers = new List<DowntimeViewModel>();
            foreach (var tamper in result_tamper)
            {
                tampers.Add(new DowntimeViewModel()
                {
                    id = tamper.id,
                    downtime_id = tamper.downtime_id,
                    kd_kiosk = tamper.kd_kiosk,
                    client_id = tamper.client_id,
                    province = tamper.province,
                    location = tamper.location,
                    address = tamper.address,
                    downtime_reason = tamper.downtime_reason,
                    system_impacted = tamper.system_impacted,
                    resolution = tamper.resolution,
                    responsible_team = tamper.responsible_team,
                    status = tamper.status,
                    start_time = tamper.start_time,
                    end_time = tamper.end_time,
                    created_at = tamper.created_at,
                    created_by = tamper.created_by,
                    action_time = tamper.action_time,
                    enginer = tamper.enginer,
                    closed_at = tamper.closed_at,
                    closed_by = tamper.closed_by,
                });
            }

            // Same inner join as the tamper list, so the same drop and duplicate rules hold for
            // notifications.
            var result_notif = ErrorNotification.Join(kiosks, downtime => downtime.kd_kiosk, kiosk => kiosk.kd_kiosk, (downtime, kiosk) => new
            {
                downtime.id,
                downtime.downtime_id,
                downtime.kd_kiosk,
                downtime.client_id,
                kiosk.province,
                kiosk.location,
                kiosk.address,
                downtime.downtime_reason,
                downtime.system_impacted,
                downtime.resolution,
                downtime.responsible_team,
                downtime.status,
                downtime.start_time,
                downtime.end_time,
                downtime.created_at,
                downtime.created_by,
                downtime.action_time,
                downtime.enginer,
                downtime.closed_at,
                downtime.closed_by
            }).ToList();

            List<DowntimeViewModel> notifications = new List<DowntimeViewModel>();
            foreach (var notif in result_notif)
            {
                notifications.Add(new DowntimeViewModel()
                {
                    id = notif.id,
                    downtime_id = notif.downtime_id,
                    kd_kiosk = notif.kd_kiosk,
                    client_id = notif.client_id,
                    province = notif.province,
                    location = notif.location,
                    address = notif.address,
                    downtime_reason = notif.downtime_reason,
                    system_impacted = notif.system_impacted,
                    resolution = notif.resolution,
                    responsible_team = notif.responsible_team,
                    status = notif.status,
                    start_time = notif.start_time,
                    end_time = notif.end_time,
                    created_at = notif.created_at,
                    created_by = notif.created_by,
                    action_time = notif.action_time,
                    enginer = notif.enginer,
                    closed_at = notif.closed_at,
                    closed_by = notif.closed_by,
                });
            }

            error.tampers = tampers;
            error.notifications = notifications;
            error.freq_error = freq_error;
            return error;
        }
        #endregion

        #region REPORT TRANSACTION
        /// <summary>
        /// Returns print, verification and combined totals, either over all time or over the date
        /// range in the filter.
        /// </summary>
        [HttpPost("TotalTransaction")]
        public async Task<ActionResult<TotalTransactionVM>> TotalTransaction(PaginationFilter content)
        {
            TotalTransactionVM ttvm = new TotalTransactionVM();
            string param = content.str1;
            // The literal "Semua" in str1 picks the unfiltered totals; any other value applies
            // start_date and end_date.
            if (param == "Semua")
            {
                // cetak counts distinct (kd_kiosk, no_blangko) pairs among non-deleted print rows,
                // so three rows for one kiosk with one blank number count once. verif counts every
                // verification row. With 5 prints and 3 verifications total is 8. The constant id
                // of 1 gives the single row a key for the entity mapping.
                V_TOT_TRANSACTION? tot_transaction = await _context.V_TOT_TRANSACTIONs.FromSqlInterpolated($"select 1 as id, cetak + verif as total , cetak,verif from (select count(xx.kd_kiosk) cetak from (select kd_kiosk from print where is_deleted=false group by kd_kiosk,no_blangko)xx) cetak ,\r\n(select count(kd_kiosk) verif from verifications) verif").FirstOrDefaultAsync();
                ttvm.tot_transaction = tot_transaction;
                return ttvm;
            }
            else
            {
                // Each timestamp is formatted to text and compared as a string with start_date and
                // end_date, and both ends are inclusive. FromSqlInterpolated sends the
                // interpolated dates as SQL parameters, not as spliced text.
                V_TOT_TRANSACTION? tot_transaction = await _context.V_TOT_TRANSACTIONs.FromSqlInterpolated($"select 1 as id, cetak + verif as total , cetak,verif from (select count(xx.kd_kiosk) cetak \r\nfrom (select kd_kiosk from print where is_deleted=false and to_char(created_at, 'YYYY-mm-dd')>={content.start_date} and to_char(created_at, 'YYYY-mm-dd')<={content.end_date} group by kd_kiosk,no_blangko)xx) cetak ,\r\n(select count(kd_kiosk) verif from verifications where to_char(created_at, 'YYYY-mm-dd')>={content.start_date} and to_char(created_at, 'YYYY-mm-dd')<={content.end_date}) verif").FirstOrDefaultAsync();
                ttvm.tot_transaction = tot_transaction;
                return ttvm;
            }
        }

        /// <summary>
        /// Returns the all-time totals plus a per-kiosk, per-month breakdown for charting.
        /// </summary>
        [HttpGet("ChartTransaction")]
        public async Task<ActionResult<TotalTransactionVM>> GeRptChartTransaction()
        {
            TotalTransactionVM ttvm = new TotalTransactionVM();
            // Same query as the unfiltered branch of TotalTransaction.
            V_TOT_TRANSACTION? tot_transaction = await _context.V_TOT_TRANSACTIONs.FromSqlInterpolated($"select 1 as id, cetak + verif as total , cetak,verif from (select count(xx.kd_kiosk) cetak from (select kd_kiosk from print where is_deleted=false group by kd_kiosk,no_blangko)xx) cetak ,\r\n(select count(kd_kiosk) verif from verifications) verif").FirstOrDefaultAsync();

            // The inner query counts rows per kiosk, blank and month, and the outer sum adds those
            // counts back up. Each non-deleted print row therefore counts here, so two rows with
            // one blank give 2, unlike the distinct count in the totals. Verifications are counted
            // per kiosk over all time, so one kiosk's verif value repeats on each of its month
            // rows. Kiosks with verifications but no prints are left out, because the print
            // subquery drives the joins.
            string sql2 = @"select k.id, p.kd_kiosk, k.province , k.location , k.address , coalesce(cetak,0) cetak, coalesce(verif,0) verif, 
coalesce(p.cetak,0) + coalesce(v.verif,0) as total,p.tahun,p.bulan from (
select kd_kiosk,sum(cetak) cetak, tahun, bulan from(
select kd_kiosk,no_blangko, count(kd_kiosk) cetak,to_char(created_at, 'YYYY') tahun ,
to_char(created_at, 'YYYY-MM') bulan from print where is_deleted=false group by kd_kiosk,no_blangko,to_char(created_at, 'YYYY'),to_char(created_at, 'YYYY-MM')
)xx group by kd_kiosk,tahun,bulan
) p 
left join (select kd_kiosk, count(kd_kiosk) verif from verifications group by kd_kiosk)v on p.kd_kiosk = v.kd_kiosk 
left join kiosk k on p.kd_kiosk=k.kd_kiosk";

            // FromSqlRaw is used because the statement takes no parameters.
            List<V_LIST_TRANSACTION>? list_transaction = await _context.V_LIST_TRANSACTIONs.FromSqlRaw(sql2).ToListAsync();
            ttvm.tot_transaction = tot_transaction;
            ttvm.list_transaction = list_transaction;
            return ttvm;
        }
        #endregion

        #region REPORT PAPER
        /// <summary>
        /// Returns the current printer state of every kiosk together with the history of paper
        /// changes.
        /// </summary>
        [HttpGet("Papers")]
        public async Task<ActionResult<RptPapersVM>> GeRptPapers()
        {
            RptPapersVM rpv = new RptPapersVM();

            try
            {
                // The left join keeps each kiosk even when it has no printer row, leaving the
                // paper and toner columns null. Rows are ordered by kiosk id.
                List<V_PRINTER> printers = await _context.V_PRINTERs.FromSqlInterpolated($"select k.id, k.kd_kiosk,k.client_id,k.province,k.location,k.address,p.papers_qty,p.sn_black ,p.toner_black ,p.sn_cyan ,p.toner_cyan ,p.sn_magenta ,p.toner_magenta ,p.sn_yellow ,p.toner_yellow  from kiosk k left join printer p on k.kd_kiosk =p.kd_kiosk order by k.id").ToListAsync();
                // Both joins are inner, so a paper record whose kiosk or creating user is missing
                // is left out. The creator's username is returned as pic.
                List<V_CHANGE_PAPER> change_papers = await _context.V_CHANGE_PAPERs.FromSqlInterpolated($"select p.id, k.kd_kiosk,k.client_id,k.province,k.location,k.address,p.created_at ,p.gramation,p.remaining_paper,p.amount_added,p.start_kd_blangko,p.end_kd_blangko,u.username as pic from paper p inner join kiosk k on k.kd_kiosk =p.kd_kiosk inner join users u on p.created_by = u.user_id order by p.id").ToListAsync();

                rpv.printers = printers;
                rpv.change_papers = change_papers;

            }
            catch (Exception)
            {
                throw;
            }
            return rpv;
        }
        #endregion

        #region REPORT TONER
        /// <summary>
        /// Returns the same printer snapshot as the paper report, paired with the toner refill
        /// history.
        /// </summary>
        [HttpGet("Toners")]
        public async Task<ActionResult<RptTonerVM>> GetRptToners()
        {
            RptTonerVM rpv = new RptTonerVM();

            List<V_PRINTER> printers = await _context.V_PRINTERs.FromSqlInterpolated($"select k.id, k.kd_kiosk,k.client_id,k.province,k.location,k.address,p.papers_qty,p.sn_black ,p.toner_black ,p.sn_cyan ,p.toner_cyan ,p.sn_magenta ,p.toner_magenta ,p.sn_yellow ,p.toner_yellow  from kiosk k left join printer p on k.kd_kiosk =p.kd_kiosk order by k.id").ToListAsync();
            // As with paper changes, inner joins drop refills without a matching kiosk or user.
            // Rows are ordered by toner record id.
            List<V_REFILL_TONER> refill_toners = await _context.V_REFILL_TONERs.FromSqlInterpolated($"select t.id, k.kd_kiosk,k.client_id,k.province,k.location,k.address,t.created_at ,t.color,t.serial_number_before,t.remaining_toner ,t.serial_number_toner , t.toner_percentage ,u.username as pic from toner t inner join kiosk k on k.kd_kiosk = t.kd_kiosk inner join users u on t.created_by = u.user_id order by t.id").ToListAsync();

            rpv.printers = printers;
            rpv.refill_toners = refill_toners;

            return rpv;
        }


        /// <summary>
        /// Lists the non-deleted print rows made with the toner cartridge recorded in the given
        /// toner record.
        /// </summary>
        [HttpGet("DetailsToners/{id}")]
        public async Task<ActionResult<List<PRINT>>> GetRptDetailsToners(int id)
        {
            List<PRINT> prt = new List<PRINT>();

            // An unknown id gives no toner and falls through to the empty list, so the caller gets
            // an empty array rather than a not-found status.
            var toner = await _context.TONERs.Where(m => m.id == id).FirstOrDefaultAsync();
            if (toner != null)
            {
                // The toner's color picks which of the four print serial columns to match against
                // serial_number_toner. The match is exact and case-sensitive, so "black" would not
                // count as "Black".
                if (toner.color == "Black")
                {
                    var details_toner = await _context.PRINTs.Where(m => m.sn_black == toner.serial_number_toner && m.is_deleted == false).ToListAsync();

                    return details_toner;
                }
                else if (toner.color == "Cyan")
                {
                    var details_toner = await _context.PRINTs.Where(m => m.sn_cyan == toner.serial_number_toner && m.is_deleted == false).ToListAsync();

                    return details_toner;
                }
                else if (toner.color == "Magenta")
                {
                    var details_toner = await _context.PRINTs.Where(m => m.sn_magenta == toner.serial_number_toner && m.is_deleted == false).ToListAsync();

                    return details_toner;
                }
                else if (toner.color == "Yellow")
                {
                    var details_toner = await _context.PRINTs.Where(m => m.sn_yellow == toner.serial_number_toner && m.is_deleted == false).ToListAsync();

                    return details_toner;
                }
                else
                {
                    // Any color other than the four names returns an empty list.
                    return prt;
                }


            }
            else
            {
                return prt;
            }
        }
        #endregion


        #region REPORT VERIFICATION

        /// <summary>
        /// Returns verification rows with their kiosk's province, location and address.
        /// </summary>
        [HttpPost("Verifications")]
        public async Task<ActionResult<List<V_VERIFICATION>>> PostVerifByDate(PaginationFilter content)
        {
            List<V_VERIFICATION> lvf = new List<V_VERIFICATION>();
            // A null body gives a null list, which is sent as an empty response body.
            if (content == null)
            {
                lvf = null;
                return lvf;
            }

            // The inner join drops verifications whose kiosk code matches no kiosk. The query has
            // no WHERE clause, so every other verification row is returned.
            lvf = await _context.V_VERIFICATIONs.FromSqlInterpolated($"select v.id,v.transaction_id,v.pic ,v.kd_kiosk,v.client_id,k.province,k.location,k.address,v.created_at from verifications v inner join kiosk k on v.kd_kiosk = k.kd_kiosk").ToListAsync();


            return lvf;
        }
        #endregion
    }
}
