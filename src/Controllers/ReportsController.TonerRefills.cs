/*
 * Serves a paged, searchable and sortable list of toner refill records to a table client. A raw
 * SQL join of toner, kiosk and users is loaded fully into memory. The rows are then filtered by
 * search text, ordered by the requested column and sliced to one page. The result goes back with
 * draw, total and filtered counts, and any exception becomes a 400 carrying its message.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.IdentityModel.Tokens;
using SignalBroker.Models;
using SignalBroker.ViewModels;
using System.Data;

namespace SignalBroker.Controllers
{
    public partial class ReportsController : ControllerBase
    {
        #region ReportsRefillToner
        /// <summary>
        /// GET endpoint; every query-string paging, search and sort option binds into one view
        /// model.
        /// </summary>
        [HttpGet("RptRefillTonerDataPaging")]
        public async Task<IActionResult> RptRefillTonerDataPaging([FromQuery] DataTablePagingViewModel param)
        {
            try
            {
                // A missing model is rejected with 400 before any database work.
                if (param == null)
                {
                    return BadRequest("Param should not be empty");
                }



                // The created date is also formatted as text so search can match what the client
                // shows. Ordering by id fixes the row order when no sort column is given.
                // ToListAsync pulls every joined row, so all later steps run in memory.
                var queryResult = await _context.V_REFILL_TONERs.FromSql($"select t.id,  TO_CHAR(t.created_at, 'DD Mon YYYY HH24:MI:SS') AS created_at_formatted, k.kd_kiosk,k.client_id,k.province,k.location,k.address,t.created_at ,t.color,t.serial_number_before,t.remaining_toner ,t.serial_number_toner , t.toner_percentage ,u.username as pic from toner t inner join kiosk k on k.kd_kiosk = t.kd_kiosk inner join users u on t.created_by = u.user_id order by t.id")
                                .ToListAsync();

                var query = queryResult.AsEnumerable();
                // Counted before the search so the client can report "filtered from N" totals.
                var recordsTotal = query.Count();

                // A literal "null" string is treated the same as no search text.
                if (!String.IsNullOrEmpty(param.searchValue)  && param.searchValue != "null")
                {
                    var search = param.searchValue.ToLower();
                    // Case-insensitive substring match on any of six fields. ToList runs the
                    // filter once, so the count below does not evaluate it again.
                    query = query.Where(d =>
                        d.kd_kiosk.ToLower().Contains(search) ||
                        d.location.ToLower().Contains(search) ||
                        d.province.ToLower().Contains(search) ||
                        d.pic.ToLower().Contains(search) ||
                        d.serial_number_toner.ToString().ToLower().Contains(search) ||
                        d.created_at_formatted.ToString().ToLower().Contains(search)
                    ).ToList();
                }

                // The filtered count is taken after the search and before paging.
                var recordsFiltered = query.Count();

                if (!String.IsNullOrEmpty(param.sortColumn))
                {
                    // Sorting
                    var sortAsc = param.sortDirection.ToLower() == "asc";
                    // "created_at_formatted" sorts by the real timestamp, not its text, so rows
                    // order by time rather than alphabetically by day. Unknown columns fall back
                    // to id ascending and ignore the direction.
                    query = param.sortColumn switch
                    {
                        "kd_kiosk" => sortAsc ? query.OrderBy(d => d.kd_kiosk).ToList() : query.OrderByDescending(d => d.kd_kiosk).ToList(),
                        "province" => sortAsc ? query.OrderBy(d => d.province).ToList() : query.OrderByDescending(d => d.province).ToList(),
                        "location" => sortAsc ? query.OrderBy(d => d.location).ToList() : query.OrderByDescending(d => d.location).ToList(),
                        "created_at_formatted" => sortAsc ? query.OrderBy(d => d.created_at).ToList() : query.OrderByDescending(d => d.created_at).ToList(),
                        "color" => sortAsc ? query.OrderBy(d => d.color).ToList() : query.OrderByDescending(d => d.color).ToList(),
                        "serial_number_toner" => sortAsc ? query.OrderBy(d => d.serial_number_toner).ToList() : query.OrderByDescending(d => d.serial_number_toner).ToList(),
                        "pic" => sortAsc ? query.OrderBy(d => d.pic).ToList() : query.OrderByDescending(d => d.pic).ToList(),
                        "toner_percentage" => sortAsc ? query.OrderBy(d => d.toner_percentage).ToList() : query.OrderByDescending(d => d.toner_percentage).ToList(),
                        _ => query.OrderBy(d => d.id).ToList()
                    };
                }

                // Pagination
                var transactionList = param.getAllData == true
                    ? query.ToList()
                    : query.Skip(param.start).Take(param.length).ToList();

                // With getAllData off, start 20 and length 10 return the 21st through 30th
                // filtered rows. draw is echoed so the client can match this reply to its request.
                var response = new
                {
                    param.draw,
                    recordsTotal,
                    recordsFiltered,
                    data = transactionList
                };
                return Ok(response);

            }
            catch (Exception transactionEx)
            {
                // Only the exception text is returned, as a 400.
                var message = transactionEx.Message;
                return BadRequest(message);
            }
        }
        #endregion
    }
}
