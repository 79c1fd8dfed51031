/*
 * Serves a DataTables-style list of reprint requests (ULANG_CETAK rows) that are waiting for
 * verification, and lets a verifier approve or reject them. Every query is limited to the kiosks
 * the caller may see: SSO logins are scoped by a branch id, and other logins by the user's role or
 * branch. Approving calls a remote service at the configured URL in two steps, a form login that
 * returns a bearer token and then a ResetStatusCetak post. After that, the local print rows are
 * soft-deleted, the pending request is closed, a history row is added and the blank (BLANGKO) is
 * made available again. Rejecting only closes the pending request and appends a history row,
 * without any remote call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using SignalBroker.Models;
using SignalBroker.ViewModels;

using Newtonsoft.Json;
using System.Net;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Options;

namespace SignalBroker.Controllers
{
    /// <summary>
    /// Resolves to "svc/PermintaanVerifikasi", and each action's template is appended to it.
    /// </summary>
    [Route("svc/[controller]")]
    [ApiController]
    public class PermintaanVerifikasiController : ControllerBase
    {
        /// <summary>
        /// One EF Core context per request. The verification actions call SaveChangesAsync on it
        /// several times, and each call commits on its own.
        /// </summary>
        private readonly SignalDataContext _context;
        /// <summary>
        /// Read once from IOptions; supplies the remote base URL and the shared password used by
        /// both login calls.
        /// </summary>
        private readonly AppSettings _options;

        public PermintaanVerifikasiController(SignalDataContext context, IOptions<AppSettings> options)
        {
            _context = context;
            _options = options.Value;
        }

        /// <summary>
        /// The Roles string is split on commas and each part is trimmed, so any one of the five
        /// listed roles grants access.
        /// </summary>
        [HttpGet("GetDataPaging")]
        [Authorize(Roles = "sa, admin, user, engineer, verifikator")]
        public async Task<IActionResult> GetDataPaging([FromQuery] DataTablePagingTypeLoginViewModel param)
        {
            // Any exception thrown inside, such as a null loginType or sortDirection, becomes a
            // 400 whose text is "Error: " plus the exception message.
            try
            {
                List<UlangCetakViewModel> data = new List<UlangCetakViewModel>();
                // Stays empty when no branch or user matches, or when the branch type is not 1, 2
                // or 3. An empty list makes the final join return no rows at all.
                List<KIOSK> kiosks = new List<KIOSK>();

                // The login type is compared without regard to case. A null loginType throws here
                // and ends in the catch block.
                if (param.loginType.ToLower() == "sso")
                {
                    var branchIds = param.kantorId.ToUpper();
                    // Branch ids are matched case-insensitively, so "kc01" finds a branch stored
                    // as "KC01".
                    var branch = await _context.BRANCHes.FirstOrDefaultAsync(m => m.branch_id.ToUpper() == branchIds);
                    if (branch != null)
                    {
                        // Type 1 sees every kiosk, type 2 sees the kiosks of its child branches,
                        // and type 3 sees only its own kiosks.
                        if (branch.branch_type == 1)
                        {
                            kiosks = await _context.KIOSKs.ToListAsync();
                        }
                        else if (branch.branch_type == 2)
                        {
                            // Runs as one database query with a subquery. It keeps kiosks whose
                            // branch_id belongs to a branch whose parent_id equals the requested
                            // id, ignoring case.
                            kiosks = await _context.KIOSKs
                                .Where(k => _context.BRANCHes
                                    .Where(b => b.parent_id.ToUpper() == branchIds)
                                    .Select(b => b.branch_id)
                                    .Contains(k.branch_id))
                                .ToListAsync();
                        }
                        else if (branch.branch_type == 3)
                        {
                            // Only kiosks attached directly to the requested branch are kept.
                            kiosks = await _context.KIOSKs.Where(x => x.branch_id.ToUpper() == param.kantorId.ToUpper()).ToListAsync();
                        }
                    }
                }
                else
                {
                    // A missing user_id claim becomes an empty string, which then has to match a
                    // stored user_id for anything to be returned.
                    var userId = User.FindFirst("user_id")?.Value ?? "";
                    // Both the token's user id and the email sent in the query must match the same
                    // user row. Otherwise kiosks stays empty.
                    var user = await _context.USERs.FirstOrDefaultAsync(m => m.user_id == userId && m.email == param.emailUser);
                    if (user != null)
                    {
                        // Roles are compared in lower case. Any role other than admin, sa or
                        // engineer falls through to the branch-based scoping below.
                        if (user.role.ToLower() == "admin" || user.role.ToLower() == "sa")
                        {
                            kiosks = await _context.KIOSKs.ToListAsync();
                        }
                        else if (user.role.ToLower() == "engineer")
                        {
                            // Engineers see only the kiosks linked to their user id in
                            // ACCESS_GROUP_KIOSK. The user id comparison ignores case.
                            var query = _context.ACCESS_GROUP_KIOSKs
                                .Join(_context.KIOSKs,
                                    group_kiosk => group_kiosk.kd_kiosk,
                                    kiosk => kiosk.kd_kiosk,
                                    (group_kiosk, kiosk) => new { ACCESS_GROUP_KIOSK = group_kiosk, KIOSK = kiosk })
                                .Where(m => m.ACCESS_GROUP_KIOSK.user_id.ToUpper() == userId.ToUpper());

                            // Iterating the IQueryable runs the join against the database. A kiosk
                            // listed twice for the same user is added twice.
                            foreach (var group_kiosk in query)
                            {
                                // Only the listed fields are copied. The later join needs nothing
                                // from a kiosk except kd_kiosk and location.
                                kiosks.Add(new KIOSK
                                {
                                    id = group_kiosk.KIOSK.id,
                                    kd_kiosk = group_kiosk.KIOSK.kd_kiosk,
                                    province = group_kiosk.KIOSK.province,
                                    location = group_kiosk.KIOSK.location,
                                    address = group_kiosk.KIOSK.address,
                                    created_at = group_kiosk.KIOSK.created_at,
                                    created_by = group_kiosk.KIOSK.created_by,

                                });
                            }
                        }
                        else
                        {
                            // A null branch_id on the user is treated as an empty string, so it
                            // matches no branch unless a branch has an empty id.
                            var branch = await _context.BRANCHes.FirstOrDefaultAsync(m => m.branch_id.ToUpper() == (user.branch_id ?? "").ToUpper());
                            if (branch != null)
                            {
                                if (branch.branch_type == 1)
                                {
                                    kiosks = await _context.KIOSKs.ToListAsync();
                                }
                                else if (branch.branch_type == 2)
                                {
                                    // Unlike the SSO path, parent_id is compared here with exact
                                    // case against the stored branch_id.
                                    kiosks = await _context.KIOSKs.Where(k => _context.BRANCHes
                                            .Where(b => b.parent_id == branch.branch_id)
                                            .Select(b => b.branch_id)
                                            .Contains(k.branch_id))
                                        .ToListAsync();
                                }
                                else if (branch.branch_type == 3)
                                {
                                    kiosks = await _context.KIOSKs.Where(x => x.branch_id.ToUpper() == user.branch_id.ToUpper()).ToListAsync();
                                }
                            }
                        }
                    }
                }

                // Keeps one row per blank code, the newest by created_at, among rows whose
                // status_updated is 2. Codes are trimmed before grouping, so "AB1 " and "AB1" fall
                // into one group. The list is materialised so that the following join with the
                // in-memory kiosk list runs in memory.
                var ulangCetaks = _context.ULANG_CETAKs
                .Where(x => x.status_updated == 2)
                .GroupBy(x => x.kd_blangko.Trim()) // Grup berdasarkan kode blangko
                .Select(g => g.OrderByDescending(x => x.created_at).First()) // Ambil yang terbaru di setiap grup
                .ToList(); // Eksekusi query dan pindahkan ke memori

                // Runs in memory. Kiosk codes are trimmed and nulls become empty strings before
                // matching, and a request whose kiosk isn't visible is dropped. The status lookup
                // is a left join, so a request with no matching status row still appears, with a
                // null status_updated_text.
                var dataQuery =
                from b in ulangCetaks
                join k in kiosks on (b.kd_kiosk ?? "").Trim() equals (k.kd_kiosk ?? "").Trim()
                join su in _context.STATUS_ULANG_CETAKs
                    on b.status_updated equals (int?)su.id into statusUpdatedUlangCetak
                from su in statusUpdatedUlangCetak.DefaultIfEmpty()
                select new UlangCetakViewModel()
                {
                    // The *_text fields format dates as "dd-MMM-yyyy HH:mm:ss", using the server
                    // culture for month names, and are empty strings when the date is null.
                    id = b.id,
                    status_updated = b.status_updated,
                    status_updated_text = su?.status,
                    kd_kiosk = b.kd_kiosk,
                    kd_blangko = b.kd_blangko,
                    no_berkas = b.no_berkas,
                    tahun = b.tahun,
                    locationKiosk = k.location,
                    status = b.status,
                    keterangan = b.keterangan,
                    pengajuan_at = b.pengajuan_at,
                    pengajuan_at_text = b.pengajuan_at.HasValue ? b.pengajuan_at.Value.ToString("dd-MMM-yyyy HH:mm:ss") : "",
                    pengajuan_by = b.pengajuan_by,
                    verifikator_at = b.verifikator_at,
                    verifikator_at_text = b.verifikator_at.HasValue ? b.verifikator_at.Value.ToString("dd-MMM-yyyy HH:mm:ss") : "",
                    verifikator_by = b.verifikator_by,
                    created_at = b.created_at,
                    created_at_text = b.created_at.HasValue ? b.created_at.Value.ToString("dd-MMM-yyyy HH:mm:ss") : "",
                    created_by = b.created_by,
                    updated_at = b.updated_at,
                    updated_at_text = b.updated_at.HasValue ? b.updated_at.Value.ToString("dd-MMM-yyyy HH:mm:ss") : ""
                };

                // This order by descending id stays in effect when no sortColumn is given.
                data = dataQuery.OrderByDescending(x => x.id).ToList();

                // recordsTotal is the count before the search filter is applied.
                int totalRecord = data.Count();

                // Apply search filter if any
                if (!String.IsNullOrEmpty(param.searchValue) && param.searchValue != "null")
                {
                    // The search is case-insensitive. The literal string "null" sent by the client
                    // is treated the same as no search at all.
                    var search = param.searchValue.ToLower();

                    // A row matches when any listed field contains the search text as a substring.
                    // Dates are searched in their formatted text form, so part of a date such as
                    // "-2" can match.
                    data = data.Where(x =>
                        (x.locationKiosk != null && x.locationKiosk.ToString().ToLower().Contains(search)) ||
                        (x.kd_blangko != null && x.kd_blangko.ToString().ToLower().Contains(search)) ||
                        (x.keterangan != null && x.keterangan.ToString().ToLower().Contains(search)) ||
                        (x.no_berkas != null && x.no_berkas.ToString().ToLower().Contains(search)) ||
                        (x.tahun != null && x.tahun.ToString().ToLower().Contains(search)) ||
                        (x.status_updated_text != null && x.status_updated_text.ToString().ToLower().Contains(search)) ||
                        (x.pengajuan_at_text != null && x.pengajuan_at_text.ToString().ToLower().Contains(search)) ||
                        (x.pengajuan_by != null && x.pengajuan_by.ToString().ToLower().Contains(search)) ||
                        (x.verifikator_at_text != null && x.verifikator_at_text.ToString().ToLower().Contains(search)) ||
                        (x.verifikator_by != null && x.verifikator_by.ToString().ToLower().Contains(search))
                        ).ToList();
                }

                // recordsFiltered is the count after the search but before paging. The client uses
                // it to work out the number of pages.
                int recFilter = data.Count();

                // Sorting
                if (!string.IsNullOrEmpty(param.sortColumn))
                {
                    // sortDirection must be set whenever sortColumn is set. Any value other than
                    // "asc", in any case, sorts in descending order.
                    var sortAscending = param.sortDirection.ToLower() == "asc";
                    // The column names must match the client's column keys exactly, including
                    // case.
                    switch (param.sortColumn)
                    {
                        case "locationKiosk":
                            data = sortAscending ? data.OrderBy(d => d.locationKiosk).ToList() : data.OrderByDescending(d => d.locationKiosk).ToList();
                            break;
                        case "kd_blangko":
                            data = sortAscending ? data.OrderBy(d => d.kd_blangko).ToList() : data.OrderByDescending(d => d.kd_blangko).ToList();
                            break;
                        case "no_berkas":
                            data = sortAscending ? data.OrderBy(d => d.no_berkas).ToList() : data.OrderByDescending(d => d.no_berkas).ToList();
                            break;
                        case "keterangan":
                            data = sortAscending ? data.OrderBy(d => d.keterangan).ToList() : data.OrderByDescending(d => d.keterangan).ToList();
                            break;
                        case "status_updated":
                            data = sortAscending ? data.OrderBy(d => d.status_updated).ToList() : data.OrderByDescending(d => d.status_updated).ToList();
                            break;
                        case "tahun":
                            data = sortAscending ? data.OrderBy(d => d.tahun).ToList() : data.OrderByDescending(d => d.tahun).ToList();
                            break;
                        case "pengajuan_at_text":
                            // The *_text columns are sorted by their underlying DateTime values
                            // and not by the formatted string, so the order is chronological.
                            data = sortAscending ? data.OrderBy(d => d.pengajuan_at).ToList() : data.OrderByDescending(d => d.pengajuan_at).ToList();
                            break;
                        case "pengajuan_by":
                            data = sortAscending ? data.OrderBy(d => d.pengajuan_by).ToList() : data.OrderByDescending(d => d.pengajuan_by).ToList();
                            break;
                        case "verifikator_at_text":
                            data = sortAscending ? data.OrderBy(d => d.verifikator_at).ToList() : data.OrderByDescending(d => d.verifikator_at).ToList();
                            break;
                        case "verifikator_by":
                            data = sortAscending ? data.OrderBy(d => d.verifikator_by).ToList() : data.OrderByDescending(d => d.verifikator_by).ToList();
                            break;
                        default:
                            // An unknown column name falls back to updated_at, newest first, and
                            // ignores the requested direction.
                            data = data.OrderByDescending(d => d.updated_at).ToList();
                            break;
                    }
                }

                // Mengecek param.getAllData dan melakukan query Take() jika param.getAllData bernilai false
                List<UlangCetakViewModel> dataView;
                // When getAllData is true, start and length are ignored and every filtered row is
                // returned.
                if (param.getAllData == true)
                {
                    dataView = data.ToList();
                }
                else
                {
                    // For example, start 20 with length 10 returns the 21st to 30th filtered rows.
                    // A length of zero or less gives an empty page.
                    dataView = data.Skip(param.start).Take(param.length).ToList();
                }

                // Mengembalikan respons data
                var resp = new
                {
                    draw = param.draw,
                    recordsTotal = totalRecord,
                    recordsFiltered = recFilter,
                    data = dataView
                };

                // draw is echoed back unchanged so the client can match this response to its
                // request.
                return Ok(resp);
            }
            catch (Exception ex)
            {
                return BadRequest("Error: " + ex.Message);
            }
        }

        /// <summary>
        /// Returns how many distinct blank codes have a request whose status_updated is 2, within
        /// the kiosks visible to the given branch.
        /// </summary>
        [HttpGet("HasPendingData/{kantor_id}")]
        public async Task<IActionResult> HasPendingData(string kantor_id)
        {
            // An unknown branch gives 404. Matching ignores case, and a null kantor_id from the
            // route would throw here.
            var branch = await _context.BRANCHes.FirstOrDefaultAsync(m => m.branch_id.ToUpper() == kantor_id.ToUpper());
            if (branch == null)
                return NotFound("Branch tidak ditemukan");

            // The query is only built here and stays composable. It runs later as part of the
            // grouped count.
            IQueryable<KIOSK> kiosks;
            if (branch.branch_type == 1)
            {
                kiosks = _context.KIOSKs;
            }
            else if (branch.branch_type == 2)
            {
                // Child branch ids are loaded first and then used as an IN list. parent_id has to
                // match branch_id exactly.
                var subBranchIds = await _context.BRANCHes.Where(b => b.parent_id == branch.branch_id).Select(b => b.branch_id).ToListAsync();
                kiosks = _context.KIOSKs.Where(k => subBranchIds.Contains(k.branch_id));
            }
            else if (branch.branch_type == 3)
            {
                kiosks = _context.KIOSKs.Where(x => x.branch_id.ToUpper() == kantor_id.ToUpper());
            }
            else
            {
                // A branch type other than 1, 2 or 3 is rejected here, whereas GetDataPaging
                // returns an empty list in that case.
                return BadRequest("Tipe branch tidak valid");
            }

            // Joins on untrimmed kiosk codes but groups on trimmed blank codes. Only the number of
            // groups is used afterwards.
            var ulangCetaks = await (
                from b in _context.ULANG_CETAKs
                join k in kiosks on b.kd_kiosk equals k.kd_kiosk
                where b.status_updated == 2
                group b by b.kd_blangko.Trim() into g
                select new
                {
                    kd_blangko = g.Key,
                    latest = g.OrderByDescending(x => x.created_at).FirstOrDefault()
                }
            ).ToListAsync();

            // Each group counts as one, so three pending rows for one blank code count as 1.
            var count = ulangCetaks.Count;

            return Ok(new { count });
        }

        /// <summary>
        /// Approves (status 3) or rejects (any other status) the request whose id is param.id.
        /// Approval calls the remote service before any local change is made. There is no
        /// try/catch, so network or JSON errors propagate out of the action.
        /// </summary>
        [HttpPost("VerifikasiData")]
        public async Task<ActionResult<ResponseMessage>> VerifikasiData(CreateUlangCetakViewModel param)
        {
            var errorMessage = string.Empty;
            var kd_kiosk = string.Empty;

            // The stored request supplies the blank code, file number and year for the rest of the
            // method, and param is not used for these.
            var dataUlangCetak = await _context.ULANG_CETAKs.Where(x => x.id == param.id).FirstOrDefaultAsync();
            if (dataUlangCetak == null)
            {
                return NotFound("Data tidak ditemukan");
            }
            // The branch decides which kiosk code becomes the login username for the remote
            // service. An unknown branch stops with 400 before anything is changed.
            var branchInfo = await _context.BRANCHes.FirstOrDefaultAsync(x => x.branch_id.ToUpper() == param.kantor_id.ToUpper());
            if (branchInfo != null)
            {
                // Branches of type 1 and 2 take the kiosk that owns the blank. If the blank is
                // missing, the username is an empty string.
                if (branchInfo.branch_type == 1 || branchInfo.branch_type == 2)
                {
                    // The blank lookup ignores case. The untrimmed stored code is compared.
                    var dataBlangko = await _context.BLANGKOs.Where(x => x.kd_blangko.ToUpper() == dataUlangCetak.kd_blangko.ToUpper()).FirstOrDefaultAsync();
                    kd_kiosk = dataBlangko?.kd_kiosk ?? string.Empty;
                }
                else
                {
                    // Other branch types log in as the first kiosk of the branch. A branch with no
                    // kiosk ends with 400.
                    var kiosk_ = await _context.KIOSKs.Where(x => x.branch_id.ToUpper() == param.kantor_id.ToUpper()).FirstOrDefaultAsync();
                    if (kiosk_ == null)
                    {
                        errorMessage = "Kode kiosk tidak ada. Tidak bisa dilanjutkan proses pengajuan ulang cetak sertel. kode kiosk sebagai username login api veldavia";
                        return BadRequest(errorMessage);
                    }
                    else
                    {
                        kd_kiosk = kiosk_.kd_kiosk;
                    }
                }
            }
            else
            {
                errorMessage = "Kode kantor id tidak ditemukan. Tidak bisa dilanjutkan proses pengajuan ulang cetak sertel.";
                return BadRequest(errorMessage);
            }

            // Only status 3 takes the approval path. Every other value, including null, is handled
            // as a rejection.
            if (param.status == 3)
            {
                RespLoginVeldavia dataLoginVeldavia = new RespLoginVeldavia();
                var respAPIVeldavia = new ResponsePermintaanVerifikasiVELDAVIA();
                // HttpClient resolves "Auth/Login" against BaseAddress. Without a trailing slash
                // on the configured URL, its last path segment is replaced.
                string apiUrl = _options.VeldaviaUrl;
                string username = kd_kiosk;
                string password = _options.VeldaviaPassword;
                string accessToken = string.Empty;
                var responseResult = true;

                var handler = new HttpClientHandler();
                using (var client = new HttpClient(handler))
                {
                    var keyValues = new List<KeyValuePair<string, string>>();
                    // The login is a form post of the kiosk code as username and the shared
                    // configured password.
                    keyValues.Add(new KeyValuePair<string, string>("username", username));
                    keyValues.Add(new KeyValuePair<string, string>("password", password));

                    client.BaseAddress = new Uri(apiUrl);
                    client.DefaultRequestHeaders.Clear();

                    HttpContent content = new FormUrlEncodedContent(keyValues);
                    // A failed login status leaves accessToken empty. The empty token is then
                    // reported as unauthorised at the check below.
                    HttpResponseMessage response = await client.PostAsync("Auth/Login", content);
                    if (response.IsSuccessStatusCode)
                    {
                        string responseContent = response.Content.ReadAsStringAsync().Result;
                        dataLoginVeldavia = JsonConvert.DeserializeObject<RespLoginVeldavia>(responseContent);
                        // The token is read from data.token.accessToken in the JSON reply. If any
                        // part of that path is missing, this line throws.
                        accessToken = dataLoginVeldavia.data.token.accessToken;
                    }
                }

                // An empty token stops the approval with 400 before anything local changes.
                if (accessToken != "")
                {
                    // Verifikasi dengan API
                    var parameter = new PermintaanVerifikasiBlangkoSertelVM()
                    {
                        data = new detailData()
                        {
                            KodeBlanko = dataUlangCetak.kd_blangko,
                            NoBerkas = dataUlangCetak.no_berkas,
                            Tahun = dataUlangCetak.tahun
                        }
                    };

                    var handler2 = new HttpClientHandler();
                    using (var client = new HttpClient(handler2))
                    {
                        client.BaseAddress = new Uri(apiUrl);

                        // Sends the stored request's KodeBlanko, NoBerkas and Tahun inside a
                        // "data" object as JSON, with the bearer token.
                        string json = JsonConvert.SerializeObject(parameter);
                        var content = new StringContent(json);
                        client.DefaultRequestHeaders.Clear();
                        content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                        client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                        client.DefaultRequestHeaders.Add("Authorization", $"Bearer {accessToken}");

                        // A non-success HTTP status ends with 400 and leaves the local data
                        // untouched.
                        HttpResponseMessage response = await client.PostAsync("Kiosk/ResetStatusCetak", content);
                        if (response.IsSuccessStatusCode)
                        {
                            string responseContent = response.Content.ReadAsStringAsync().Result;

                            respAPIVeldavia = JsonConvert.DeserializeObject<ResponsePermintaanVerifikasiVELDAVIA>(responseContent);
                            // A body that deserialises to null ends with 400.
                            if (respAPIVeldavia == null)
                            {
                                errorMessage = "Permohonan Kode Blangko " + param.kd_blangko + " Gagal. Response Api VELDAVIA tidak ditemukan";
                                return BadRequest(errorMessage);
                            }
                            else
                            {
                                // When the service reports error=true, its message is returned as
                                // the 400 text and nothing local changes.
                                if (respAPIVeldavia.error == true)
                                {
                                    errorMessage = respAPIVeldavia.message;
                                    return BadRequest(errorMessage);
                                }
                                else
                                {
                                    respAPIVeldavia.error = respAPIVeldavia.error;
                                    respAPIVeldavia.message = respAPIVeldavia.message;
                                    // Reached only when error is false. responseResult becomes
                                    // false, which allows the local updates below to run.
                                    responseResult = respAPIVeldavia.error;
                                }
                            }
                        }
                        else
                        {
                            errorMessage = "Permohonan Kode Blangko " + dataUlangCetak.kd_blangko + " Gagal. Response Api VELDAVIA tidak berhasil";
                            return BadRequest(errorMessage);
                        }

                    }
                }
                else
                {
                    errorMessage = "Permohonan Kode Blangko " + dataUlangCetak.kd_blangko + " Gagal. UnAuthorized Api VELDAVIA";
                    return BadRequest(errorMessage);
                }

                // FIND PRINT BY KODE BLANGKO AND UPDATE IS_DELETE
                if (responseResult == false)
                {

                    // Soft-deletes every print of this blank that isn't deleted yet. Each change
                    // is saved separately, so a failure partway leaves the earlier flags saved.
                    var getAllPrint = await _context.PRINTs.Where(x => x.is_deleted == false && x.no_blangko == dataUlangCetak.kd_blangko).ToListAsync();
                    if (getAllPrint != null)
                    {
                        foreach (var prt in getAllPrint)
                        {
                            prt.is_deleted = true;
                            await _context.SaveChangesAsync();
                        }
                    }

                    // menemukan last ulang cetak


                    var ulangcetakLatestDiajukan = await _context.ULANG_CETAKs.OrderByDescending(x => x.id).Where(x => x.status == 2 && x.kd_blangko == dataUlangCetak.kd_blangko).FirstOrDefaultAsync();
                    // Matches on status == 2 and the exact blank code, taking the highest id. If
                    // no pending row exists, no history row is added, but the blank is still reset
                    // below.
                    if (ulangcetakLatestDiajukan != null)
                    {
                        // Closes the pending request as approved. The verifier comes from
                        // param.verifikator_by, while updated_by comes from param.created_by.
                        ulangcetakLatestDiajukan.status_updated = 3;
                        ulangcetakLatestDiajukan.verifikator_by = param.verifikator_by;
                        ulangcetakLatestDiajukan.verifikator_at = DateTime.Now;
                        ulangcetakLatestDiajukan.updated_by = param.created_by;
                        ulangcetakLatestDiajukan.updated_at = DateTime.Now;
                        await _context.SaveChangesAsync();

                        // Appends a history row with status 3 and a fixed note. It copies the
                        // submission time and submitter from the closed request.
                        var ulangcetak = new ULANG_CETAK();
                        ulangcetak.kd_kiosk = dataUlangCetak.kd_kiosk;
                        ulangcetak.kd_blangko = dataUlangCetak.kd_blangko;
                        ulangcetak.no_berkas = dataUlangCetak.no_berkas;
                        ulangcetak.tahun = dataUlangCetak.tahun;
                        ulangcetak.status = 3;
                        ulangcetak.keterangan = "Oke disetujui";
                        ulangcetak.verifikator_by = param.verifikator_by;
                        ulangcetak.verifikator_at = DateTime.Now;
                        ulangcetak.created_at = DateTime.Now;
                        ulangcetak.created_by = param.created_by;
                        ulangcetak.pengajuan_at = ulangcetakLatestDiajukan.pengajuan_at;
                        ulangcetak.pengajuan_by = ulangcetakLatestDiajukan.pengajuan_by;

                        _context.ULANG_CETAKs.Add(ulangcetak);
                        await _context.SaveChangesAsync();
                    }


                    // Only a blank that is at status 3 for this kiosk is reset to status 2, with
                    // its usage fields cleared. Blanks in any other state are left unchanged.
                    var cekBlangkoIsTrue = await _context.BLANGKOs.Where(x => x.kd_blangko == dataUlangCetak.kd_blangko && x.kd_kiosk == dataUlangCetak.kd_kiosk && x.status == 3).FirstOrDefaultAsync();
                    if (cekBlangkoIsTrue != null)
                    {
                        cekBlangkoIsTrue.status = 2;
                        cekBlangkoIsTrue.description = "Tersedia";
                        cekBlangkoIsTrue.updated_at = DateTime.Now;
                        cekBlangkoIsTrue.used_at = null;
                        cekBlangkoIsTrue.used_by = null;
                        await _context.SaveChangesAsync();
                    }

                    errorMessage = "Permohonan Kode Blangko " + dataUlangCetak.kd_blangko + " Disetujui";

                    // On success the message is returned as a plain string with 200.
                    return Ok(errorMessage);
                }
            }
            else
            {
                // Rejection path: no remote call is made. The latest pending row for the exact
                // blank code is found by highest id.
                var ulangcetakLatestDiajukan = await _context.ULANG_CETAKs.OrderByDescending(x => x.id).Where(x => x.status == 2 && x.kd_blangko == dataUlangCetak.kd_blangko).FirstOrDefaultAsync();
                if (ulangcetakLatestDiajukan != null)
                {
                    // status_updated 4 marks it rejected. Both updated_by and verifikator_by take
                    // param.created_by here.
                    ulangcetakLatestDiajukan.status_updated = 4;
                    ulangcetakLatestDiajukan.updated_by = param.created_by;
                    ulangcetakLatestDiajukan.updated_at = DateTime.Now;
                    ulangcetakLatestDiajukan.verifikator_at = DateTime.Now;
                    ulangcetakLatestDiajukan.verifikator_by = param.created_by;
                    await _context.SaveChangesAsync();


                    var ulangcetak = new ULANG_CETAK();
                    ulangcetak.kd_kiosk = dataUlangCetak.kd_kiosk;
                    ulangcetak.kd_blangko = dataUlangCetak.kd_blangko;
                    ulangcetak.no_berkas = dataUlangCetak.no_berkas;
                    ulangcetak.tahun = dataUlangCetak.tahun;
                    // The new history row carries status 4 and the caller's keterangan as the
                    // reason.
                    ulangcetak.status = 4;
                    ulangcetak.keterangan = param.keterangan;
                    ulangcetak.created_at = DateTime.Now;
                    ulangcetak.created_by = param.created_by;
                    ulangcetak.verifikator_by = param.verifikator_by;
                    ulangcetak.verifikator_at = DateTime.Now;
                    ulangcetak.pengajuan_by = ulangcetakLatestDiajukan.pengajuan_by;
                    ulangcetak.pengajuan_at = ulangcetakLatestDiajukan.pengajuan_at;

                    _context.ULANG_CETAKs.Add(ulangcetak);
                    await _context.SaveChangesAsync();
                }

                // The "Ditolak" message is returned with 200 even when no pending row was found.
                errorMessage = "Permohonan Kode Blangko " + dataUlangCetak.kd_blangko + " Ditolak";
                return Ok(errorMessage);
            }

            return Ok(errorMessage);
        }

        [HttpGet("GetAllData")]
        public async Task<ActionResult<IEnumerable<ULANG_CETAK>>> GetAllData()
        {
            // The null check covers a context whose set isn't initialised. Otherwise, every row
            // whose status is 2 is returned unpaged.
            if (_context.ULANG_CETAKs == null)
            {
                return NotFound();
            }

            return await _context.ULANG_CETAKs.Where(x => x.status == 2).ToListAsync();
        }

        /// <summary>
        /// Runs only the remote login and reset for the given kiosk code and blank data. It changes
        /// nothing locally and returns the service's reply.
        /// </summary>
        [HttpPost("VeldaviaResetStatusCetak/{kdKiosk}")]
        public async Task<ActionResult<ResponsePermintaanVerifikasiVELDAVIA>> VeldaviaResetStatusCetak(string kdKiosk, ResetUlangCetakViewModel param)
        {
            var errorMessage = string.Empty;
            #region Login VELDAVIA
            RespLoginVeldavia dataLoginVeldavia = new RespLoginVeldavia();
            var respAPIVeldavia = new ResponsePermintaanVerifikasiVELDAVIA();
            string apiUrl = _options.VeldaviaUrl;
            // The kiosk code from the route is used directly as the login username.
            string username = kdKiosk;
            string password = _options.VeldaviaPassword;
            string accessToken = string.Empty;
            var responseResult = true;

            var handler = new HttpClientHandler();
            using (var client = new HttpClient(handler))
            {
                var keyValues = new List<KeyValuePair<string, string>>();
                keyValues.Add(new KeyValuePair<string, string>("username", username));
                keyValues.Add(new KeyValuePair<string, string>("password", password));

                // Same base-address rule as above: relative paths are resolved against the
                // configured URL.
                client.BaseAddress = new Uri(apiUrl);
                client.DefaultRequestHeaders.Clear();

                HttpContent content = new FormUrlEncodedContent(keyValues);
                HttpResponseMessage response = await client.PostAsync("Auth/Login", content);
                if (response.IsSuccessStatusCode)
                {
                    string responseContent = response.Content.ReadAsStringAsync().Result;
                    dataLoginVeldavia = JsonConvert.DeserializeObject<RespLoginVeldavia>(responseContent);
                    // A reply without data.token.accessToken throws here. A failed login status
                    // leaves the token empty instead.
                    accessToken = dataLoginVeldavia.data.token.accessToken;
                }
            }

            // An empty token gives 400 "UnAuthorized Api VELDAVIA".
            if (accessToken != "")
            {
                // Verifikasi dengan API
                var parameter = new PermintaanVerifikasiBlangkoSertelVM()
                {
                    data = new detailData()
                    {
                        KodeBlanko = param.kd_blangko,
                        NoBerkas = param.no_berkas,
                        Tahun = param.tahun
                    }
                };

                // The request body here comes from param and not from a stored request, so the
                // caller controls the blank code, file number and year.
                var handler2 = new HttpClientHandler();
                using (var client = new HttpClient(handler2))
                {
                    client.BaseAddress = new Uri(apiUrl);

                    string json = JsonConvert.SerializeObject(parameter);
                    var content = new StringContent(json);
                    client.DefaultRequestHeaders.Clear();
                    content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("Authorization", $"Bearer {accessToken}");

                    // A non-success HTTP status gives 400, and a null body gives 400 as well.
                    HttpResponseMessage response = await client.PostAsync("Kiosk/ResetStatusCetak", content);
                    if (response.IsSuccessStatusCode)
                    {
                        string responseContent = response.Content.ReadAsStringAsync().Result;

                        respAPIVeldavia = JsonConvert.DeserializeObject<ResponsePermintaanVerifikasiVELDAVIA>(responseContent);
                        if (respAPIVeldavia == null)
                        {
                            return BadRequest("Response API VELDAVIA : response null");
                        }
                        else
                        {
                            respAPIVeldavia.error = respAPIVeldavia.error;
                            respAPIVeldavia.message = respAPIVeldavia.message;
                            // Unlike VerifikasiData, error=true is not rejected here. The reply is
                            // passed through, so the caller has to check its error flag.
                            responseResult = respAPIVeldavia.error;
                        }
                    }
                    else
                    {
                        return BadRequest("Response API VELDAVIA : response gagal");
                    }

                }
            }
            else
            {
                errorMessage = "UnAuthorized Api VELDAVIA";
                return BadRequest(errorMessage);
            }
            #endregion

            // Returns the deserialised service reply with 200.
            return Ok(respAPIVeldavia);

        }

        /// <summary>
        /// Performs the local approval steps without calling the remote service. It takes every
        /// value from param, including the kiosk code and all timestamps.
        /// </summary>
        [HttpPost("VerifikasiDataSetuju")]
        public async Task<ActionResult<ResponseMessage>> VerifikasiDataSetuju(CreateUlangCetakViewModel param)
        {
            var errorMessage = string.Empty;
            var kd_kiosk = string.Empty;

            // Soft-deletes the blank's active prints using param.kd_blangko. Each row is saved
            // separately.
            var getAllPrint = await _context.PRINTs.Where(x => x.is_deleted == false && x.no_blangko == param.kd_blangko).ToListAsync();
            if (getAllPrint != null)
            {
                foreach (var prt in getAllPrint)
                {
                    prt.is_deleted = true;
                    await _context.SaveChangesAsync();
                }
            }

            // menemukan last ulang cetak


            var ulangcetakLatestDiajukan = await _context.ULANG_CETAKs.OrderByDescending(x => x.id).Where(x => x.status == 2 && x.kd_blangko == param.kd_blangko).FirstOrDefaultAsync();
            // If no pending row exists, no history row is written, yet the blank below is still
            // reset and success is reported.
            if (ulangcetakLatestDiajukan != null)
            {
                // status_updated and the timestamps are whatever the caller sends. This action
                // doesn't force them to 3 or to the current time.
                ulangcetakLatestDiajukan.status_updated = param.status_updated;
                ulangcetakLatestDiajukan.verifikator_by = param.verifikator_by;
                ulangcetakLatestDiajukan.verifikator_at = param.verifikator_at;
                ulangcetakLatestDiajukan.updated_by = param.created_by;
                ulangcetakLatestDiajukan.updated_at = param.updated_at;
                await _context.SaveChangesAsync();

                var ulangcetak = new ULANG_CETAK();
                // The history row is built entirely from param, including status and the
                // submission fields, and has a fixed approval note.
                ulangcetak.kd_kiosk = param.kd_kiosk;
                ulangcetak.kd_blangko = param.kd_blangko;
                ulangcetak.no_berkas = param.no_berkas;
                ulangcetak.tahun = param.tahun;
                ulangcetak.status = param.status;
                ulangcetak.keterangan = "Oke disetujui";
                ulangcetak.verifikator_by = param.verifikator_by;
                ulangcetak.verifikator_at = param.verifikator_at;
                ulangcetak.created_at = param.created_at;
                ulangcetak.created_by = param.created_by;
                ulangcetak.pengajuan_at = param.pengajuan_at;
                ulangcetak.pengajuan_by = param.pengajuan_by;

                _context.ULANG_CETAKs.Add(ulangcetak);
                await _context.SaveChangesAsync();
            }


            // Resets the blank to status 2 only when it is at status 3 and belongs to
            // param.kd_kiosk.
            var cekBlangkoIsTrue = await _context.BLANGKOs.Where(x => x.kd_blangko == param.kd_blangko && x.kd_kiosk == param.kd_kiosk && x.status == 3).FirstOrDefaultAsync();
            if (cekBlangkoIsTrue != null)
            {
                cekBlangkoIsTrue.status = 2;
                cekBlangkoIsTrue.description = "Tersedia";
                cekBlangkoIsTrue.updated_at = DateTime.Now;
                cekBlangkoIsTrue.used_at = null;
                cekBlangkoIsTrue.used_by = null;
                await _context.SaveChangesAsync();
            }

            errorMessage = "Data berhasil disimpan. Pengajuan berhasil disetujui";
            // Always returns the same success text with 200, whichever of the steps above found
            // data.
            return Ok(errorMessage);

        }

        /// <summary>
        /// Local-only rejection. It closes the latest pending row for param.kd_blangko and appends
        /// a history row using the caller's values.
        /// </summary>
        [HttpPost("VerifikasiDataTolak")]
        public async Task<ActionResult<ResponseMessage>> VerifikasiDataTolak(CreateUlangCetakViewModel param)
        {
            var errorMessage = string.Empty;

            // menemukan last ulang cetak


            var ulangcetakLatestDiajukan = await _context.ULANG_CETAKs.OrderByDescending(x => x.id).Where(x => x.status == 2 && x.kd_blangko == param.kd_blangko).FirstOrDefaultAsync();
            // A missing pending row gives 404 and writes nothing.
            if (ulangcetakLatestDiajukan != null)
            {
                // The status, times and verifier come from param. updated_by is taken from
                // param.created_by.
                ulangcetakLatestDiajukan.status_updated = param.status_updated;
                ulangcetakLatestDiajukan.updated_by = param.created_by;
                ulangcetakLatestDiajukan.updated_at = param.updated_at;
                ulangcetakLatestDiajukan.verifikator_at = param.verifikator_at;
                ulangcetakLatestDiajukan.verifikator_by = param.verifikator_by;
                await _context.SaveChangesAsync();

                var ulangcetak = new ULANG_CETAK();
                ulangcetak.kd_kiosk = param.kd_kiosk;
                ulangcetak.kd_blangko = param.kd_blangko;
                ulangcetak.no_berkas = param.no_berkas;
                ulangcetak.tahun = param.tahun;
                ulangcetak.status = param.status;
                ulangcetak.keterangan = param.keterangan;
                ulangcetak.created_at = param.created_at;
                ulangcetak.created_by = param.created_by;
                ulangcetak.verifikator_by = param.verifikator_by;
                ulangcetak.verifikator_at = param.verifikator_at;
                // The submitter and submission time are copied from the closed pending row, not
                // from param.
                ulangcetak.pengajuan_by = ulangcetakLatestDiajukan.pengajuan_by;
                ulangcetak.pengajuan_at = ulangcetakLatestDiajukan.pengajuan_at;

                _context.ULANG_CETAKs.Add(ulangcetak);
                await _context.SaveChangesAsync();

                errorMessage = "Data berhasil disimpan. Pengajuan berhasil ditolak.";


            }
            else
            {
                errorMessage = "Data tidak ditemukan";
                return NotFound(errorMessage);
            }

            // Reached only after both saves succeed. It returns the rejection confirmation with
            // 200.
            return Ok(errorMessage);

        }
    }
}
