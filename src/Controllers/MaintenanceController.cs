/*
 * Serves the kiosk lists a signed-in user may see, either as a plain list or as a DataTables-style
 * page with search, sort and counts. Both endpoints first try to match the route id to a USER. A
 * matched user must be the same user as the caller's "user_id" claim, and their role picks the
 * kiosks: every kiosk, or only those joined through ACCESS_GROUP_KIOSKs. When no user matches,
 * GetByUsersId treats the route id itself as a branch id. GetDataPaging does the same, but also
 * uses a matched user's own branch for roles other than admin, sa and engineer. Everything is
 * gathered in memory before any paging is done.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using SignalBroker.Models;
using SignalBroker.ViewModels;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Security.Claims;
using System.Threading.Tasks;

namespace SignalBroker.Controllers
{
    /// <summary>
    /// Callers must hold one of the four listed roles before either action runs; the finer per-user
    /// checks happen inside each action.
    /// </summary>
    [Route("svc/[controller]")]
    [ApiController]
    [Authorize(Roles = "sa, admin, user, engineer")]
    public class MaintenanceController : ControllerBase
    {
        /// <summary>
        /// One EF Core context is injected per request; every query below runs through it, and
        /// nothing is cached between calls.
        /// </summary>
        private readonly SignalDataContext _context;

        public MaintenanceController(SignalDataContext context)
        {
            _context = context;
        }

        /// <summary>
        /// Returns the kiosks visible to the given id with no paging. A matched user whose role is
        /// exactly "admin" gets all kiosks. Every other role gets the kiosks linked to them through
        /// access groups. An id that matches no user is looked up as a branch instead. An id
        /// matching neither returns an empty list with 200.
        /// </summary>
        [HttpGet("Kiosks/{user_id}")]
        public async Task<ActionResult<List<AccessKiosksVm>>> GetByUsersId(string user_id)
        {
            // Starts empty, so any path that adds nothing still returns an empty list rather than
            // an error.
            List<AccessKiosksVm> data = new List<AccessKiosksVm>();

            // The user lookup uses exact equality, while the branch lookups further down compare
            // in upper case.
            USER? user = await _context.USERs.FirstOrDefaultAsync(m => m.user_id == user_id);
            // A user may list only their own kiosks, so any other role gets Forbid here. This
            // check runs only when the id matched a user; an id that falls through to the branch
            // lookup is not compared with the caller's claim.
            if (user != null && user.user_id != User.FindFirstValue("user_id"))
            {
                return Forbid();
            }
            if (user != null)
            {
                // The comparison is case-sensitive and tests only "admin". The paging endpoint
                // lower-cases the role and also accepts "sa".
                if (user.role == "admin")
                {
                    // Admin rows come straight from KIOSK. Their id is the kiosk id and user_id is
                    // left empty, because no access-group row is involved.
                    List<KIOSK> kiosks = await _context.KIOSKs.ToListAsync();
                    foreach (KIOSK item in kiosks)
                    {
                        data.Add(new AccessKiosksVm
                        {
                            id = item.id,
                            user_id = "",
                            kd_kiosk = item.kd_kiosk,
                            province = item.province,
                            location = item.location,
                            address = item.address,
                            created_at = item.created_at,
                            created_by = item.created_by
                        });
                    }
                }
                else if (user.role == "engineer")
                {
                    // This is an inner join on kd_kiosk. An access-group row whose kiosk code has
                    // no KIOSK match is dropped, and a code matching two kiosks yields two rows.
                    var query = _context.ACCESS_GROUP_KIOSKs
                        .Join(
                            _context.KIOSKs,
                            group_kiosk => group_kiosk.kd_kiosk,
                            kiosk => kiosk.kd_kiosk,
                            (group_kiosk, kiosk) => new
                            {
                                ACCESS_GROUP_KIOSK = group_kiosk,
                                KIOSK = kiosk
                            })
                        .Where(m => m.ACCESS_GROUP_KIOSK.user_id == user_id);

                    // Enumerating the IQueryable runs the join against the database synchronously
                    // at this point.
                    foreach (var item in query)
                    {
                        // In these rows, id, user_id and the created fields come from the
                        // access-group row, not from the kiosk. The same kiosk can therefore show
                        // a different id here than in the admin list.
                        data.Add(new AccessKiosksVm
                        {
                            id = item.ACCESS_GROUP_KIOSK.id,
                            user_id = item.ACCESS_GROUP_KIOSK.user_id,
                            kd_kiosk = item.ACCESS_GROUP_KIOSK.kd_kiosk,
                            province = item.KIOSK.province,
                            location = item.KIOSK.location,
                            address = item.KIOSK.address,
                            created_at = item.ACCESS_GROUP_KIOSK.created_at,
                            created_by = item.ACCESS_GROUP_KIOSK.created_by
                        });
                    }
                }
                else
                {
                    // This branch is identical to the engineer branch, so every non-admin role
                    // gets the same access-group join.
                    var query = _context.ACCESS_GROUP_KIOSKs
                        .Join(
                            _context.KIOSKs,
                            group_kiosk => group_kiosk.kd_kiosk,
                            kiosk => kiosk.kd_kiosk,
                            (group_kiosk, kiosk) => new
                            {
                                ACCESS_GROUP_KIOSK = group_kiosk,
                                KIOSK = kiosk
                            })
                        .Where(m => m.ACCESS_GROUP_KIOSK.user_id == user_id);

                    foreach (var item in query)
                    {
                        data.Add(new AccessKiosksVm
                        {
                            id = item.ACCESS_GROUP_KIOSK.id,
                            user_id = item.ACCESS_GROUP_KIOSK.user_id,
                            kd_kiosk = item.ACCESS_GROUP_KIOSK.kd_kiosk,
                            province = item.KIOSK.province,
                            location = item.KIOSK.location,
                            address = item.KIOSK.address,
                            created_at = item.ACCESS_GROUP_KIOSK.created_at,
                            created_by = item.ACCESS_GROUP_KIOSK.created_by
                        });
                    }
                }
            }
            else
            {
                // With no matching user, the route id is treated as a branch id and compared
                // case-insensitively through ToUpper on both sides.
                BRANCH? branchData = await _context.BRANCHes.FirstOrDefaultAsync(m => m.branch_id.ToUpper() == user_id.ToUpper());
                if (branchData != null)
                {
                    // branch_type 1 returns every kiosk, the same as the admin path. A branch type
                    // other than 1, 2 or 3 adds nothing.
                    if (branchData.branch_type == 1)
                    {
                        List<KIOSK> kiosks = await _context.KIOSKs.ToListAsync();
                        foreach (KIOSK item in kiosks)
                        {
                            data.Add(new AccessKiosksVm
                            {
                                id = item.id,
                                user_id = "",
                                kd_kiosk = item.kd_kiosk,
                                province = item.province,
                                location = item.location,
                                address = item.address,
                                created_at = item.created_at,
                                created_by = item.created_by
                            });
                        }
                    }
                    else if (branchData.branch_type == 2)
                    {
                        // Type 2 gathers only direct children, meaning branches whose parent_id
                        // equals the given id. Kiosks attached to the parent branch itself, or to
                        // grandchildren, are not included.
                        List<BRANCH> branches = await _context.BRANCHes.Where(x => x.parent_id.ToUpper() == user_id.ToUpper()).ToListAsync();
                        foreach (BRANCH branchItem in branches)
                        {
                            // One query runs per child branch. For example, three child branches
                            // cause three KIOSK queries after the branch query.
                            List<KIOSK> branchKiosks = await _context.KIOSKs.Where(x => x.branch_id.ToUpper() == branchItem.branch_id.ToUpper()).ToListAsync();
                            foreach (KIOSK item in branchKiosks)
                            {
                                data.Add(new AccessKiosksVm
                                {
                                    id = item.id,
                                    user_id = "",
                                    kd_kiosk = item.kd_kiosk,
                                    province = item.province,
                                    location = item.location,
                                    address = item.address,
                                    created_at = item.created_at,
                                    created_by = item.created_by
                                });
                            }
                        }
                    }
                    else if (branchData.branch_type == 3)
                    {
                        // Type 3 returns only the kiosks whose branch_id is the given id itself.
                        List<KIOSK> kiosks = await _context.KIOSKs.Where(x => x.branch_id.ToUpper() == user_id.ToUpper()).ToListAsync();
                        foreach (KIOSK item in kiosks)
                        {
                            data.Add(new AccessKiosksVm
                            {
                                id = item.id,
                                user_id = "",
                                kd_kiosk = item.kd_kiosk,
                                province = item.province,
                                location = item.location,
                                address = item.address,
                                created_at = item.created_at,
                                created_by = item.created_by
                            });
                        }
                    }
                }
            }

            // The list converts implicitly to the ActionResult, so the response is 200 with the
            // array, even when it is empty.
            return data;
        }

        /// <summary>
        /// A server-side DataTables endpoint. It builds the same kind of visible-kiosk list as
        /// GetByUsersId, then filters, sorts and pages it in memory. It returns draw, recordsTotal,
        /// recordsFiltered and data.
        /// </summary>
        [HttpGet("Kiosks/GetDataPaging/{user_id}")]
        public async Task<ActionResult<List<AccessKiosksVm>>> GetDataPaging(string user_id, [FromQuery] DataTablePagingViewModel param)
        {
            List<AccessKiosksVm> data = new List<AccessKiosksVm>();

            // The lookup and ownership check below mirror GetByUsersId. Forbid applies only when a
            // user row matches and belongs to someone other than the caller.
            USER? user = await _context.USERs.FirstOrDefaultAsync(m => m.user_id == user_id);
            if (user != null && user.user_id != User.FindFirstValue("user_id"))
            {
                return Forbid();
            }
            if (user != null)
            {
                // The role is lower-cased first, so "Admin" or "SA" also get every kiosk here.
                if (user.role.ToLower() == "admin" || user.role.ToLower() == "sa")
                {
                    List<KIOSK> kiosks = await _context.KIOSKs.ToListAsync();
                    foreach (KIOSK item in kiosks)
                    {
                        data.Add(new AccessKiosksVm
                        {
                            id = item.id,
                            user_id = "",
                            kd_kiosk = item.kd_kiosk,
                            province = item.province,
                            location = item.location,
                            address = item.address,
                            created_at = item.created_at,
                            created_by = item.created_by
                        });
                    }
                }
                else if (user.role.ToLower() == "engineer")
                {
                    // Engineers get the same access-group join as in GetByUsersId. The resulting
                    // rows carry the access-group id and user_id.
                    var query = _context.ACCESS_GROUP_KIOSKs
                        .Join(
                            _context.KIOSKs,
                            group_kiosk => group_kiosk.kd_kiosk,
                            kiosk => kiosk.kd_kiosk,
                            (group_kiosk, kiosk) => new
                            {
                                ACCESS_GROUP_KIOSK = group_kiosk,
                                KIOSK = kiosk
                            })
                        .Where(m => m.ACCESS_GROUP_KIOSK.user_id == user_id);

                    foreach (var item in query)
                    {
                        data.Add(new AccessKiosksVm
                        {
                            id = item.ACCESS_GROUP_KIOSK.id,
                            user_id = item.ACCESS_GROUP_KIOSK.user_id,
                            kd_kiosk = item.ACCESS_GROUP_KIOSK.kd_kiosk,
                            province = item.KIOSK.province,
                            location = item.KIOSK.location,
                            address = item.KIOSK.address,
                            created_at = item.ACCESS_GROUP_KIOSK.created_at,
                            created_by = item.ACCESS_GROUP_KIOSK.created_by
                        });
                    }
                }
                else
                {
                    // For other roles, this endpoint uses the matched user's own branch_id, not
                    // the access-group table. If that branch is missing, the list stays empty.
                    BRANCH? userBranch = await _context.BRANCHes.FirstOrDefaultAsync(m => m.branch_id.ToUpper() == user.branch_id.ToUpper());
                    if (userBranch != null)
                    {
                        // The branch types expand as in GetByUsersId: 1 gives all kiosks, 2 gives
                        // the kiosks of direct child branches, and 3 gives the kiosks of this
                        // branch only.
                        if (userBranch.branch_type == 1)
                        {
                            List<KIOSK> kiosks = await _context.KIOSKs.ToListAsync();
                            foreach (KIOSK item in kiosks)
                            {
                                data.Add(new AccessKiosksVm
                                {
                                    id = item.id,
                                    user_id = "",
                                    kd_kiosk = item.kd_kiosk,
                                    province = item.province,
                                    location = item.location,
                                    address = item.address,
                                    created_at = item.created_at,
                                    created_by = item.created_by
                                });
                            }
                        }
                        else if (userBranch.branch_type == 2)
                        {
                            // The children are found by the user's branch_id, not by the route id.
                            List<BRANCH> branches = await _context.BRANCHes.Where(x => x.parent_id.ToUpper() == user.branch_id.ToUpper()).ToListAsync();
                            foreach (BRANCH branchItem in branches)
                            {
                                // A separate kiosk query runs for each child branch found above.
                                List<KIOSK> branchKiosks = await _context.KIOSKs.Where(x => x.branch_id.ToUpper() == branchItem.branch_id.ToUpper()).ToListAsync();
                                foreach (KIOSK item in branchKiosks)
                                {
                                    data.Add(new AccessKiosksVm
                                    {
                                        id = item.id,
                                        user_id = "",
                                        kd_kiosk = item.kd_kiosk,
                                        province = item.province,
                                        location = item.location,
                                        address = item.address,
                                        created_at = item.created_at,
                                        created_by = item.created_by
                                    });
                                }
                            }
                        }
                        else if (userBranch.branch_type == 3)
                        {
                            // The kiosks are filtered by the user's own branch_id, compared
                            // case-insensitively.
                            List<KIOSK> kiosks = await _context.KIOSKs.Where(x => x.branch_id.ToUpper() == user.branch_id.ToUpper()).ToListAsync();
                            foreach (KIOSK item in kiosks)
                            {
                                data.Add(new AccessKiosksVm
                                {
                                    id = item.id,
                                    user_id = "",
                                    kd_kiosk = item.kd_kiosk,
                                    province = item.province,
                                    location = item.location,
                                    address = item.address,
                                    created_at = item.created_at,
                                    created_by = item.created_by
                                });
                            }
                        }
                    }
                }
            }
            else
            {
                // With no matching user, the route id is treated as a branch id, the same as the
                // fallback in GetByUsersId.
                var branch_idsso = user_id;
                // The lookup is case-insensitive, so "br01" and "BR01" find the same branch.
                BRANCH? branchData = await _context.BRANCHes.FirstOrDefaultAsync(m => m.branch_id.ToUpper() == branch_idsso.ToUpper());
                if (branchData != null)
                {
                    if (branchData.branch_type == 1)
                    {
                        List<KIOSK> kiosks = await _context.KIOSKs.ToListAsync();
                        foreach (KIOSK item in kiosks)
                        {
                            data.Add(new AccessKiosksVm
                            {
                                id = item.id,
                                user_id = "",
                                kd_kiosk = item.kd_kiosk,
                                province = item.province,
                                location = item.location,
                                address = item.address,
                                created_at = item.created_at,
                                created_by = item.created_by
                            });
                        }
                    }
                    else if (branchData.branch_type == 2)
                    {
                        List<BRANCH> branches = await _context.BRANCHes.Where(x => x.parent_id.ToUpper() == branch_idsso.ToUpper()).ToListAsync();
                        foreach (BRANCH branchItem in branches)
                        {
                            List<KIOSK> branchKiosks = await _context.KIOSKs.Where(x => x.branch_id.ToUpper() == branchItem.branch_id.ToUpper()).ToListAsync();
                            foreach (KIOSK item in branchKiosks)
                            {
                                data.Add(new AccessKiosksVm
                                {
                                    id = item.id,
                                    user_id = "",
                                    kd_kiosk = item.kd_kiosk,
                                    province = item.province,
                                    location = item.location,
                                    address = item.address,
                                    created_at = item.created_at,
                                    created_by = item.created_by
                                });
                            }
                        }
                    }
                    else if (branchData.branch_type == 3)
                    {
                        List<KIOSK> kiosks = await _context.KIOSKs.Where(x => x.branch_id.ToUpper() == branch_idsso.ToUpper()).ToListAsync();
                        foreach (KIOSK item in kiosks)
                        {
                            data.Add(new AccessKiosksVm
                            {
                                id = item.id,
                                user_id = "",
                                kd_kiosk = item.kd_kiosk,
                                province = item.province,
                                location = item.location,
                                address = item.address,
                                created_at = item.created_at,
                                created_by = item.created_by
                            });
                        }
                    }
                }
            }

            // recordsTotal is counted before any search, so the client can show "filtered from N
            // total".
            int recordsTotal = data.Count();
            // The client sends the literal text "null" when no search is active, so only that
            // exact string skips filtering.
            if (param.searchValue != "null")
            {
                // Filtering
                var search = param.searchValue.ToLower();
                // The search is a case-insensitive substring match over address, kd_kiosk,
                // province and location. The null-safe == true form treats a missing text field as
                // a non-match. For example, a search for "ban" keeps a row whose location is
                // "Bandung".
                data = data.Where(x => x.address?.ToLower().Contains(search) == true || x.kd_kiosk.ToLower().Contains(search) || x.province?.ToLower().Contains(search) == true || x.location?.ToLower().Contains(search) == true).ToList();
            }
            // Sorting is applied only when a column name is given. Without one, rows keep the
            // order in which they were gathered.
            if (!string.IsNullOrEmpty(param.sortColumn))
            {
                // Any direction other than "asc", in any letter case, sorts descending.
                bool isAscending = param.sortDirection.ToLower() == "asc";
                // Sorting
                data = param.sortColumn switch
                {
                    "address" => isAscending ? data.OrderBy(d => d.address).ToList() : data.OrderByDescending(d => d.address).ToList(),
                    "kd_kiosk" => isAscending ? data.OrderBy(d => d.kd_kiosk).ToList() : data.OrderByDescending(d => d.kd_kiosk).ToList(),
                    "province" => isAscending ? data.OrderBy(d => d.province).ToList() : data.OrderByDescending(d => d.province).ToList(),
                    "location" => isAscending ? data.OrderBy(d => d.location).ToList() : data.OrderByDescending(d => d.location).ToList(),
                    _ => data.OrderBy(d => d.id).ToList()
                };
            }


            // recordsFiltered is counted after the search and before paging. It matches
            // recordsTotal when no search applied.
            var recordsFiltered = data.Count();
            // Apply getAllData logic: if true, skip pagination
            var dataTable = param.getAllData == true
                ? data.ToList()  // Get all data without pagination
                : data.Skip(param.start).Take(param.length).ToList(); // Apply pagination
            // The anonymous object carries the fields DataTables reads. draw is echoed back
            // unchanged so the client can match this reply to its request.
            return Ok(new
            {
                draw = param.draw,
                recordsTotal = recordsTotal,
                recordsFiltered = recordsFiltered,
                data = dataTable
            });
        }
    }
}
