/*
 * Serves two paged report endpoints over kiosk data, each answering a table request with counts
 * and one page of rows. Both follow the same path: run one fixed SQL query, load every row into
 * memory, then apply a free-text search, sort by a named column and cut out the requested page in
 * memory, not in the database. The response always echoes the caller's draw value, with
 * recordsTotal counted before the search and recordsFiltered after it. Any exception along the way
 * becomes a 400 carrying only the exception message.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using SignalBroker.Models;
using SignalBroker.ViewModels;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace SignalBroker.Controllers
{
    public partial class ReportsController : ControllerBase
    {
        /// <summary>
        /// Returns paper refill records. The inner joins keep only paper rows that have both a
        /// matching kiosk and a matching creating user, and the user's name comes back as pic.
        /// </summary>
        [HttpGet("RptAddPaperDataPaging")]
        public async Task<IActionResult> RptAddPaperDataPaging([FromQuery] DataTablePagingViewModel param)
        {
            try
            {
                if (param == null) return BadRequest("Param should not be empty");

                // The query has no interpolated values, so it is sent as written. The date is
                // formatted in SQL so the search below can match the text as shown, such as "05
                // Mar".
                var reportAdddPaper = await _context.V_CHANGE_PAPERs.FromSql($"select p.id, TO_CHAR(p.created_at, 'DD Mon YYYY HH24:MI:SS') AS created_at_formatted, k.kd_kiosk,k.client_id,k.province,k.location,k.address,p.created_at ,p.gramation,p.remaining_paper,p.amount_added,p.start_kd_blangko,p.end_kd_blangko,u.username as pic from paper p inner join kiosk k on k.kd_kiosk =p.kd_kiosk inner join users u on p.created_by = u.user_id order by p.id").ToListAsync();

                ///Filtering...
                var data = reportAdddPaper;
                // Counted before any search, so this is the whole result of the query.
                var recordsTotal = data.Count();
                // The literal text "null" is treated like an empty search. The search ignores case
                // because both sides are lowercased. Numbers are matched as their text, so a
                // search of 80 also matches 180 or 800.
                if (!string.IsNullOrEmpty(param.searchValue) && param.searchValue != "null")
                {
                    var search = param.searchValue.ToLower();
                    // The refill codes are null on single refills and then simply don't match. Any
                    // other field here that is null in a row throws inside ToLower; the catch below
                    // then turns that into a 400 response with the exception message.
                    data = data.Where(d =>
                    d.kd_kiosk.ToLower().Contains(search) ||
                    d.created_at_formatted.ToLower().Contains(search) ||
                    d.client_id.ToLower().Contains(search) ||
                    d.province.ToLower().Contains(search) ||
                    d.location.ToLower().Contains(search) ||
                    d.address.ToLower().Contains(search) ||
                    d.gramation.ToString().Contains(search) ||
                    d.remaining_paper.ToString().Contains(search) ||
                    d.amount_added.ToString().Contains(search) ||
                    (d.start_kd_blangko ?? "").ToLower().Contains(search) ||
                    (d.end_kd_blangko ?? "").ToLower().Contains(search) ||
                    d.pic.ToLower().Contains(search)).ToList();
                }
                // Where keeps the query's order, so with no sort column the rows stay ordered by
                // paper id.
                var recordsFiltered = data.Count();
                //sorting
                if (!string.IsNullOrEmpty(param.sortColumn))
                {
                    // A sort column needs a sort direction, because a null direction throws here
                    // and ends as a 400. Any value other than asc, in any case, sorts descending.
                    bool isOrderBy = param.sortDirection.ToLower() == "asc";
                    switch (param.sortColumn)
                    {
                        case "kd_kiosk":
                            data = isOrderBy ? data.OrderBy(d => d.kd_kiosk).ToList() : data.OrderByDescending(d => d.kd_kiosk).ToList();
                            break;
                        case "province":
                            data = isOrderBy ? data.OrderBy(d => d.province).ToList() : data.OrderByDescending(d => d.province).ToList();
                            break;
                        case "location":
                            data = isOrderBy ? data.OrderBy(d => d.location).ToList() : data.OrderByDescending(d => d.location).ToList();
                            break;
                        case "address":
                            data = isOrderBy ? data.OrderBy(d => d.address).ToList() : data.OrderByDescending(d => d.address).ToList();
                            break;
                        // This sorts on the timestamp behind the formatted text, so "15 Dec 2024"
                        // comes before "02 Jan 2025".
                        case "created_at_formatted":
                            data = isOrderBy ? data.OrderBy(d => d.created_at).ToList() : data.OrderByDescending(d => d.created_at).ToList();
                            break;
                        case "amount_added":
                            data = isOrderBy ? data.OrderBy(d => d.amount_added).ToList() : data.OrderByDescending(d => d.amount_added).ToList();
                            break;
                        case "pic":
                            data = isOrderBy ? data.OrderBy(d => d.pic).ToList() : data.OrderByDescending(d => d.pic).ToList();
                            break;
                        case "remaining_paper":
                            data = isOrderBy ? data.OrderBy(d => d.remaining_paper).ToList() : data.OrderByDescending(d => d.remaining_paper).ToList();
                            break;
                        default:
                            // An unknown name, such as gramation or client_id, sorts ascending by
                            // id whatever the direction.
                            data = data.OrderBy(d => d.id).ToList();
                            break;
                    }
                }
                //paging
                var temp = param.getAllData == true ? data.ToList() : data.Skip(param.start).Take(param.length).ToList();
                // The page in temp holds every filtered row when getAllData is true. Otherwise
                // Skip and Take cut it, so start 20 and length 10 give rows 21 to 30, and a start
                // past the end or a negative length gives an empty page.
                var TempData = new
                {
                    draw = param.draw,
                    recordsTotal = recordsTotal,
                    recordsFiltered = recordsFiltered,
                    data = temp
                };
                return Ok(TempData);
            }
            catch (Exception e)
            {
                return BadRequest(e.Message);
            }
        }
        
        /// <summary>
        /// Returns one row per kiosk with its printer's paper count, toner levels and serial
        /// numbers. The left join keeps kiosks with no printer, with their printer columns empty.
        /// It also repeats a kiosk that has several printer rows, and each copy carries the same
        /// kiosk id.
        /// </summary>
        [HttpGet("RptSisaTonerDataPaging")]
        public async Task<IActionResult> RptSisaTonerDataPaging([FromQuery] DataTablePagingViewModel param)
        {
            try
            {
                if (param == null) return BadRequest("Param should not be empty");

                // Rows arrive ordered by kiosk id, and the search keeps that order when no sort
                // column is given.
                var printers = await _context.V_PRINTERs.FromSql($"select k.id, k.kd_kiosk,k.client_id,k.province,k.location,k.address,p.papers_qty,p.sn_black ,p.toner_black ,p.sn_cyan ,p.toner_cyan ,p.sn_magenta ,p.toner_magenta ,p.sn_yellow ,p.toner_yellow  from kiosk k left join printer p on k.kd_kiosk =p.kd_kiosk order by k.id").ToListAsync();

                ///Filtering...
                var data = printers;
                var recordsTotal = data.Count();
                // Only the five kiosk text fields are searched, so toner levels, serial numbers
                // and paper counts never match. A null in one of these fields can throw inside
                // ToLower and turn the request into a 400.
                if (!string.IsNullOrEmpty(param.searchValue) && param.searchValue != "null")
                {
                    var search = param.searchValue.ToLower();
                    data = data.Where(d =>
                    d.kd_kiosk.ToLower().Contains(search) ||
                    d.client_id.ToLower().Contains(search) ||
                    d.province.ToLower().Contains(search) ||
                    d.location.ToLower().Contains(search) ||
                    d.address.ToLower().Contains(search)).ToList();
                }
                var recordsFiltered = data.Count();
                //sorting
                if (!string.IsNullOrEmpty(param.sortColumn))
                {
                    // As in the paper report, a null direction throws and ends as a 400, and
                    // anything but asc sorts descending.
                    bool isOrderBy = param.sortDirection.ToLower() == "asc";
                    // Besides the kiosk fields, only the four toner levels can be sorted.
                    // papers_qty, the serial numbers and any other name fall to ascending id
                    // order.
                    switch (param.sortColumn)
                    {
                        case "kd_kiosk":
                            data = isOrderBy ? data.OrderBy(d => d.kd_kiosk).ToList() : data.OrderByDescending(d => d.kd_kiosk).ToList();
                            break;
                        case "province":
                            data = isOrderBy ? data.OrderBy(d => d.province).ToList() : data.OrderByDescending(d => d.province).ToList();
                            break;
                        case "location":
                            data = isOrderBy ? data.OrderBy(d => d.location).ToList() : data.OrderByDescending(d => d.location).ToList();
                            break;
                        case "address":
                            data = isOrderBy ? data.OrderBy(d => d.address).ToList() : data.OrderByDescending(d => d.address).ToList();
                            break;
                        case "toner_cyan":
                            data = isOrderBy ? data.OrderBy(d => d.toner_cyan).ToList() : data.OrderByDescending(d => d.toner_cyan).ToList();
                            break;
                        case "toner_magenta":
                            data = isOrderBy ? data.OrderBy(d => d.toner_magenta).ToList() : data.OrderByDescending(d => d.toner_magenta).ToList();
                            break;
                        case "toner_yellow":
                            data = isOrderBy ? data.OrderBy(d => d.toner_yellow).ToList() : data.OrderByDescending(d => d.toner_yellow).ToList();
                            break;
                        case "toner_black":
                            data = isOrderBy ? data.OrderBy(d => d.toner_black).ToList() : data.OrderByDescending(d => d.toner_black).ToList();
                            break;
                        default:
                            data = data.OrderBy(d => d.id).ToList();
                            break;
                    }
                }
                //paging
                var temp = param.getAllData == true ? data.ToList() : data.Skip(param.start).Take(param.length).ToList();
                // The response has the same shape as the paper report. The page follows the same
                // getAllData, start and length rules.
                var TempData = new
                {
                    draw = param.draw,
                    recordsTotal = recordsTotal,
                    recordsFiltered = recordsFiltered,
                    data = temp
                };
                return Ok(TempData);
            }
            catch (Exception e)
            {
                return BadRequest(e.Message);
            }
        }
    }
}
