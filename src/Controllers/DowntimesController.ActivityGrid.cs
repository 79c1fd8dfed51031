/*
 * Serves a paged, searchable, sortable grid of DT_DOWNTIME rows for one downtime_id, and lists
 * every DOWNTIME record. GetData builds one query in a fixed order (match the downtime, apply
 * optional search text, order, then page) and replies with an echoed draw value, total and
 * filtered counts, and the page of rows.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using SignalBroker.Models;
using SignalBroker.ViewModels;

#endregion

namespace SignalBroker.Controllers;

public partial class DowntimesController : ControllerBase
{
    [HttpPost("Data")]
    public async Task<ActionResult> GetData(string downtime_id, DataTablePagingViewModel request)
    {
        if (request == null)
        {
            return BadRequest("Filter should not be empty");
        }

        var query = _context.DT_DOWNTIMEs.Where(m => m.downtime_id == downtime_id);

        // The search is skipped when the text is empty, whitespace or the literal "null".
        // Otherwise a row matches if any of four fields contains the text, ignoring case, with
        // created_at matched through its string form.
        if (!string.IsNullOrEmpty(request.searchValue) && !string.IsNullOrWhiteSpace(request.searchValue) && request.searchValue != "null"
        )
            query = query.Where(d =>
                d.created_at != null && d.created_at.ToString().ToLower().Contains(request.searchValue.ToLower())
                || (d.status != null && d.status.ToLower().Contains(request.searchValue.ToLower()))
                || (d.pic != null && d.pic.ToLower().Contains(request.searchValue.ToLower()))
                || (d.remark != null && d.remark.ToLower().Contains(request.searchValue.ToLower()))
            );

        // Any sortDirection other than exactly "asc" sorts descending, so "ASC" gives descending.
        // An unknown or null column falls back to id ascending, so paging always works on an
        // ordered query.
        switch (request.sortColumn)
        {
            case "created_at":
                query = request.sortDirection == "asc"
                ? query.OrderBy(d => d.created_at)
                    : query.OrderByDescending(d => d.created_at);
                break;

            case "status":
                query = request.sortDirection == "asc"
                    ? query.OrderBy(d => d.status)
                    : query.OrderByDescending(d => d.status);
                break;

            case "pic":
                query = request.sortDirection == "asc"
                    ? query.OrderBy(d => d.pic)
                    : query.OrderByDescending(d => d.pic);
                break;

            case "remark":
                query = request.sortDirection == "asc"
                    ? query.OrderBy(d => d.remark)
                    : query.OrderByDescending(d => d.remark);
                break;

            default:
                query = query.OrderBy(d => d.id);
                break;
        }

        // This count is taken of every row of the downtime, before the search filter and paging;
        // the search's count is taken below.
        int rowCount = await _context.DT_DOWNTIMEs.CountAsync(m => m.downtime_id == downtime_id);

        // Paging comes after ordering. For example, start 20 and length 10 return the 21st to 30th
        // rows of the searched ordering.
        var ready = query
            .Skip(request.start)
            .Take(request.length);

        List<DT_DOWNTIME> result = await ready.ToListAsync();

        // The unpaged query is counted, so this is the number of search matches across all pages.
        var filteredRowCount = await query.CountAsync();

        var obj = new
        {
            draw = request.draw,
            recordsTotal = rowCount,
            recordsFiltered = filteredRowCount,
            data = result
        };
        return Ok(obj);
    }

    [HttpGet]
    public async Task<ActionResult<IEnumerable<DOWNTIME>>> GetDOWNTIMEs()
    {
        // Returns 404 when the DOWNTIMEs set is null, instead of querying it.
        if (_context.DOWNTIMEs == null)
        {
            return NotFound();
        }

        return await _context.DOWNTIMEs.ToListAsync();
    }
}
