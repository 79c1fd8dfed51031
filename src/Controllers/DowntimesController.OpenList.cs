/*
 * Serves the paged table of downtimes that are not closed, each joined to its kiosk location. It
 * follows the same steps as GetData for closed downtimes: role scope from the caller's "user_id"
 * claim, database-side date and kiosk filters, then in-memory search, sort and paging. It differs
 * in the status test, in also searching location and null-guarding status, and in naming its
 * counts recordsTotal and recordsFiltered instead of totalCount and count. Clients of the two
 * endpoints therefore read different keys.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using System.Security.Claims;
using SignalBroker.Models;
using SignalBroker.ViewModels;

namespace SignalBroker.Controllers
{
    public partial class DowntimesController : ControllerBase
    {
        [HttpPost("downtime_list/list")]
        public async Task<ActionResult> Downtime_List(ReportPagingViewModel param)
        {
            try
            {
                // Same null-body guard as GetData.
                if (param == null) return BadRequest("Param should not be empty");

                var user = await _context.USERs.Where(m => m.user_id == User.FindFirstValue("user_id")).FirstOrDefaultAsync();

                IQueryable<DowntimeViewModel> data;
                // Non-engineers, including callers with no user row or no role, get every downtime
                // whose lowercased status is not "closed".
                if (user?.role?.ToLower() != "engineer")
                {
                    //ADMIN, USER
                    data = _context.DOWNTIMEs
                        .Join(_context.KIOSKs,
                        x => x.kd_kiosk,
                        k => k.kd_kiosk,
                        (x, k) => new { x, k })
                        .Where(h => h.x.status.ToLower() != "closed") //bukan dowhtime yang closed
                        .Select(d =>
                        new DowntimeViewModel
                        {
                            id = d.x.id,
                            created_at = d.x.created_at,
                            system_impacted = d.x.system_impacted,
                            downtime_id = d.x.downtime_id,
                            status = d.x.status,
                            kd_kiosk = d.x.kd_kiosk,
                            downtime_reason = d.x.downtime_reason,
                            location = d.k.location,
                            created_at_formatted = d.x.created_at == null ? null : d.x.created_at.Value.ToString("dd MMM yyyy HH:mm:ss")
                        });
                }
                else
                {
                    //ENGINEER
                    var userId = user?.user_id;
                    // In the engineer scope, the kiosk code must appear among this user's
                    // ACCESS_GROUP_KIOSKs codes, evaluated as a subquery inside the one database
                    // query.
                    data = _context.DOWNTIMEs
                        .Join(_context.KIOSKs,
                        x => x.kd_kiosk,
                        k => k.kd_kiosk,
                        (x, k) => new { x, k })
                        .Where(h => h.x.status.ToLower() != "closed" && _context.ACCESS_GROUP_KIOSKs
                        .Where(acg => acg.user_id == userId)
                        .Select(acg => acg.kd_kiosk)
                        .Contains(h.x.kd_kiosk))
                        .Select(d =>
                        new DowntimeViewModel
                        {
                            id = d.x.id,
                            created_at = d.x.created_at,
                            system_impacted = d.x.system_impacted,
                            downtime_id = d.x.downtime_id,
                            status = d.x.status,
                            kd_kiosk = d.x.kd_kiosk,
                            downtime_reason = d.x.downtime_reason,
                            location = d.k.location,
                            created_at_formatted = d.x.created_at == null ? null : d.x.created_at.Value.ToString("dd MMM yyyy HH:mm:ss")
                        });
                }

                //filter
                int recordsTotal = data.Count();

                // recordsTotal above is taken before these filters. The nested ifs apply the range
                // only when both dates are given; a single date is ignored.
                if (data != null)
                    if (param.start_date != null)
                        if (param.end_date != null)
                        {
                            // Stretches end_date to 23:59:59 of its day, so an end of 14:00 still
                            // includes rows created that evening. start_date keeps its time.
                            var endDates = param.end_date.Value.Date.AddDays(1).AddSeconds(-1);
                            data = data.Where(x => x.created_at.HasValue && x.created_at.Value >= param.start_date && x.created_at.Value <= endDates);
                        }

                // Exact code match; an empty or null kd_kiosk leaves the scope unchanged.
                if (!string.IsNullOrEmpty(param.kd_kiosk))
                {
                    data = data.Where(x => x.kd_kiosk == param.kd_kiosk);
                }

                //search
                var result = data.ToList();
                // Rows are loaded just above, so everything from here on runs in memory. Empty,
                // whitespace and the text "null" mean no search.
                if (!string.IsNullOrEmpty(param.paging.searchValue) && !string.IsNullOrWhiteSpace(param.paging.searchValue) && param.paging.searchValue != "null")
                {
                    string seacrhValue = param.paging.searchValue!.ToLower();
                    // Case-insensitive substring test. Every nullable field goes through ?. and ==
                    // true, so a null field simply fails to match. created_at is matched both raw
                    // and formatted.
                    result = result.Where(d =>
                        d.downtime_id?.ToLower().Contains(seacrhValue) == true
                        || d.created_at.ToString().ToLower().Contains(seacrhValue)
                        || d.kd_kiosk.ToLower().Contains(seacrhValue)
                        || d.downtime_reason?.ToLower().Contains(seacrhValue) == true
                        || d.system_impacted?.ToLower().Contains(seacrhValue) == true
                        || d.status?.ToLower().Contains(seacrhValue) == true
                        || d.location?.ToLower().Contains(seacrhValue) == true
                        || d.created_at_formatted?.ToLower().Contains(seacrhValue) == true
                        ).ToList();
                }
                // Rows left after filters and search, before paging.
                int recordsFiltered = result.Count();

                //sort
                bool sortOrderAsc = param.paging.sortDirection.ToLower() == "asc" ? true : false;
                // Each arm re-sorts in memory, and the trailing ! only silences nullable warnings.
                // created_at_formatted sorts by the timestamp for chronological order. An unknown
                // column sorts by id ascending whatever the direction.
                result = param.paging.sortColumn switch
                {
                    "downtime_id" => (sortOrderAsc ? result.OrderBy(d => d.downtime_id).ToList() : result.OrderByDescending(d => d.downtime_id).ToList())!,
                    "created_at" => (sortOrderAsc ? result.OrderBy(d => d.created_at).ToList() : result.OrderByDescending(d => d.created_at).ToList())!,
                    "kd_kiosk" => (sortOrderAsc ? result.OrderBy(d => d.kd_kiosk).ToList() : result.OrderByDescending(d => d.kd_kiosk).ToList())!,
                    "system_impacted" => (sortOrderAsc ? result.OrderBy(d => d.system_impacted).ToList() : result.OrderByDescending(d => d.system_impacted).ToList())!,
                    "status" => (sortOrderAsc ? result.OrderBy(d => d.status).ToList() : result.OrderByDescending(d => d.status).ToList())!,
                    "location" => (sortOrderAsc ? result.OrderBy(d => d.location).ToList() : result.OrderByDescending(d => d.location).ToList())!,
                    "downtime_reason" => (sortOrderAsc ? result.OrderBy(d => d.downtime_reason).ToList() : result.OrderByDescending(d => d.downtime_reason).ToList())!,
                    "created_at_formatted" => (sortOrderAsc ? result.OrderBy(d => d.created_at).ToList() : result.OrderByDescending(d => d.created_at).ToList())!,
                    _ => (result.OrderBy(d => d.id).ToList())!,
                };

                //paging & sorting
                result = param.paging.getAllData == true ? result.ToList() : result.Skip(param.paging.start).Take(param.paging.length).ToList();

                // draw is returned as received. The two counts let the client show the filtered
                // size against the full scoped size.
                var obj = new
                {
                    draw = param.paging.draw,
                    recordsTotal,
                    recordsFiltered,
                    data = result
                };

                return Ok(obj);
            }
            catch (Exception Ex)
            {
                // Failures become a 400 with only the exception message.
                return BadRequest(Ex.Message);
            }
        }
    }
}
