/*
 * Serves HTTP endpoints over ULANG_CETAK rows and checks blangko data against the external
 * VELDAVIA service. GetDataPaging first works out which KIOSK rows the caller may see, from either
 * an SSO branch id or the token user's role. It then keeps the newest status-2 record per blangko
 * code that belongs to one of those kiosks and adds status text. Search, sort and paging all run
 * in memory and return a draw/recordsTotal/recordsFiltered shape. The CRUD actions read and write
 * rows directly through the request's shared SignalDataContext. VeldaviaCekLinkedBlanko and
 * CreateUlangCetak log in to VeldaviaUrl with a form post, then send the blangko details as JSON
 * with the bearer token, and CreateUlangCetak inserts a new status-2 row only when the service
 * reports error false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using SignalBroker.Models;
using SignalBroker.ViewModels;


namespace SignalBroker.Controllers
{
    /// <summary>
    /// The [controller] token takes the class name without its "Controller" suffix, so every action
    /// below is routed under svc/UlangCetak. ApiController also makes invalid model state return
    /// 400 before an action body runs.
    /// </summary>
    [Route("svc/[controller]")]
    [ApiController]
    public class UlangCetakController:ControllerBase
    {
        /// <summary>
        /// This is the one EF context per request that all actions share. Because of that, any
        /// SaveChangesAsync call commits every change tracked on it, not only the row the caller
        /// just touched.
        /// </summary>
        private readonly SignalDataContext _context;
        /// <summary>
        /// This is a snapshot of the settings taken once in the constructor. The two VELDAVIA
        /// actions read the service base URL and the login password from it.
        /// </summary>
        private readonly AppSettings _options;

        /// <summary>
        /// Both dependencies come from dependency injection. options.Value is read once here, so
        /// later settings reloads do not reach this instance.
        /// </summary>
        public UlangCetakController(SignalDataContext context,IOptions<AppSettings> options)
        {
            _context = context;
            _options = options.Value;
        }

        /// <summary>
        /// The paging endpoint for the table view. Unlike the other actions, it requires one of the
        /// listed roles on the caller's token.
        /// </summary>
        [HttpGet("GetDataPaging")]
        [Authorize(Roles = "sa, admin, user, engineer, verifikator")]
        public async Task<IActionResult> GetDataPaging([FromQuery] DataTablePagingByRoleViewModel param)
        {
            // Any exception in the whole pipeline, including database failures, becomes a generic
            // 500 body. The exception text never reaches the client from this action.
            try
            {
                // A null parameter returns 400 before any query runs.
                if (param == null){return BadRequest("Param should not be empty");}
                List<UlangCetakViewModel> dataKiosks = new List<UlangCetakViewModel>();

                // This is the visibility set. Only ULANG_CETAK rows whose kd_kiosk matches one of
                // these kiosks survive the later join. If it stays empty, data is empty and
                // recordsTotal is 0.
                List<KIOSK> ListKiosk = new List<KIOSK>();
                // On the SSO path, userId is treated as a branch id, not a user id. Both sides are
                // upper-cased, so the match ignores case.
                if(param.loginType == "sso")
                {
                    string branchIds = param.userId.ToUpper();
                    var Branch = await _context.BRANCHes.FirstOrDefaultAsync(x => x.branch_id.ToUpper() == branchIds);
                    if(Branch != null)
                    {
                        // branch_type 1 sees every kiosk. Type 2 sees kiosks of branches whose
                        // parent_id is this branch. Type 3 sees only kiosks on its own branch. An
                        // unknown branch or any other type leaves ListKiosk empty.
                        if(Branch.branch_type == 1)
                        {
                            ListKiosk = await _context.KIOSKs.ToListAsync();
                        }else if(Branch.branch_type == 2){
                            // EF turns the inner branch query into a subquery, so this runs as one
                            // SQL statement. It matches only kiosks whose branch_id is a direct
                            // child of this branch; kiosks on the branch itself are not matched by
                            // this filter.
                            ListKiosk = await _context.KIOSKs
                            .Where(k => _context.BRANCHes
                            .Where(b => b.parent_id.ToUpper() == branchIds)
                            .Select(b => b.branch_id)
                            .Contains(k.branch_id))
                            .ToListAsync();  
                        }else if(Branch.branch_type == 3){  
                            // Kiosks are matched by the branch id itself, ignoring case.
                            ListKiosk = await _context.KIOSKs.Where(x => x.branch_id.ToUpper() == branchIds).ToListAsync();
                        }
                    }
                }else
                {
                    // The non-SSO path takes its identity from the token's user_id claim. A
                    // missing claim becomes an empty string.
                    string userIds = (User.FindFirst("user_id")?.Value ?? "").ToUpper();
                    // A user matches only when both the upper-cased id and the case-insensitive
                    // email agree with the token and the request.
                    var user = await _context.USERs.Where(m => m.user_id.ToUpper() == userIds && m.email.ToLower() == param.emailUser.ToLower()).FirstOrDefaultAsync();
                    // When no user matches, both role and branch become empty strings. The request
                    // then falls through to the branch lookup with an empty branch id.
                    string userRole = user?.role.ToLower() ?? "";
                    string branchUser = user?.branch_id?.ToUpper() ?? "";
                    // The admin, verifikator and sa roles see every kiosk.
                    if(userRole == "admin" || userRole == "verifikator" || userRole == "sa")
                    {
                        ListKiosk = await _context.KIOSKs.ToListAsync();
                    }else if(userRole == "engineer")
                    {
                        // For engineers, the kiosks come from ACCESS_GROUP_KIOSK rows for this
                        // user, joined to KIOSK by kd_kiosk. The result is still an unexecuted
                        // query at this point.
                        var result = (from group_kiosk in _context.ACCESS_GROUP_KIOSKs
                                    join kiosk in _context.KIOSKs
                                    on group_kiosk.kd_kiosk equals kiosk.kd_kiosk
                                    select new {group_kiosk,kiosk})
                                    .Where(m => m.group_kiosk.user_id == userIds);
                         // The foreach loop runs the query. Each kiosk is copied into a new KIOSK
                         // object with only the listed fields; later steps read only kd_kiosk and
                         // location from these copies.
                         foreach(var k in result)
                        {
                            ListKiosk.Add(new KIOSK{
                                id = k.kiosk.id,
                                kd_kiosk = k.kiosk.kd_kiosk,
                                province = k.kiosk.province,
                                location = k.kiosk.location,
                                address = k.kiosk.address,
                                created_at = k.kiosk.created_at,
                                created_by = k.kiosk.created_by
                            });
                        }
                    }else
                    {
                        // Any other role uses the same branch_type rule as the SSO path, keyed on
                        // the user's own branch_id. With an empty branch id no branch is found,
                        // and no kiosks are visible.
                        var Branch = await _context.BRANCHes.Where(m => m.branch_id.ToUpper() == branchUser).FirstOrDefaultAsync();

                        if(Branch?.branch_type == 1){
                            ListKiosk = await _context.KIOSKs.ToListAsync();
                        }else if(Branch?.branch_type == 2){
                            // This is the same direct-child rule as the SSO path, keyed on the
                            // user's branch. Kiosks on grandchild branches are not included.
                            ListKiosk = await _context.KIOSKs
                            .Where(k => _context.BRANCHes
                            .Where(b => b.parent_id == branchUser)
                            .Select(b => b.branch_id)
                            .Contains(k.branch_id))
                            .ToListAsync();  
                        }else if(Branch?.branch_type == 3){  
                            // A type 3 branch sees only kiosks attached to itself.
                            ListKiosk = await _context.KIOSKs.Where(x => x.branch_id.ToUpper() == branchUser).ToListAsync(); 
                        }         
                    }
                }
                 


                // Only status 2 rows are loaded, and only the one with the newest created_at is
                // kept per trimmed kd_blangko. For example, "A1 " at 09:00 and "A1" at 10:00 form
                // one group, and only the 10:00 row is kept. Rows with other statuses never take
                // part, so a blangko's latest status-2 row can still show even when a newer row
                // has another status.
                var ListData = await _context.ULANG_CETAKs
                .Where(x => x.status == 2)
                .GroupBy(x => x.kd_blangko.Trim()) 
                .Select(g => g.OrderByDescending(x => x.created_at).First())
                .ToListAsync();

                // This step runs in memory because ListData is already a list. It inner-joins to
                // the visible kiosks on trimmed kd_kiosk, with null treated as empty. It then
                // left-joins the status table on status_updated, so a missing or unmatched status
                // gives null status_updated_text. Dates use a 24-hour "dd-MMM-yyyy HH:mm:ss"
                // format with current-culture month names, and null dates become "". The final
                // id-descending order is what callers get when they send no sort column.
                dataKiosks = ListData
                        .Join(ListKiosk,
                            x => (x.kd_kiosk ?? "").Trim(),
                            k => (k.kd_kiosk ?? "").Trim(),
                            (x,k) => new {x,k})
                        .GroupJoin(
                            _context.STATUS_ULANG_CETAKs,
                            b => b.x.status_updated,
                            su => (int?)su.id,
                            (b,statusUpdatedUlangCetak) => new {b,statusUpdatedUlangCetak})
                        .SelectMany(
                            s => s.statusUpdatedUlangCetak.DefaultIfEmpty(),
                            (b,statusUpdatedUlangCetak) => new UlangCetakViewModel {
                                    id = b.b.x.id,
                                    locationKiosk = b.b.k.location,
                                    kd_blangko = b.b.x.kd_blangko,
                                    no_berkas = b.b.x.no_berkas,
                                    tahun = b.b.x.tahun,
                                    keterangan = b.b.x.keterangan,
                                    status = b.b.x.status,
                                    status_updated = b.b.x.status_updated,
                                    status_updated_text = statusUpdatedUlangCetak?.status,
                                    pengajuan_at = b.b.x.pengajuan_at,
                                    pengajuan_at_text = b.b.x.pengajuan_at.HasValue ? b.b.x.pengajuan_at.Value.ToString("dd-MMM-yyyy HH:mm:ss") : "",
                                    pengajuan_by = b.b.x.pengajuan_by,
                                    verifikator_at = b.b.x.verifikator_at,
                                    verifikator_at_text = b.b.x.verifikator_at.HasValue ? b.b.x.verifikator_at.Value.ToString("dd-MMM-yyyy HH:mm:ss") : "", 
                                    verifikator_by = b.b.x.verifikator_by,
                                    updated_by = b.b.x.updated_by,
                                    updated_at = b.b.x.updated_at,
                                    updated_at_text = b.b.x.updated_at.HasValue ? b.b.x.updated_at.Value.ToString("dd-MMM-yyyy HH:mm:ss") : "",
                                    created_by = b.b.x.created_by,
                                    created_at = b.b.x.created_at,
                                })
                            .OrderByDescending(x => x.id)
                            .ToList();

                // recordsTotal counts rows after the visibility and status filters but before
                // search.
                int count = dataKiosks.Count();
                int recordsFiltered = 0;

                // The literal text "null" is handled like an empty search box, so no filter is
                // applied.
                if(!String.IsNullOrEmpty(param.searchValue) && param.searchValue != "null"){
                    String search = param.searchValue.ToLower();
                    // This is a case-insensitive substring match over ten display fields. Dates
                    // are matched on their formatted text, so with English month names "mar" finds
                    // a pengajuan_at_text of "05-Mar-…". The numeric status and id fields are not
                    // searched.
                    dataKiosks =  dataKiosks.Where(x => 
                        x.locationKiosk?.ToString().ToLower().Contains(search) == true ||
                        x.kd_blangko?.ToString().ToLower().Contains(search) == true ||
                        x.keterangan?.ToString().ToLower().Contains(search) == true ||
                        x.no_berkas?.ToString().ToLower().Contains(search) == true ||
                        x.tahun?.ToString().ToLower().Contains(search) == true ||
                        x.status_updated_text?.ToString().ToLower().Contains(search) == true ||
                        x.pengajuan_at_text?.ToString().ToLower().Contains(search) == true ||
                        x.pengajuan_by?.ToString().ToLower().Contains(search) == true ||
                        x.verifikator_at_text?.ToString().ToLower().Contains(search) == true ||
                        x.verifikator_by?.ToString().ToLower().Contains(search) == true

                    ).ToList();
                }
                
                // recordsFiltered counts rows after search but before paging. It equals
                // recordsTotal when no search is given.
                recordsFiltered = dataKiosks.Count();

                if(!string.IsNullOrEmpty(param.sortColumn))
                {
                    // Only "asc" (in any case) sorts ascending; any other value sorts descending.
                    var sortDir = param.sortDirection.ToLower() == "asc";

                    // The case labels match view-model property names. The two date columns sort
                    // on the underlying DateTime rather than the display text, so 01-Feb correctly
                    // follows 31-Jan.
                    switch(param.sortColumn)
                    {
                        case "locationKiosk":
                            dataKiosks = sortDir ? dataKiosks.OrderBy(d => d.locationKiosk).ToList() : dataKiosks.OrderByDescending(d => d.locationKiosk).ToList();
                            break;
                        case "kd_blangko":
                            dataKiosks = sortDir ? dataKiosks.OrderBy(d => d.kd_blangko).ToList() : dataKiosks.OrderByDescending(d => d.kd_blangko).ToList();
                            break;
                        case "no_berkas":
                            dataKiosks = sortDir ? dataKiosks.OrderBy(d => d.no_berkas).ToList() : dataKiosks.OrderByDescending(d => d.no_berkas).ToList();
                            break;
                        case "keterangan":
                            dataKiosks = sortDir ? dataKiosks.OrderBy(d => d.keterangan).ToList() : dataKiosks.OrderByDescending(d => d.keterangan).ToList();
                            break;
                        case "status_updated":
                            dataKiosks = sortDir ? dataKiosks.OrderBy(d => d.status_updated).ToList() : dataKiosks.OrderByDescending(d => d.status_updated).ToList();
                            break;
                        case "tahun":
                            dataKiosks = sortDir ? dataKiosks.OrderBy(d => d.tahun).ToList() : dataKiosks.OrderByDescending(d => d.tahun).ToList();
                            break;
                        // The text column is requested, but the raw pengajuan_at value is used so
                        // the order is chronological, with null dates first when ascending.
                        case "pengajuan_at_text":
                            dataKiosks = sortDir ? dataKiosks.OrderBy(d => d.pengajuan_at).ToList() : dataKiosks.OrderByDescending(d => d.pengajuan_at).ToList();
                            break;
                        case "pengajuan_by":
                            dataKiosks = sortDir ? dataKiosks.OrderBy(d => d.pengajuan_by).ToList() : dataKiosks.OrderByDescending(d => d.pengajuan_by).ToList();
                            break;
                        // As with pengajuan, the sort uses the raw verifikator_at value rather
                        // than its formatted text.
                        case "verifikator_at_text":
                            dataKiosks = sortDir ? dataKiosks.OrderBy(d => d.verifikator_at).ToList() : dataKiosks.OrderByDescending(d => d.verifikator_at).ToList();
                            break;
                        case "verifikator_by":
                            dataKiosks = sortDir ? dataKiosks.OrderBy(d => d.verifikator_by).ToList() : dataKiosks.OrderByDescending(d => d.verifikator_by).ToList();
                            break;
                        default:
                            // An unknown column name falls back to the newest updated_at first. An
                            // empty sortColumn skips the switch and keeps the id-descending order.
                            dataKiosks = dataKiosks.OrderByDescending(d => d.updated_at).ToList();
                            break;
                    }
                }

                List<UlangCetakViewModel> data;

                // getAllData true returns every filtered row and ignores start and length.
                if(param.getAllData == true){
                    data = dataKiosks.ToList();
                }else{
                    // start is a zero-based offset and length is the page size. For example, start
                    // 20 and length 10 returns rows 21 through 30 of the sorted list, and a start
                    // past the end returns an empty page.
                    data = dataKiosks.Skip(param.start).Take(param.length).ToList();
                }

                // draw is echoed back unchanged, so the client can match this response to its
                // request.
                var response = new {
                    draw = param.draw,
                    recordsTotal = count,
                    recordsFiltered = recordsFiltered,
                    data = data
                };

                return Ok(response);
            }
            catch (System.Exception)
            {
                return StatusCode(500,new { message = "Terjadi kesalahan internal pada server." });
            }
        }

        /// <summary>
        /// Returns every ULANG_CETAK row with no filtering, paging or join.
        /// </summary>
        [HttpGet("GetAllData")]
        public async Task<ActionResult<IEnumerable<ULANG_CETAK>>> GetAllData()
        {
            // NotFound is returned only when the DbSet property itself is null.
            if(_context.ULANG_CETAKs == null)
            {
                return NotFound();
            }

            var result = await _context.ULANG_CETAKs.ToListAsync();

            return result;
        }

        /// <summary>
        /// Looks up a single row by primary key.
        /// </summary>
        [HttpGet("GetDataById/{id}")]
        public async Task<ActionResult<ULANG_CETAK>> GetDataById(int id)
        {
            if (_context.ULANG_CETAKs == null)
            {
                return NotFound();
            }
            // FindAsync first checks entities already tracked by this context and queries the
            // database only when the row is not there.
            var ulangCetak = await _context.ULANG_CETAKs.FindAsync(id);
            if (ulangCetak == null)
            {
                return NotFound($"Data with ID {id} not found.");
            }

            return Ok(ulangCetak);
        }

        /// <summary>
        /// Returns every row whose kd_blangko equals the route value exactly, untrimmed and case as
        /// the database compares it, as a list.
        /// </summary>
        [HttpGet("GetDataByKdBlangko/{KdBlangko}")]
        public async Task<ActionResult<ULANG_CETAK>> GetDataByKdBlangko(String KdBlangko)
        {
            if (_context.ULANG_CETAKs == null)
            {
                return NotFound();
            }
            var datLog = await _context.ULANG_CETAKs.Where(x => x.kd_blangko == KdBlangko).ToListAsync();
            if (datLog == null)
            {
                return NotFound($"Data with kd blangko {KdBlangko} not found.");
            }

            return Ok(datLog);
        }

        /// <summary>
        /// Inserts a row from the request body.
        /// </summary>
        [HttpPost("PostData")]
        public async Task<ActionResult<ULANG_CETAK>> PostData(ULANG_CETAK param)
        {
            // Copying the fields into a fresh entity leaves id at its default, so the key comes
            // from the database mapping. Every other value, including the created and updated
            // timestamps, is taken from the caller as sent.
            var data = new ULANG_CETAK();
                    data.kd_kiosk = param.kd_kiosk;
                    data.kd_blangko = param.kd_blangko;
                    data.no_berkas = param.no_berkas;
                    data.tahun = param.tahun;
                    data.keterangan = param.keterangan;
                    data.status = param.status;
                    data.status_updated = param.status_updated;
                    data.pengajuan_at = param.pengajuan_at;
                    data.verifikator_at = param.verifikator_at;
                    data.pengajuan_by = param.pengajuan_by;
                    data.verifikator_by = param.verifikator_by;
                    data.created_by = param.created_by;
                    data.created_at = param.created_at;
                    data.updated_at = param.updated_at;
                    data.updated_by = param.updated_by;
                    _context.ULANG_CETAKs.Add(data);
            await _context.SaveChangesAsync();
            // After SaveChangesAsync the returned entity carries the key the database assigned.
            return Ok(data);
        }

        /// <summary>
        /// This is a full overwrite of the row named by the route id; any id in the body is
        /// ignored. Fields the body omits are set to null or their defaults, including created_by
        /// and created_at.
        /// </summary>
        [HttpPut("UpdateData/{id}")]
        public async Task<ActionResult<ULANG_CETAK>> UpdateData(int id, ULANG_CETAK param)
        {
            var existingData = await _context.ULANG_CETAKs.FindAsync(id);
            if (existingData == null)
            {
                return NotFound($"Data with ID {id} not found.");
            }
                existingData.kd_kiosk = param.kd_kiosk;
                existingData.kd_blangko = param.kd_blangko;
                existingData.no_berkas = param.no_berkas;
                existingData.tahun = param.tahun;
                existingData.keterangan = param.keterangan;
                existingData.status = param.status;
                existingData.status_updated = param.status_updated;
                existingData.pengajuan_by = param.pengajuan_by;
                existingData.pengajuan_at = param.pengajuan_at;
                existingData.verifikator_at = param.verifikator_at;
                existingData.verifikator_by = param.verifikator_by;
                existingData.created_by = param.created_by;
                existingData.created_at = param.created_at;
                existingData.updated_by = param.updated_by;
                existingData.updated_at = param.updated_at;
            // The entity is tracked from FindAsync, so SaveChangesAsync writes only the properties
            // whose values changed.
            await _context.SaveChangesAsync();

            return Ok(existingData);
        }

        /// <summary>
        /// This is a hard delete. The row is loaded first so a missing id returns 404 instead of
        /// failing at save.
        /// </summary>
        [HttpDelete("DeleteData/{id}")]
        public async Task<IActionResult> DeleteData(int id)
        {
            var data = await _context.ULANG_CETAKs.FirstOrDefaultAsync(x => x.id == id);
            if(data == null)
            {
                return NotFound($"Data with ID {id} not found.");
            }

            _context.ULANG_CETAKs.Remove(data);
            await _context.SaveChangesAsync();
            return Ok($"Data with ID {id} has been deleted.");
        }

        /// <summary>
        /// Builds the full history for one blangko code, covering every status and not just status
        /// 2, newest id first.
        /// </summary>
        [HttpGet("GetHistoryDataByKdBlangko/{kd_blangko}")]
        public async Task<ActionResult<IEnumerable<RiwayatUlangCetakViewModel>>> GetHistroyDataByKdBlangko(string kd_blangko)
        {
            var temp = new List<RiwayatUlangCetakViewModel>();

            // kd_blangko is compared exactly, without the trimming that GetDataPaging uses for
            // grouping.
            var ListData = await _context.ULANG_CETAKs
            .Where(x => x.kd_blangko == kd_blangko).ToListAsync();

            // The DbSet is used as an in-memory sequence in the join below, so the whole KIOSK
            // table is read.
            var ListKiosk = _context.KIOSKs;

            // Rows whose trimmed kd_kiosk matches no kiosk are dropped from the history.
            var result = ListData
                .Join(ListKiosk,
                    x => (x.kd_kiosk ?? "").Trim(),
                    k => (k.kd_kiosk ?? "").Trim(),
                    (x,k) => new {x,k})
                .Select(b => {
                    var x = b.x;
                    var k = b.k;
                    // Each row runs up to three more queries: the status text and two usernames,
                    // so 20 rows can mean 60 lookups. The status text is keyed on status, not
                    // status_updated. The date uses created_at with a 12-hour "hh" and no AM/PM
                    // marker, so 14:05:09 shows as 02:05:09. verifikator_by is "" for status 2;
                    // otherwise it is the matched username, or null when no user matches.
                    return new RiwayatUlangCetakViewModel
                    {
                        id = x.id,
                        no_berkas = x.no_berkas,
                        tahun = x.tahun,
                        keterangan = x.keterangan,
                        status = x.status,
                        statusAjuDanVerif = _context.STATUS_ULANG_CETAKs.Where(u=> u.id == x.status).Select(u=> u.status).FirstOrDefault(),
                        kd_blangko = x.kd_blangko,
                        kd_kiosk = x.kd_kiosk,
                        tanggalAjuDanVerif = x.created_at.HasValue ? x.created_at.Value.ToString("dd MMM yyyy hh:mm:ss") : null,
                        pengajuan_by = _context.USERs.Where(u => u.user_id == x.pengajuan_by).Select(u => u.username).FirstOrDefault(),
                        verifikator_by = x.status == 2 ? "" : _context.USERs.Where(u => u.user_id == x.verifikator_by).Select(u => u.username).FirstOrDefault(),
                    };
                })
                .OrderByDescending(x => x.id)
                .ToList();

            return result;
        }

        /// <summary>
        /// Checks a blangko against the external service without storing anything. kdKiosk is used
        /// as the login username.
        /// </summary>
        [HttpPost("VeldaviaCekLinkedBlanko/{kdKiosk}")]
        public async Task<ActionResult<ResponsePermintaanVerifikasiVELDAVIA>> VeldaviaCekLinkedBlanko(string kdKiosk, detailData param)
        {
            // Without a kiosk code there is no username for the login, so the action returns 400
            // at once.
            if(String.IsNullOrEmpty(kdKiosk))
            {
                return BadRequest("Kd Kiosk sebagai username login kosong");
            }

            //menggunakan API call cek blanko apakah valid
            string message = string.Empty;
            bool responseResult = true;
            var resultLoginVeldavia = new RespLoginVeldavia();
            var respAPIVeldavia = new ResponsePermintaanVerifikasiVELDAVIA();
            var apiUrl = _options.VeldaviaUrl;
            var username = kdKiosk;
            var password = _options.VeldaviaPassword;
            var accessToken = string.Empty;

            //akses handler, sertifikat server harus valid
            var handler = new HttpClientHandler();
            // The certificate callback accepts the server only when there are no SSL policy
            // errors, so any chain or name problem fails the request.
            handler.ServerCertificateCustomValidationCallback =
                (sender, cert, chain, sslPolicyErrors) => sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
            // A new client is created for each call and disposed in the finally block. Disposing
            // the client also disposes the handler passed to it here.
            var client = new HttpClient(handler);
            //end akses handler

            try
            {
                //login VELDAVIA
                var loginParamVeldavia = new List<KeyValuePair<string,string>>()
                {
                    new KeyValuePair<string,string>("username",username),
                    new KeyValuePair<string,string>("password",password)
                };

                // Relative paths such as "Auth/Login" resolve against VeldaviaUrl. Under standard
                // Uri rules, the base needs a trailing "/" for the path to be appended instead of
                // replacing the last segment.
                client.BaseAddress = new Uri(apiUrl);
                client.DefaultRequestHeaders.Clear();
                
                // The credentials are sent as an application/x-www-form-urlencoded body.
                HttpContent loginContent = new FormUrlEncodedContent(loginParamVeldavia);
                var response = await client.PostAsync("Auth/Login",loginContent);

                // A non-success login leaves accessToken empty, which leads to the UnAuthorized
                // 400 below. There is no catch here, so network or parse exceptions leave the
                // action and surface through the framework's error handling.
                if(response.IsSuccessStatusCode){
                    var stream = response.Content.ReadAsStringAsync().Result;
                    resultLoginVeldavia = JsonConvert.DeserializeObject<RespLoginVeldavia>(stream);
                    // The token is read from the nested data.token.accessToken path of the login
                    // response.
                    accessToken = resultLoginVeldavia.data.token.accessToken;
                }
            }
            finally{
                client?.Dispose();
            }

            // The verification call is made only when the login produced a token.
            if(accessToken != "")
            {
                //repost to VELDAVIA
                var paramVerif = new detailData{
                    KodeBlanko = param.KodeBlanko,
                    NoBerkas = param.NoBerkas,
                    Tahun = param.Tahun
                };

                // The first client was disposed in its finally block, so a new handler and client
                // are built for the second call.
                handler = new HttpClientHandler();
                handler.ServerCertificateCustomValidationCallback =
                    (sender, cert, chain, sslPolicyErrors) => sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
                client = new HttpClient(handler);

                try
                {
                    client.BaseAddress = new Uri(apiUrl);
                    // Newtonsoft serializes detailData with its declared property names
                    // KodeBlanko, NoBerkas and Tahun.
                    var content = JsonConvert.SerializeObject(paramVerif);
                    HttpContent contentData = new StringContent(content);
                    client.DefaultRequestHeaders.Clear();
                    // StringContent defaults to text/plain, so the content type is replaced with
                    // application/json.
                    contentData.Headers.ContentType = new MediaTypeWithQualityHeaderValue("application/json");
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    // The bearer token from the login step authorizes this call.
                    client.DefaultRequestHeaders.Add("Authorization", "Bearer " + accessToken);

                    var response = await client.PostAsync("kiosk/CekLinkedBlanko",contentData);

                    if(response.IsSuccessStatusCode){        
                        var stream = response.Content.ReadAsStringAsync().Result;
                        respAPIVeldavia =  JsonConvert.DeserializeObject<ResponsePermintaanVerifikasiVELDAVIA>(stream);

                        // A body of "null" or empty text deserializes to null, which is reported
                        // as 400.
                        if(respAPIVeldavia == null)
                        {
                            return  BadRequest("response kosong. Pengajuan ulang cetak dengan blangko "+param.KodeBlanko+" tidak bisa dilakukan.");
                        }else{
                            respAPIVeldavia.error = respAPIVeldavia.error;
                            respAPIVeldavia.message = respAPIVeldavia.message;

                            responseResult = respAPIVeldavia.error;
                        }
                    }else{
                        // Any non-success status from the check returns 400 naming the blangko
                        // code.
                        return BadRequest("response gagal. Pengajuan ulang cetak dengan blangko "+param.KodeBlanko+" tidak bisa dilakukan.");
                    }
                }
                finally{
                    client?.Dispose();
                }
            }else{
                message = "UnAuthorized Api VELDAVIA";
                return BadRequest(message);
            }

            // The service's response is returned with 200 as it arrived, including its error flag
            // and message. Callers must read the error flag themselves.
            return respAPIVeldavia;
        }

        /// <summary>
        /// Creates a new request row only after the external service confirms the blangko. The
        /// kiosk code used as the VELDAVIA username depends on the type of the requesting branch.
        /// </summary>
        [HttpPost("CreateUlangCetak")]
        public async Task<ActionResult<ResponseMessage>> CreateUlangCetak(CreateUlangCetakViewModel param)
        {
            try
            {
                string message = string.Empty;
                string veldaviaKantorId = string.Empty;

                //get data kantor id apa dia kantor atau kiosk
                var branch = await _context.BRANCHes.FirstOrDefaultAsync(x => x.branch_id.ToUpper() == param.kantor_id.ToUpper());

                // Branch types 1 and 2 take the kiosk code from the BLANGKO row for this blangko;
                // with no such row it is empty, and the login is attempted with an empty username.
                // Any other type uses a kiosk attached to the branch.
                if (branch != null){
                    if(branch.branch_type == 1 || branch.branch_type ==2){
                        var getBlanko = await _context.BLANGKOs.FirstOrDefaultAsync(x => x.kd_blangko.ToUpper() == param.kd_blangko.ToUpper());
                        veldaviaKantorId = getBlanko?.kd_kiosk ?? string.Empty;
                    }else{
                        // FirstOrDefault has no ordering here, so a branch with several kiosks
                        // uses whichever row the database returns first.
                        var getKiosk = await _context.KIOSKs.FirstOrDefaultAsync(x => x.branch_id.ToUpper() == param.kantor_id.ToUpper());
                        if(getKiosk == null)
                        {
                            message = "Kode kiosk tidak ada. Tidak bisa dilanjutkan proses pengajuan ulang cetak sertel. kode kiosk sebagai username login api veldavia";
                            return BadRequest(message);
                        }
                        veldaviaKantorId = getKiosk?.kd_kiosk??String.Empty;
                    }
                }else {
                    // An unknown kantor_id stops the request before any field checks.
                    message = "Kode kantor id tidak ditemukan. Tidak bisa dilanjutkan proses pengajuan ulang cetak sertel.";
                    return BadRequest(message);
                }

                //cek apakah param sdh terisi
                if(String.IsNullOrEmpty(param.kd_blangko) || String.IsNullOrEmpty(param.no_berkas) || String.IsNullOrEmpty(param.tahun) || String.IsNullOrEmpty(param.keterangan))
                {
                    // The four required fields are checked only after the branch lookup. So an
                    // unknown kantor_id is reported before empty fields are.
                    message = "Param harus terisi. tidak boleh kosong";
                    return BadRequest(message);
                }

                //dataUlangCetak
                var dataUlangCetak = _context.ULANG_CETAKs.OrderByDescending(x => x.id).FirstOrDefault(x => x.kd_blangko == param.kd_blangko && x.no_berkas == param.no_berkas && x.tahun == param.tahun);

                // The duplicate check uses the latest row, by highest id, for the same blangko,
                // berkas and tahun. Only status 2 blocks a new request; any other status lets a
                // new row be created.
                if(dataUlangCetak != null)
                {
                    if(dataUlangCetak.status == 2)
                    {
                        message = "Data dengan nomer blangko tersebut sudah ada. Status saat ini sudah diajukan dan menunggu verifikasi.";
                        return BadRequest(message);
                    }
                }

                //menggunakan API call cek blanko apakah valid
                bool responseResult = true;
                // This is the same two-step login-then-check flow as VeldaviaCekLinkedBlanko, but
                // the username is the kiosk code resolved above.
                var resultLoginVeldavia = new RespLoginVeldavia();
                var respAPIVeldavia = new ResponsePermintaanVerifikasiVELDAVIA();
                var apiUrl = _options.VeldaviaUrl;
                var username = veldaviaKantorId;
                var password = _options.VeldaviaPassword;
                var accessToken = string.Empty;

                //akses handler, sertifikat server harus valid
                var handler = new HttpClientHandler();
                handler.ServerCertificateCustomValidationCallback =
                    (sender, cert, chain, sslPolicyErrors) => sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
                var client = new HttpClient(handler);
                //end akses handler

                try
                {
                    //login VELDAVIA
                    var loginParamVeldavia = new List<KeyValuePair<string,string>>()
                    {
                        new KeyValuePair<string,string>("username",username),
                        new KeyValuePair<string,string>("password",password)
                    };

                    client.BaseAddress = new Uri(apiUrl);
                    client.DefaultRequestHeaders.Clear();
                    
                    HttpContent loginContent = new FormUrlEncodedContent(loginParamVeldavia);
                    var response = await client.PostAsync("Auth/Login",loginContent);

                    // A failed login leaves accessToken empty and ends at the UnAuthorized 400
                    // after this block.
                    if(response.IsSuccessStatusCode){
                        var stream = response.Content.ReadAsStringAsync().Result;
                        resultLoginVeldavia = JsonConvert.DeserializeObject<RespLoginVeldavia>(stream);
                        accessToken = resultLoginVeldavia.data.token.accessToken;
                    }
                }
                finally{
                    client?.Dispose();
                }

                if(accessToken != "")
                {
                    //repost to VELDAVIA
                    var paramVerif = new detailData{
                        KodeBlanko = param.kd_blangko,
                        NoBerkas = param.no_berkas,
                        Tahun = param.tahun
                    };

                    // A fresh handler and client are needed because the login client was disposed.
                    handler = new HttpClientHandler();
                    handler.ServerCertificateCustomValidationCallback =
                        (sender, cert, chain, sslPolicyErrors) => sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
                    client = new HttpClient(handler);

                    try
                    {
                        client.BaseAddress = new Uri(apiUrl);
                        var content = JsonConvert.SerializeObject(paramVerif);
                        HttpContent contentData = new StringContent(content);
                        client.DefaultRequestHeaders.Clear();
                        contentData.Headers.ContentType = new MediaTypeWithQualityHeaderValue("application/json");
                        client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                        client.DefaultRequestHeaders.Add("Authorization", "Bearer " + accessToken);

                        // The body carries the request's kd_blangko, no_berkas and tahun as JSON.
                        var response = await client.PostAsync("kiosk/CekLinkedBlanko",contentData);

                        // On a non-success status, responseResult stays true and respAPIVeldavia
                        // is the freshly constructed object. Execution then reaches the 400 branch
                        // below with that object's message, or "" when it is null.
                        if(response.IsSuccessStatusCode){        
                            var stream = response.Content.ReadAsStringAsync().Result;
                            respAPIVeldavia =  JsonConvert.DeserializeObject<ResponsePermintaanVerifikasiVELDAVIA>(stream);

                            if(respAPIVeldavia == null)
                            {
                                message = "response kosong. Pengajuan ulang cetak dengan blangko "+param.kd_blangko+" tidak bisa dilakukan.";
                                return  BadRequest(message);
                            }else{
                                respAPIVeldavia.error = respAPIVeldavia.error;
                                respAPIVeldavia.message = respAPIVeldavia.message;

                                // error false from the service is the only outcome that allows the
                                // insert.
                                responseResult = respAPIVeldavia.error;
                            }
                        }
                    }
                    finally{
                        client?.Dispose();
                    }

                    // The new row uses status and status_updated 2. That is the value
                    // GetDataPaging lists and that the duplicate check above blocks. Timestamps
                    // use server local time.
                    if(!responseResult){
                        //add new field
                        var dataModel = new ULANG_CETAK();
                            // kd_kiosk stores the resolved VELDAVIA username, so GetDataPaging can
                            // later join this row to a KIOSK.
                            dataModel.kd_kiosk = veldaviaKantorId;
                            dataModel.kd_blangko = param.kd_blangko;
                            dataModel.keterangan = param.keterangan;
                            dataModel.no_berkas = param.no_berkas;
                            dataModel.tahun = param.tahun;
                            dataModel.status = 2;
                            dataModel.status_updated = 2;
                            dataModel.pengajuan_by = param.created_by;
                            dataModel.pengajuan_at = DateTime.Now;
                            dataModel.verifikator_by = param.verifikator_by;
                            dataModel.created_at = DateTime.Now;
                            dataModel.created_by = param.created_by;

                        _context.ULANG_CETAKs.Add(dataModel);
                        await _context.SaveChangesAsync();

                        message = "Data berhasil dibuat";
                    
                        // Success returns the message text, not the created entity.
                        return Ok(message);
                    }else{
                        // The service's message is passed back as the 400 body when it reports an
                        // error.
                        message = respAPIVeldavia.message??"";
                        return BadRequest(message);
                    }
                }

                // This is reached only when the login step produced no token.
                message = "UnAuthorized Api VELDAVIA";
                return BadRequest(message);
            }
            catch (Exception e)
            {
                // Exceptions from the database or the HTTP calls, which have no catch of their
                // own, end here as 400 with the exception message, unlike the generic 500 in
                // GetDataPaging.
                return BadRequest("error : "+e.Message);
            }
        }

        /// <summary>
        /// Writes one LOG_ACCESS row from the caller's claims, using the given name as the
        /// endpoint.
        /// </summary>
        private async Task insertLogAccess(String methode)
        {
            // Mendapatkan claim dari token (misal user_id, username, role, dsb.)
            var claimsIdentity = HttpContext.User.Identity as System.Security.Claims.ClaimsIdentity;
            var user_id = claimsIdentity?.FindFirst("user_id")?.Value;
            var username = claimsIdentity?.FindFirst("username")?.Value;
            // This URI is the standard .NET role claim type, so role is read from the same claim
            // that the Authorize roles use.
            var role = User.FindFirst("http://schemas.microsoft.com/ws/2008/06/identity/claims/role")?.Value;
            var endpoint = methode;
            // The log time is UTC, unlike the local DateTime.Now stored by CreateUlangCetak.
            DateTime dateTime = DateTime.UtcNow;

            var logData = new LOG_ACCESS
            {
                user_id = user_id,
                username = username,
                role = role,
                endpoint = endpoint,
                created_at = dateTime
            };
            
            // Saving through the shared context also commits any other pending changes tracked in
            // this request.
            _context.LOG_ACCESSs.Add(logData);
            await _context.SaveChangesAsync();
        }
    }
}
