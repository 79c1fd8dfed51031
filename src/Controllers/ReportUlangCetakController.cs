/*
 * Serves one GET endpoint that returns a DataTables-style page of ULANG_CETAK rows, limited to the
 * kiosks the caller may see. It first builds an allow-list of KIOSK rows, either from a branch id
 * passed for SSO logins or from the claimed user's database role and branch. It then loads
 * ULANG_CETAK rows with status 1 or 2, keeps only the newest row per trimmed kd_blangko, and
 * applies the optional status and location filters. Next it joins the rows to the allowed kiosks
 * and to their status labels, then searches, sorts and pages them in memory. The result carries
 * the echoed draw counter, the count before and after search, and the page rows.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using SignalBroker.Hubs;
using SignalBroker.Models;
using SignalBroker.ViewModels;
using System.Net.Mail;
using Microsoft.Extensions.Options;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using Microsoft.IdentityModel.Tokens;
using Microsoft.AspNetCore.Authorization;

namespace SignalBroker.Controllers
{
    /// <summary>
    /// The [controller] token drops the "Controller" suffix, so the action is reached at
    /// svc/ReportUlangCetak/GetDataPaging; the token roles only gate entry, while row scoping below
    /// uses the role stored in USERs.
    /// </summary>
    [Route("svc/[controller]")]
    [ApiController]
    [Authorize(Roles = "sa, admin, user, engineer, verifikator")]
    public class ReportUlangCetakController : ControllerBase
    {
        private readonly SignalDataContext? _context;
        private readonly AppSettings? _options;
        public ReportUlangCetakController(SignalDataContext context, IOptions<AppSettings> options)
        {
            _context = context;
            _options = options.Value;
        }

        /// <summary>
        /// Every search, sort and paging value comes from the query string, so the whole param
        /// object is bound from it.
        /// </summary>
        [HttpGet("GetDataPaging")]
        public async Task<IActionResult> GetDataPaging([FromQuery] DataTablePagingByRoleViewModel param)
        {
            // Any exception thrown by scoping, database queries or status parsing ends here and is
            // returned as 400 with the exception message.
            try
            {
                if (param == null)
                {
                    return BadRequest("Param should not be empty");
                }

                // Starts as an empty list and is always replaced before a successful return.
                IEnumerable<SignalBroker.ViewModels.UlangCetakViewModel>? pageRows = new List<SignalBroker.ViewModels.UlangCetakViewModel>();
                // Allow-list of kiosks for the caller; if no branch below applies, it stays empty,
                // and the later join then returns no rows at all.
                var userKiosks = new List<SignalBroker.Models.KIOSK>();
                // CheckAuthSSO
                if (param.loginType == "sso")
                {
                    // For SSO the userId parameter is treated as a branch id; branch_id
                    // comparisons uppercase both sides, so "b01" and "B01" match.
                    var branchIds = param.userId.ToUpper();
                    var branchUser = await _context.BRANCHes.FirstOrDefaultAsync(x => x.branch_id.ToUpper() == branchIds);
                    if (branchUser != null)
                    {
                        // Type 1 sees every kiosk, type 2 sees kiosks in its direct child
                        // branches, type 3 sees kiosks in its own branch, and any other type sees
                        // none.
                        if (branchUser.branch_type == 1)
                        {
                            userKiosks = await _context.KIOSKs.ToListAsync();
                        }
                        else if (branchUser.branch_type == 2)
                        {
                            // Type 2 covers only one level down: a branch B01 with children C01
                            // and C02 gets kiosks in C01 and C02, not kiosks attached to B01
                            // itself; parent_id is compared as stored against the uppercased id.
                            userKiosks = await _context.KIOSKs.Where(k => _context.BRANCHes.Where(b => b.parent_id == branchIds).Select(b => b.branch_id).Contains(k.branch_id)).ToListAsync();
                        }
                        else if (branchUser.branch_type == 3)
                        {
                            userKiosks = await _context.KIOSKs.Where(x => x.branch_id.ToUpper() == branchIds).ToListAsync();
                        }
                    }
                }
                else
                {
                    // The user id comes from the "user_id" claim and becomes an empty string when
                    // the claim is absent.
                    var userId = User.FindFirst("user_id")?.Value ?? "";
                    if (!String.IsNullOrEmpty(param.emailUser))
                    {
                        var userIds = userId.ToUpper();
                        // The row must match both the claimed user id and the given email, each
                        // compared ignoring case; with no match the kiosk list stays empty.
                        var user = await _context.USERs.Where(m => m.user_id.ToUpper() == userIds && m.email.ToLower() == param.emailUser.ToLower()).FirstOrDefaultAsync();
                        if (user != null)
                        {
                            var role = user?.role.ToLower() ?? "";
                            var branchUser = user?.branch_id?.ToUpper() ?? "";
                            // These three roles see every kiosk, whatever their branch.
                            if (role == "admin" || role == "verifikator" || role == "sa")
                            {
                                userKiosks = await _context.KIOSKs.ToListAsync();
                            }
                            else if (role == "engineer")
                            {
                                // Engineers see only kiosks listed for them in
                                // ACCESS_GROUP_KIOSKs; user_id there is compared as stored against
                                // the uppercased claim value, and the query runs synchronously
                                // when the foreach enumerates it.
                                var queryKiosk = from group_kiosk in _context.ACCESS_GROUP_KIOSKs
                                                 join kiosk in _context.KIOSKs on group_kiosk.kd_kiosk equals kiosk.kd_kiosk
                                                 select new
                                                 {
                                                     ACCESS_GROUP_KIOSK = group_kiosk,
                                                     KIOSK = kiosk
                                                 } into m
                                                 where m.ACCESS_GROUP_KIOSK.user_id == userIds
                                                 select m;
                                foreach (var n in queryKiosk)
                                {
                                    // Only these columns are copied, so branch_id stays unset; the
                                    // later join and display need only kd_kiosk and location.
                                    userKiosks.Add(new SignalBroker.Models.KIOSK()
                                    {
                                        id = n.KIOSK.id,
                                        kd_kiosk = n.KIOSK.kd_kiosk,
                                        province = n.KIOSK.province,
                                        location = n.KIOSK.location,
                                        address = n.KIOSK.address,
                                        created_at = n.KIOSK.created_at,
                                        created_by = n.KIOSK.created_by
                                    });
                                }
                            }
                            else
                            {
                                // Any other role is scoped by the user's own branch, using the
                                // same branch_type rules as the SSO path; an unknown branch gives
                                // no kiosks.
                                var branch = await _context.BRANCHes.Where(m => m.branch_id.ToUpper() == branchUser).FirstOrDefaultAsync();
                                if (branch?.branch_type == 1)
                                {
                                    userKiosks = await _context.KIOSKs.ToListAsync();
                                }
                                else if (branch?.branch_type == 2)
                                {
                                    userKiosks = await _context.KIOSKs.Where(k => _context.BRANCHes.Where(b => b.parent_id == branchUser).Select(b => b.branch_id).Contains(k.branch_id)).ToListAsync();
                                }
                                else if (branch?.branch_type == 3)
                                {
                                    userKiosks = await _context.KIOSKs.Where(x => x.branch_id.ToUpper() == branchUser).ToListAsync();
                                }
                            }
                        }
                    }
                    else
                    {
                        // Without an email only the verifikator role gets kiosks, and every other
                        // role gets an empty result; when no user row matches, the role access
                        // throws and the outer catch returns 400.
                        var user = await _context.USERs.Where(m => m.user_id == userId).FirstOrDefaultAsync();
                        if (user.role.ToLower() == "verifikator")
                        {
                            userKiosks = await _context.KIOSKs.ToListAsync();
                        }
                    }
                }


                // Built and run in the database. For rows with kd_blangko " A1" and "A1" created
                // at t1 < t2, the trimmed group "A1" keeps only the t2 row; ToList then fixes the
                // set, and every later filter runs in memory.
                var query = _context.ULANG_CETAKs
                    .Where(x => x.status == 1 || x.status == 2)  // Filter status 1 dan 2
                    .GroupBy(x => x.kd_blangko.Trim())  // Grouping berdasarkan kd_blangko yang sudah di-trim
                    .Select(g => g.OrderByDescending(x => x.created_at).First());  // Ambil data terbaru per kelompok
                                                                                   // set filter by status
                var ulangCetaks = query.ToList();
                // Filters on status_updated, not on the status column used above; a value that is
                // not numeric makes Convert.ToInt32 throw, which is reported as 400.
                if (!string.IsNullOrEmpty(param.status))
                {
                    int stat = Convert.ToInt32(param.status);
                    ulangCetaks = ulangCetaks.Where(x => x.status_updated == stat).ToList();
                }

                //set filter by kiosk
                if (!string.IsNullOrEmpty(param.location))
                {
                    // Exact, untrimmed match on kd_kiosk, whereas the kiosk join below trims both
                    // sides.
                    ulangCetaks = ulangCetaks.Where(x => x.kd_kiosk == param.location).ToList();
                }
                

                // An inner join on trimmed kd_kiosk drops rows from kiosks outside the allow-list
                // and repeats a row once for each duplicate kiosk entry. The
                // GroupJoin/DefaultIfEmpty pair is a left join that leaves status_updated_text
                // null when no status row matches. created_by is filled from updated_by, and the
                // date texts use the current culture's month abbreviation.
                var data = ulangCetaks.Join(userKiosks, x => (x.kd_kiosk ?? "").Trim(), k => (k.kd_kiosk ?? "").Trim(), (x, k) => new { x, k })
                .GroupJoin(_context.STATUS_ULANG_CETAKs, b => b.x.status_updated, su => su.id, (b, statusUpdatedUlangCetak) => new { b, statusUpdatedUlangCetak })
                .SelectMany(t => t.statusUpdatedUlangCetak.DefaultIfEmpty(), (b, su) => new UlangCetakViewModel
                {
                    id = b.b.x.id,
                    locationKiosk = b.b.k.location + " - " + b.b.x.kd_kiosk,
                    kd_blangko = b.b.x.kd_blangko,
                    no_berkas = b.b.x.no_berkas,
                    keterangan = b.b.x.keterangan,
                    status_updated = b.b.x.status_updated,
                    tahun = b.b.x.tahun,
                    status_updated_text = su?.status,
                    pengajuan_at = b.b.x.pengajuan_at,
                    pengajuan_at_text = b.b.x.pengajuan_at.HasValue ? b.b.x.pengajuan_at.Value.ToString("dd-MMM-yyyy HH:mm:ss") : "",
                    updated_by = b.b.x.updated_by,
                    verifikator_at = b.b.x.verifikator_at,
                    verifikator_at_text = b.b.x.verifikator_at.HasValue ? b.b.x.verifikator_at.Value.ToString("dd-MMM-yyyy HH:mm:ss") : "",
                    created_by = b.b.x.updated_by,
                    updated_at = b.b.x.updated_at,
                    updated_at_text = b.b.x.updated_at.HasValue ? b.b.x.updated_at.Value.ToString("dd-MMM-yyyy HH:mm:ss") : "",
                }).OrderByDescending(x => x.id).ToList();

                // Counts rows after scoping and the status and location filters but before the
                // free-text search, as recordsTotal.
                int recordsTotal = data.Count();
                // A literal "null" string from the client is treated the same as no search.
                if (!String.IsNullOrEmpty(param.searchValue) && param.searchValue != "null")
                {
                    string search = param.searchValue.ToLower();
                    // Case-insensitive substring match across the displayed text, so the status is
                    // matched by its label and the dates by their formatted text.
                    data = data.Where(x => (x.locationKiosk ?? "").ToLower().Contains(search) || (x.kd_blangko ?? "").ToLower().Contains(search) || (x.keterangan ?? "").ToLower().Contains(search) || (x.no_berkas ?? "").ToLower().Contains(search) || (x.tahun ?? "").ToLower().Contains(search) || (x.status_updated_text ?? "").ToLower().Contains(search) || (x.pengajuan_at_text ?? "").ToLower().Contains(search) || (x.created_by ?? "").ToLower().Contains(search) || (x.verifikator_at_text ?? "").ToLower().Contains(search) || (x.updated_by ?? "").ToLower().Contains(search)).ToList();
                }
                // Row count after search, reported as recordsFiltered and taken before paging.
                int recordsFiltered = data.Count();
                // Sorting and paging errors are also returned as 400 with the message.
                try
                {
                    if (!String.IsNullOrEmpty(param.sortColumn))
                    {
                        var orderColumn = param.sortColumn;
                        // Any direction other than "asc" sorts descending; a null sortDirection
                        // with a sortColumn set throws and ends in the catch.
                        bool asc = param.sortDirection.ToLower() == "asc";
                        switch (orderColumn)
                        {
                            case "locationKiosk":
                                data = asc ? data.OrderBy(d => d.locationKiosk).ToList() : data.OrderByDescending(d => d.locationKiosk).ToList();
                                break;

                            case "kd_blangko":
                                data = asc ? data.OrderBy(d => d.kd_blangko).ToList() : data.OrderByDescending(d => d.kd_blangko).ToList();
                                break;

                            case "no_berkas":
                                data = asc ? data.OrderBy(d => d.no_berkas).ToList() : data.OrderByDescending(d => d.no_berkas).ToList();
                                break;

                            case "keterangan":
                                data = asc ? data.OrderBy(d => d.keterangan).ToList() : data.OrderByDescending(d => d.keterangan).ToList();
                                break;

                            case "status_updated":
                                data = asc ? data.OrderBy(d => d.status_updated).ToList() : data.OrderByDescending(d => d.status_updated).ToList();
                                break;

                            case "tahun":
                                data = asc ? data.OrderBy(d => d.tahun).ToList() : data.OrderByDescending(d => d.tahun).ToList();
                                break;

                            // The text columns sort on their underlying DateTime values, so the
                            // order is by time, not by the formatted string.
                            case "pengajuan_at_text":
                                data = asc ? data.OrderBy(d => d.pengajuan_at).ToList() : data.OrderByDescending(d => d.pengajuan_at).ToList();
                                break;

                            // Sorts by updated_by, matching how created_by was filled above.
                            case "created_by":
                                data = asc ? data.OrderBy(d => d.updated_by).ToList() : data.OrderByDescending(d => d.updated_by).ToList();
                                break;

                            case "verifikator_at_text":
                                data = asc ? data.OrderBy(d => d.verifikator_at).ToList() : data.OrderByDescending(d => d.verifikator_at).ToList();
                                break;

                            case "updated_by":
                                data = asc ? data.OrderBy(d => d.updated_by).ToList() : data.OrderByDescending(d => d.updated_by).ToList();
                                break;
                            // An unknown column name sorts newest updated_at first and ignores the
                            // direction; without any sortColumn the id-descending order from the
                            // join is kept.
                            default:
                                data = data.OrderByDescending(d => d.updated_at).ToList();
                                break;
                        }
                    }

                    // getAllData returns every filtered row and ignores start and length.
                    if (param.getAllData == true)
                    {
                        pageRows = data.ToList();
                    }
                    else
                    {
                        // With start=20 and length=10 this returns rows 21 to 30; a start past the
                        // end yields an empty page.
                        pageRows = data.Skip(param.start).Take(param.length).ToList();
                    }
                    // Anonymous object in the DataTables server-side shape, with draw echoed so
                    // the client can match replies to requests.
                    var result = new
                    {
                        draw = param.draw,
                        recordsTotal = recordsTotal,
                        recordsFiltered = recordsFiltered,
                        data = pageRows
                    };
                    return Ok(result);
                }
                catch (Exception ex)
                {
                    return BadRequest(ex.Message);
                }
            }
            catch (Exception ex)
            {
                return BadRequest(ex.Message);
            }
        }
    }
}
