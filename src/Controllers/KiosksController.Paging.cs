/*
 * Provides the kiosk list reads behind server-side tables and user-scoped kiosk pickers. One
 * endpoint projects kiosks into a flat view model, counts them, filters on a case-insensitive
 * search term, sorts by a whitelisted column and pages the result. It returns the draw counter and
 * both totals in the shape used by DataTables. The other two endpoints load the requesting user's
 * role and narrow the kiosk query by branch or by access group membership before running it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using SignalBroker.Models;
using SignalBroker.ViewModels;
using System.ComponentModel.DataAnnotations;
using System.Security.Claims;
using System.Text.Json; // built in JSON (C#)
using Microsoft.AspNetCore.Cors;
using System.Net.Http.Headers;

namespace SignalBroker.Controllers
{
    public partial class KiosksController : ControllerBase
    {
        /// <summary>
        /// Returns one page of kiosks for a DataTables grid. `recordsTotal` counts every kiosk
        /// before the search is applied, and `recordsFiltered` counts them after it. Sorting is
        /// applied only when a sort column is given. Paging uses `start` and `length` unless
        /// `getAllData` is true.
        /// </summary>
        [HttpGet("GetDataPaging")]
        public async Task<IActionResult> GetDataPaging([FromQuery] DataTablePagingViewModel param)
        {
            //validate required param
            if (param == null)
            {
                return BadRequest("Param should not be empty");
            }

            // The projection stays an unexecuted query, so the search, ordering and paging below
            // are all translated into one database query. `status_text` is Aktif for status 1 and
            // Tidak Aktif for any other value, and the search and sort can use it.
            var dataQuery = _context.KIOSKs
                .Select(x => new KiosksViewModel
                {
                    id = x.id,
                    kd_kiosk = x.kd_kiosk,
                    serial_number = x.serial_number,
                    location = x.location,
                    address = x.address,
                    province = x.province,
                    status = x.status,
                    branch_id = x.branch_id,

                    status_text = (x.status == 1) ? "Aktif" : "Tidak Aktif"

                });

            int recordsTotal = await dataQuery.CountAsync();


            // A search value of the literal text null is ignored. Otherwise the lowercased term is
            // matched as a substring against code, serial, location, address, province, branch and
            // status text. For example, searching aktif also matches every Tidak Aktif row.
            if (!string.IsNullOrEmpty(param.searchValue) && param.searchValue != "null")
            {
                var search = param.searchValue.ToLower();

                dataQuery = dataQuery.Where(x => (x.kd_kiosk.ToLower().Contains(search)) ||
                                                 (x.serial_number.ToLower().Contains(search)) ||
                                                 (x.location.ToLower().Contains(search)) ||
                                                 (x.address.ToLower().Contains(search)) ||
                                                 (x.province.ToLower().Contains(search)) ||
                                                 (x.branch_id.ToLower().Contains(search)) ||
                                                 (x.status_text.ToLower().Contains(search))
                );
            }

            //Count setelah di query
            int recordsFiltered = await dataQuery.CountAsync();


            //order
            if (!string.IsNullOrEmpty(param.sortColumn))
            {
                // Only the exact text asc (in any case) sorts ascending; a missing or different
                // direction sorts descending. A column name outside the switch falls back to
                // ascending order by id.
                var sorting = param.sortDirection?.ToLower() == "asc";

                //use switch case to see which column ti order

                dataQuery = (param.sortColumn) switch

                {
                    "kd_kiosk" => sorting ? dataQuery.OrderBy(d => d.kd_kiosk) : dataQuery.OrderByDescending(d => d.kd_kiosk),
                    "serial_number" => sorting ? dataQuery.OrderBy(d => d.serial_number) : dataQuery.OrderByDescending(d => d.serial_number),
                    "location" => sorting ? dataQuery.OrderBy(d => d.location) : dataQuery.OrderByDescending(d => d.location),
                    "address" => sorting ? dataQuery.OrderBy(d => d.address) : dataQuery.OrderByDescending(d => d.address),
                    "province" => sorting ? dataQuery.OrderBy(d => d.province) : dataQuery.OrderByDescending(d => d.province),
                    "branch_id" => sorting ? dataQuery.OrderBy(d => d.branch_id) : dataQuery.OrderByDescending(d => d.branch_id),
                    "status_text" => sorting ? dataQuery.OrderBy(d => d.status_text) : dataQuery.OrderByDescending(d => d.status_text),

                    _ => dataQuery.OrderBy(d => d.id)
                };

            }


            //paging
            var datalist = (param.getAllData == true) ? await dataQuery.ToListAsync() : await dataQuery.Skip(param.start).Take(param.length).ToListAsync();

            // The anonymous result echoes `draw` back so the grid can match this response to its
            // request. When `getAllData` is true, `data` holds every filtered row regardless of
            // `start` and `length`.
            var returnObj = new
            {
                draw = param.draw,
                recordsTotal = recordsTotal,
                recordsFiltered = recordsFiltered,
                data = datalist
            };
            return Ok(returnObj);
        }

        /// <summary>
        /// Lists the kiosks visible to one user as id, code, branch id and branch name. An unknown
        /// user gets 404. The user's role decides the filter, and a role outside admin, user, sa
        /// and engineer gets every kiosk. The database calls here block on `.Result` inside an
        /// async method.
        /// </summary>
        [HttpGet("GetKIOSKsByUserId/{user_id}")]
        public async Task<ActionResult<List<AccessKiosksVm>>> GetKIOSKsByUserId(string user_id)
        {
            
            //validate required param
            KIOSK[] dataKios = new KIOSK[] { };
           
            USER dataUser = _context.USERs.Where(b => b.user_id == user_id).FirstOrDefaultAsync().Result;
            if (dataUser == null)
            {
                return NotFound();
            }
           
            var dataQForKios =
                     from u in _context.KIOSKs
                     select u;

            // Admin sees the kiosks in the branch ids recorded on its own user row.
            if (dataUser.role == "admin")
            {
                List<string> branchIds = _context.USERs.Where(b => b.user_id == user_id).Select(a => a.branch_id).ToListAsync().Result;
                dataQForKios = dataQForKios.Where(b => branchIds.Contains(b.branch_id));
                
            } 
            else if( dataUser.role == "user")
            {

                // A regular user sees every kiosk that has an access group entry for any user in
                // the same branch, not only its own entries.
                List<string> userIds = _context.USERs.Where(d => d.branch_id == dataUser.branch_id).Select(c => c.user_id).ToListAsync().Result;
                dataQForKios = dataQForKios.Where(b => _context.ACCESS_GROUP_KIOSKs.Any(a => a.kd_kiosk == b.kd_kiosk && userIds.Contains(a.user_id)));
            } 
            else if (dataUser.role == "sa")
            {
                // For sa, the first query collects the users in the requester's branch and the
                // second collects those users' branches, which can only be that same branch. The
                // third query therefore returns the same branch's users again. Kiosks are kept
                // when any of those users has an access group entry for them.
                List<string> userId =
                      (from us in _context.USERs
                       where us.branch_id == dataUser.branch_id
                       select us.user_id).ToListAsync().Result;

                List<string> branchUser =
                     (from ur in _context.USERs
                      where userId.Contains(ur.user_id)
                      select ur.branch_id).ToListAsync().Result;

                List<string> userIds = _context.USERs.Where(d => branchUser.Contains(d.branch_id)).Select(c => c.user_id).ToListAsync().Result;

                dataQForKios = dataQForKios.Where(b => _context.ACCESS_GROUP_KIOSKs.Any(a => a.kd_kiosk == b.kd_kiosk && userIds.Contains(a.user_id)));
            }

            else if (dataUser.role == "engineer")
            {
                // Engineer uses the same three-step branch and user chain and the same access
                // group filter as sa.
                List<string> userId =
                      (from us in _context.USERs
                       where us.branch_id == dataUser.branch_id
                       select us.user_id).ToListAsync().Result;

                List<string> branchUser =
                     (from ur in _context.USERs
                      where userId.Contains(ur.user_id)
                      select ur.branch_id).ToListAsync().Result;

                List<string> userIds = _context.USERs.Where(d => branchUser.Contains(d.branch_id)).Select(c => c.user_id).ToListAsync().Result;

                dataQForKios = dataQForKios.Where(b => _context.ACCESS_GROUP_KIOSKs.Any(a => a.kd_kiosk == b.kd_kiosk && userIds.Contains(a.user_id)));
            }
            
            // Running the query here loads the filtered kiosk entities into memory before the
            // per-kiosk branch lookups.
            dataKios = dataQForKios.ToArray();

            List<AccessKiosksVm> dataAccess = new List<AccessKiosksVm>() {};

            foreach (var item in dataKios)
            {
                AccessKiosksVm accessKios = new AccessKiosksVm();
                // Each kiosk needs one extra query to fetch its branch. When no branch row
                // matches, the branch name is the text none.
                BRANCH branchItem = _context.BRANCHes.Where(b => b.branch_id == item.branch_id).FirstOrDefaultAsync().Result;

                accessKios.kiosks = item.id;
                accessKios.kiosksDesc = item.kd_kiosk;
                accessKios.branchIdKers = item.branch_id;
                if (branchItem != null)
                {
                    accessKios.branchNameKers = branchItem.branch_name;
                }
                else
                {
                    accessKios.branchNameKers = "none";
                }
                dataAccess.Add(accessKios);
            }
            
            return Ok(dataAccess);
        }

        /// <summary>
        /// Returns raw kiosk entities scoped by role. sa is left unfiltered, admin is limited to
        /// its own branch, and every other role is limited to kiosks with an access group entry for
        /// a user in its branch. The paging fields of the parameter are not applied. A missing
        /// parameter gets 400 and an unknown user gets 404.
        /// </summary>
        [HttpGet("GetDataKioskByUserId")]
        public async Task<ActionResult<List<KIOSK>>> GetDataKioskByUserId([FromQuery] DataTablePagingByRoleViewModel param)
        {
            if (param == null)
            {
                return BadRequest("Param should not be empty");
            }

            KIOSK[] dataKios = new KIOSK[] { };

            USER dataUser = _context.USERs.Where(b => b.user_id == param.user_id).FirstOrDefaultAsync().Result;
            if (dataUser == null)
            {
                return NotFound();
            }

            var dataQForKios =
                     from u in _context.KIOSKs
                     select u;

            if (dataUser.role == "sa")
            {
                
                
            }
            else if (dataUser.role == "admin")
            {
                List<string> branchIds = _context.USERs.Where(b => b.user_id == param.user_id).Select(a => a.branch_id).ToListAsync().Result;
                dataQForKios = dataQForKios.Where(b => branchIds.Contains(b.branch_id));

            }
            else
            {
                List<string> userIds = _context.USERs.Where(d => d.branch_id == dataUser.branch_id).Select(c => c.user_id).ToListAsync().Result;
                dataQForKios = dataQForKios.Where(b => _context.ACCESS_GROUP_KIOSKs.Any(a => a.kd_kiosk == b.kd_kiosk && userIds.Contains(a.user_id)));
            }


            dataKios = dataQForKios.ToArray();
            return Ok(dataKios);
        }
    }
}
