/*
 * Answers a paged, searchable, sortable table request for closed downtimes, each joined to its
 * kiosk's location. The caller's user row is found from the "user_id" claim. Non-engineers see
 * every closed downtime; engineers see only those on kiosks in their access group. The query stays
 * in the database through the date-range and kiosk filters, then is loaded into memory, where text
 * search, sorting and paging run. The response echoes draw and reports totalCount (role scope
 * only) and count (after filters and search).
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using SignalBroker.ViewModels;
using SignalBroker.Models;
using Microsoft.EntityFrameworkCore;
using System.Net.NetworkInformation;
using Microsoft.AspNetCore.Routing;
using Microsoft.AspNetCore.Authorization;
using System.Security.Claims;

namespace SignalBroker.Controllers
{
    public partial class DowntimesController : ControllerBase
    {
        [Route("GetData")]
        [HttpPost]
        public async Task<ActionResult> GetData(ReportPagingViewModel param)
        {
            try
            {
                // A missing body gets a 400 with a fixed message before any query runs.
                if (param == null) return BadRequest("Param should not be empty");

                var user = await _context.USERs.Where(m => m.user_id == User.FindFirstValue("user_id")).FirstOrDefaultAsync();
                IQueryable<DowntimeViewModel> data;
                // The check ignores case. A caller with no matching user row or no role also lands
                // in this branch, because the null-propagated value never equals "engineer".
                if (user?.role?.ToLower() != "engineer")
                {
                    // The inner join leaves out downtimes whose kd_kiosk has no kiosk row, and
                    // location comes from the kiosk. The status test lowercases, so "Closed" and
                    // "CLOSED" both match.
                    data = (from x in _context.DOWNTIMEs
                            join k in _context.KIOSKs on x.kd_kiosk equals k.kd_kiosk
                            where x.status.ToLower() == "closed"
                            select new DowntimeViewModel
                            {
                                id = x.id,
                                created_at = x.created_at,
                                system_impacted = x.system_impacted,
                                downtime_id = x.downtime_id,
                                status = x.status,
                                kd_kiosk = x.kd_kiosk,
                                downtime_reason = x.downtime_reason,
                                location = k.location,
                                created_at_formatted = x.created_at != null ? x.created_at.Value.ToString("dd MMM yyyy HH:mm:ss") : null
                            });
                }
                else
                {
                    var userId = user?.user_id;

                    // Engineer rows pass only when their kiosk code is among this user's
                    // ACCESS_GROUP_KIOSKs codes, composed as a subquery inside the same database
                    // query.
                    data = from x in _context.DOWNTIMEs
                           join k in _context.KIOSKs on x.kd_kiosk equals k.kd_kiosk
                           where x.status.ToLower() == "closed" && (from acg in _context.ACCESS_GROUP_KIOSKs
                                                                    where acg.user_id == userId
                                                                    select acg.kd_kiosk).Contains(x.kd_kiosk)
                           select new DowntimeViewModel
                           {
                               id = x.id,
                               created_at = x.created_at,
                               system_impacted = x.system_impacted,
                               downtime_id = x.downtime_id,
                               status = x.status,
                               kd_kiosk = x.kd_kiosk,
                               downtime_reason = x.downtime_reason,
                               location = k.location,
                               created_at_formatted = x.created_at != null ? x.created_at.Value.ToString("dd MMM yyyy HH:mm:ss") : null
                           };
                }

                // Runs its own COUNT query after the role scope but before the date, kiosk and
                // search filters. The filters below are added on top of the same unexecuted query.
                var totalCount = data.Count();

                if (data != null && param.start_date != null && param.end_date != null)
                {
                    // Moves the end to the last second of its day so the whole end date is
                    // included: an end_date at 09:30 becomes 23:59:59 of that day. start_date
                    // keeps its time part.
                    var endDates = param.end_date.Value.Date.AddDays(1).AddSeconds(-1);
                    data = data.Where(x => x.created_at != null && x.created_at.Value >= param.start_date && x.created_at.Value <= endDates);
                }

                // Exact kiosk code match, skipped when kd_kiosk is null or empty.
                if (!string.IsNullOrEmpty(param.kd_kiosk))
                {
                    data = data.Where(x => x.kd_kiosk == param.kd_kiosk);
                }

                // Rows are materialized here; search, sort and paging below run in memory over the
                // loaded rows.
                var dataList = data.ToList();

                // Empty, whitespace-only and the literal text "null" all mean no search.
                if (!string.IsNullOrEmpty(param.paging.searchValue)
                    && !string.IsNullOrWhiteSpace(param.paging.searchValue)
                    && param.paging.searchValue != "null")
                {
                    string searchValue = param.paging.searchValue.ToLower();

                    // Case-insensitive substring match across fields. created_at is tried both in
                    // its default ToString form and in the fixed created_at_formatted pattern, so
                    // either spelling can hit. Location is not searched here.
                    dataList = dataList.Where(d =>
                        d.downtime_id?.ToLower().Contains(searchValue) == true ||
                        d.created_at.ToString().ToLower().Contains(searchValue) ||
                        d.kd_kiosk.ToLower().Contains(searchValue) ||
                        d.downtime_reason?.ToLower().Contains(searchValue) == true ||
                        d.system_impacted?.ToLower().Contains(searchValue) == true ||
                        d.status.ToLower().Contains(searchValue) ||
                        d.created_at_formatted?.ToLower().Contains(searchValue) == true
                    ).ToList();
                }

                // Counted after search but before paging, so it covers the rows on all pages
                // together.
                var count = dataList.Count();

                // Anything other than "asc", in any casing, sorts descending.
                bool orderIsAscendingOrder = param.paging.sortDirection.ToLower() == "asc";
                switch (param.paging.sortColumn)
                {
                    case "kd_kiosk":
                        dataList = orderIsAscendingOrder ? dataList.OrderBy(d => d.kd_kiosk).ToList()
                        : dataList.OrderByDescending(d => d.kd_kiosk).ToList();
                        break;
                    case "location":
                        dataList = orderIsAscendingOrder ? dataList.OrderBy(d => d.location).ToList()
                        : dataList.OrderByDescending(d => d.location).ToList();
                        break;
                    case "downtime_reason":
                        dataList = orderIsAscendingOrder ? dataList.OrderBy(d => d.downtime_reason).ToList()
                        : dataList.OrderByDescending(d => d.downtime_reason).ToList();
                        break;
                    case "system_impacted":
                        dataList = orderIsAscendingOrder ? dataList.OrderBy(d => d.system_impacted).ToList()
                        : dataList.OrderByDescending(d => d.system_impacted).ToList();
                        break;
                    case "downtime_id":
                        dataList = orderIsAscendingOrder ? dataList.OrderBy(d => d.downtime_id).ToList()
                        : dataList.OrderByDescending(d => d.downtime_id).ToList();
                        break;
                    case "created_at":
                        dataList = orderIsAscendingOrder ? dataList.OrderBy(d => d.created_at).ToList()
                        : dataList.OrderByDescending(d => d.created_at).ToList();
                        break;
                    case "status":
                        dataList = orderIsAscendingOrder ? dataList.OrderBy(d => d.status).ToList()
                        : dataList.OrderByDescending(d => d.status).ToList();
                        break;
                    case "created_at_formatted":
                        // Sorts by the underlying timestamp so the order is chronological. Sorting
                        // the text would put day "01" of a later month ahead of day "02" of an
                        // earlier one.
                        dataList = orderIsAscendingOrder ? dataList.OrderBy(d => d.created_at).ToList()
                        : dataList.OrderByDescending(d => d.created_at).ToList();
                        break;
                    default:
                        // An unknown or missing sort column falls back to id ascending and ignores
                        // the direction.
                        dataList = dataList.OrderBy(d => d.id).ToList();
                        break;
                }

                // getAllData returns every filtered row. Otherwise start is the number of rows
                // skipped and length the page size: start 20 with length 10 yields rows 21 through
                // 30.
                var pagedRecords = param.paging.getAllData == true
                ? dataList.ToList()
                : dataList.Skip(param.paging.start).Take(param.paging.length).ToList();

                var model = new
                {
                    draw = param.paging.draw,
                    totalCount = totalCount,
                    count = count,
                    data = pagedRecords,
                };

                return Ok(model);
            }
            catch(Exception e)
            {
                // Any exception becomes a 400 carrying only its message.
                return BadRequest(e.Message);
            }
        }
    }
}
