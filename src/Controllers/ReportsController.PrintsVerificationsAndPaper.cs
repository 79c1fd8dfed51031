/*
 * Serves report endpoints: a list of print records bounded by date, for all kiosks, one kiosk or
 * one branch, and two paged listings, one of verification rows and one of each kiosk's paper and
 * toner levels. Each endpoint loads its rows with a raw SQL query through _context, then counts,
 * filters, sorts and pages them in memory. Print reports return an RptPrintVM holding a kiosk
 * selection list, one page of rows and metadata from PagingHeaders.Create. The two listings return
 * an anonymous object with the draw value echoed back, the total count, the filtered count and the
 * page of data.
 */
using SignalBroker.Models;
using SignalBroker.ViewModels;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace SignalBroker.Controllers
{

    public partial class ReportsController : ControllerBase
    {
        #region Report
        /// <summary>
        /// Returns the print report for the period mode in content.str1, paged by
        /// content.page_number and content.page_size, with a kiosk list for the caller to pick
        /// from.
        /// </summary>
        [HttpPost("Prints")]
        public async Task<ActionResult<RptPrintVM>> PostPrintByDate(PaginationFilter content)
        {

            
            RptPrintVM rpt = new RptPrintVM();
            // The request model's generic string slots carry the period mode, the branch id and
            // the kiosk code, in that order.
            string cboPeriode = content.str1;
            string branch_id = content.str2;
            string kd_kiosk = content.str3;
            switch (cboPeriode)
            {
                // Modes "0" and "2" fall through to the final return and yield an RptPrintVM with
                // nothing set.
                case "0":
                    break;
                case "1": /// seluruh cabang
                    List<KIOSK> kiosks = await _context.KIOSKs.ToListAsync();
                    List<KioskItem>? kioskItem = new List<KioskItem>();
                    // The "Semua" entry comes first and uses the same text as its value, so
                    // sending it back as str3 takes the all-kiosks branch below.
                    kioskItem.Add(new KioskItem { value = "Semua", text = "Semua" });
                    foreach (KIOSK kiosk in kiosks)
                    {
                        kioskItem.Add(new KioskItem { value = kiosk.kd_kiosk, text = kiosk.location });
                    }

                    List<V_TRANSACTION>? list1;

                    if (kd_kiosk == null || kd_kiosk == "Semua")
                    {

                        // The dates are compared as day text, so both start_date and end_date are
                        // inclusive and must be sent in the same year-month-day form to compare
                        // correctly.
                        list1 = await _context.V_TRANSACTIONs.FromSql($"select p.id,p.transaction_id,p.kd_kiosk,p.client_id,k.province,k.location,k.address, p.print_id,p.no_certificate,p.no_blangko,p.nama_pencetak ,p.source_print,p.created_at from print p inner join kiosk k on p.kd_kiosk = k.kd_kiosk where p.is_deleted = false and to_char(p.created_at, 'YYYY-mm-dd')>={content.start_date} and to_char(p.created_at, 'YYYY-mm-dd')<={content.end_date}").OrderBy(b => b.id).ToListAsync();
                        int count = list1.Count();
                        // For example, 45 rows with a page size of 20 give Math.Ceiling(2.25) = 3
                        // pages.
                        int totalPages = (int)Math.Ceiling(count / (double)content.page_size);
                        int currentPage = content.page_number;
                        int currentSizePage = content.page_size;
                        PagingHeaders pagingHeaders = new PagingHeaders();
                        PaginationMetadata pagination = new PaginationMetadata();

                        pagination = pagingHeaders.Create(totalPages, currentPage, count, currentSizePage);

                        // page_number is 1-based: page 3 of size 20 skips 40 rows and takes the
                        // last 5 of the 45.
                        var items = list1.Skip((currentPage - 1) * currentSizePage).Take(currentSizePage).ToList();
                        rpt.paginationMetadata = pagination;
                        rpt.kiosks = kioskItem;
                        rpt.prints = items;

                    }
                    else
                    {
                        // Same query as the all-kiosks branch plus a match on the selected kiosk
                        // code; the kiosk list still offers every kiosk.
                        list1 = await _context.V_TRANSACTIONs.FromSql($"select p.id,p.transaction_id,p.kd_kiosk,p.client_id,k.province,k.location,k.address, p.print_id,p.no_certificate,p.no_blangko,p.nama_pencetak ,p.source_print,p.created_at from print p inner join kiosk k on p.kd_kiosk = k.kd_kiosk where p.is_deleted=false and p.kd_kiosk ={kd_kiosk} and to_char(p.created_at, 'YYYY-mm-dd')>={content.start_date} and to_char(p.created_at, 'YYYY-mm-dd')<={content.end_date}").OrderBy(b => b.id).ToListAsync();
                        int count = list1.Count();
                        int totalPages = (int)Math.Ceiling(count / (double)content.page_size);
                        int currentPage = content.page_number;
                        int currentSizePage = content.page_size;
                        PagingHeaders pagingHeaders = new PagingHeaders();
                        PaginationMetadata pagination = new PaginationMetadata();

                        pagination = pagingHeaders.Create(totalPages, currentPage, count, currentSizePage);

                        var items = list1.Skip((currentPage - 1) * currentSizePage).Take(currentSizePage).ToList();
                        rpt.paginationMetadata = pagination;
                        rpt.kiosks = kioskItem;
                        rpt.prints = items;
                    }
                    return rpt;
                case "2":
                    break;
                case "3":

                    // The branch match ignores case on both sides. In this mode str3 is not read,
                    // and the kiosk list has no "Semua" entry.
                    List<KIOSK> kiosks1 = await _context.KIOSKs.Where(m => m.branch_id.ToUpper() == branch_id.ToUpper()).ToListAsync();
                    // kioskItem is the variable declared in case "1": all sections of a switch
                    // share one scope, so it is reused here rather than declared again.
                    kioskItem = new List<KioskItem>();
                    foreach (KIOSK kiosk in kiosks1)
                    {
                        kioskItem.Add(new KioskItem { value = kiosk.kd_kiosk, text = kiosk.location });
                    }

                    // This query applies neither the branch nor the date range, so its rows are
                    // kept to the branch's kiosks and to the period (whole yyyy-MM-dd days, as in case "1").
                    List<V_TRANSACTION>? list3 = await _context.V_TRANSACTIONs.FromSql($"select p.id,p.transaction_id,p.kd_kiosk,p.client_id,k.province,k.location,k.address, p.print_id,p.no_certificate,p.no_blangko,p.nama_pencetak ,p.source_print,p.created_at from print p inner join kiosk k on p.kd_kiosk = k.kd_kiosk where p.is_deleted = false").ToListAsync();
                    // A row with no created_at formats to null, and CompareOrdinal puts null
                    // before any string, so the start-date test fails and that row is dropped.
                    list3 = list3.Where(p => kiosks1.Any(k => k.kd_kiosk == p.kd_kiosk)
                        && string.CompareOrdinal(p.created_at?.ToString("yyyy-MM-dd"), content.start_date) >= 0
                        && string.CompareOrdinal(p.created_at?.ToString("yyyy-MM-dd"), content.end_date) <= 0).ToList();
                    // Counts and pages are taken after the in-memory filter, so the metadata
                    // describes only the branch's rows in the period.
                    int count1 = list3.Count();
                    int totalPages1 = (int)Math.Ceiling(count1 / (double)content.page_size);
                    int currentPage1 = content.page_number;
                    int currentSizePage1 = content.page_size;
                    PagingHeaders pagingHeaders1 = new PagingHeaders();
                    PaginationMetadata pagination1 = new PaginationMetadata();

                    pagination1 = pagingHeaders1.Create(totalPages1, currentPage1, count1, currentSizePage1);

                    var items1 = list3.Skip((currentPage1 - 1) * currentSizePage1).Take(currentSizePage1).ToList();
                    rpt.paginationMetadata = pagination1;
                    rpt.kiosks = kioskItem;
                    rpt.prints = items1;
                    return rpt;

            }
            // Reached for modes "0" and "2" and for any value not listed in the switch.
            return rpt;
        }


        /// <summary>
        /// Returns one page of verification rows in the draw, total, filtered and data shape, after
        /// an optional search and sort.
        /// </summary>
        [HttpPost("VerificationGetDataPaging")]
        public async Task<IActionResult> VerificationGetDataPaging([FromBody] ReportPagingViewModel param)
        {

            List<V_Verification>? list1 = await _context.V_Verifications.FromSql($"select client_id, service_id, office_type from v_verification order by client_id").ToListAsync();
            // The total is taken before searching, so RecordsTotal stays the full row count while
            // RecordsFiltered reflects the search.
            int recordsCount = list1.Count();
            // The literal text "null" counts as no search, as does an empty value.
            if (!string.IsNullOrEmpty(param.searchValue) && param.searchValue != "null")
            {
                // The search and client_id are both lowered, so the substring match ignores case.
                string search = param.searchValue.ToLower();
                list1 = list1.Where(
                    d => d.client_id.ToLower().Contains(search)
				).ToList();
            }

            int recordsFiltered = list1.Count();

            if (!string.IsNullOrEmpty(param.sortColumn))
            {
                // sortDirection is read whenever sortColumn is set; any value other than "asc", in
                // any case, sorts descending.
                bool direction = param.sortDirection.ToLower() == "asc" ? true : false;
                switch (param.sortColumn)
                {
                    case "client_id":
                        list1 = direction ? list1.OrderBy(d => d.client_id).ToList() : list1.OrderByDescending(d => d.client_id).ToList();
                        break;
                    default:
                        // Any column name other than client_id sorts by client_id ascending,
                        // whatever direction was asked for.
                        list1 = list1.OrderBy(d => d.client_id).ToList();
                        break;
                }
            }

            List<V_Verification> items;

            if (param.getAllData == true)
            {
                items = list1.ToList();
            }
            else
            {
                // start is a zero-based row offset and length the page size; with getAllData true
                // both are ignored and every filtered row is returned.
                items = list1.Skip(param.start).Take(param.length).ToList();
            }
            var results = new
            {

                Draw = param.draw,
                RecordsTotal = recordsCount,
                RecordsFiltered = recordsFiltered,
                Data = items


            };
            return Ok(results);
        }


        /// <summary>
        /// Returns kiosks with their printer's paper count and toner readings as one page in the
        /// draw, total, filtered and data shape; any exception becomes a 400 carrying its message.
        /// </summary>
        [HttpGet("RptSisaKertasDataPaging")]
        public async Task<IActionResult> RptSisaKertasDataPaging([FromQuery] DataTablePagingViewModel param)
        {
            try
            {
                if (param == null)
                {
                    return BadRequest("Param should not be empty");
                }

                // The left join keeps kiosks that have no printer row; their paper and toner
                // columns come back null.
                List<V_PRINTER>? list1 = await _context.V_PRINTERs.FromSql($"select k.id, k.kd_kiosk,k.client_id,k.province,k.location,k.address,p.papers_qty,p.sn_black ,p.toner_black ,p.sn_cyan ,p.toner_cyan ,p.sn_magenta ,p.toner_magenta ,p.sn_yellow ,p.toner_yellow  from kiosk k left join printer p on k.kd_kiosk =p.kd_kiosk order by k.id").ToListAsync();
                int recordsCount = list1.Count();

                if (!string.IsNullOrEmpty(param.searchValue) && param.searchValue != "null")
                {
                    string search = param.searchValue.ToLower();
                    // Kiosk code, province, location and address are lowered before the substring
                    // test; papers_qty is matched on its number text, and rows without a count are
                    // skipped for that test.
                    list1 = list1.Where(
                        d => d.kd_kiosk.ToLower().Contains(search) || d.province.ToLower().Contains(search)
                            || d.location.ToLower().Contains(search) || d.address.ToLower().Contains(search)
                            || (d.papers_qty != null && d.papers_qty.ToString().Contains(search))
                    ).ToList();
                }

                int recordsFiltered = list1.Count();

                // Sorting
                if (!string.IsNullOrEmpty(param.sortColumn))
                {
                    // As in the verification listing, only "asc" in any case gives ascending
                    // order.
                    bool direction = param.sortDirection.ToLower() == "asc" ? true : false;
                    switch (param.sortColumn)
                    {
                        case "kd_kiosk":
                            list1 = direction ? list1.OrderBy(d => d.kd_kiosk).ToList() : list1.OrderByDescending(d => d.kd_kiosk).ToList();
                            break;
                        case "province":
                            list1 = direction ? list1.OrderBy(d => d.province).ToList() : list1.OrderByDescending(d => d.province).ToList();
                            break;
                        case "location":
                            list1 = direction ? list1.OrderBy(d => d.location).ToList() : list1.OrderByDescending(d => d.location).ToList();
                            break;
                        case "address":
                            list1 = direction ? list1.OrderBy(d => d.address).ToList() : list1.OrderByDescending(d => d.address).ToList();
                            break;
                        case "papers_qty":
                            list1 = direction ? list1.OrderBy(d => d.papers_qty).ToList() : list1.OrderByDescending(d => d.papers_qty).ToList();
                            break;
                        default:
                            // An unknown sort column falls back to kiosk id ascending, the same
                            // order the query returned.
                            list1 = list1.OrderBy(d => d.id).ToList();
                            break;
                    }
                }

                // Paging
                List<V_PRINTER> items;

                if (param.getAllData == true)
                {
                    items = list1.ToList();
                }
                else
                {
                    // start and length page the filtered, sorted rows; getAllData true returns
                    // them all.
                    items = list1.Skip(param.start).Take(param.length).ToList();
                }

                var results = new
                {
                    Draw = param.draw,
                    RecordsTotal = recordsCount,
                    RecordsFiltered = recordsFiltered,
                    Data = items
                };

                return Ok(results);
            }
            catch (Exception ex)
            {
                // Any failure in loading, filtering or sorting is reported as a 400 with the
                // exception text, not as a server error.
                return BadRequest(ex.Message);
            }
        }

        #endregion

    }
}
