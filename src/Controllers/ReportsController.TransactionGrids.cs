/*
 * Serves three report endpoints that feed paged grids: a per-kiosk summary of print and
 * verification counts, and detail lists of print records and verification records. Each endpoint
 * loads rows with raw SQL limited by a date range, then searches, sorts and pages the loaded list
 * in memory. The summary reads a JSON body and leaves a missing date bound open, while the two
 * detail endpoints read query parameters and cap both dates at today. Every response carries draw,
 * a count before searching, a count after searching, and the rows of the requested page, all drawn
 * through the controller's shared _context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using SignalBroker.Models;
using SignalBroker.ViewModels;

namespace SignalBroker.Controllers;

public partial class ReportsController : ControllerBase
{
    [HttpPost("ListTransactionGetDataPaging")]
    public async Task<IActionResult> ListTransactionGetDataPaging([FromBody] ReportPagingViewModel param)
    {
        // A body that cannot be bound arrives as null, so the method stops here before it reads
        // param.paging or the dates.
        if (param == null)
        {
            return BadRequest("Invalid request."); // Handle null case
        }

        List<V_LIST_TRANSACTION> transactions;
        // The date filter is skipped only when both bounds are missing; if just one is given, the
        // else branch still runs and opens the other side.
        if (!param.start_date.HasValue && !param.end_date.HasValue)
        {
            // Counts prints per kiosk as distinct (kd_kiosk, no_blangko, no_certificate) groups
            // among rows not marked deleted, and counts verification rows per kiosk. Left joins
            // with coalesce keep kiosks that have no activity, with 0 counts. total is the sum of
            // the two counts, and bulan and tahun come back as empty strings so every column of
            // V_LIST_TRANSACTION is filled.
            transactions = await _context.V_LIST_TRANSACTIONs.FromSql($"select k.id,k.kd_kiosk,k.client_id,k.province,k.location,k.address,coalesce(c.cetak,0) as cetak, coalesce(v.verif,0) as verif,\r\ncoalesce(c.cetak,0) + coalesce(v.verif,0) as total, '' as bulan, '' as tahun from kiosk k\r\nleft join(\r\nselect p.kd_kiosk,count(p.kd_kiosk) cetak from(\r\nselect kd_kiosk, no_blangko,no_certificate from print where is_deleted=false \r\ngroup by kd_kiosk, no_blangko,no_certificate\r\n)p inner join kiosk k on p.kd_kiosk = k.kd_kiosk group by p.kd_kiosk\r\n)c on k.kd_kiosk=c.kd_kiosk\r\nleft join (select kd_kiosk, count(kd_kiosk) verif from verifications  group by kd_kiosk)v on k.kd_kiosk = v.kd_kiosk order by c.cetak desc")
                .OrderByDescending(m => m.cetak)
                .ToListAsync();
        }
        else
        {
            string start_date = (param.start_date ?? DateTime.MinValue).ToString("yyyy-MM-dd");
            string end_date = (param.end_date ?? DateTime.MaxValue).ToString("yyyy-MM-dd");

            // The print and verification counts both use the same inclusive yyyy-MM-dd text range;
            // a missing bound leaves that side open (0001-01-01 or 9999-12-31).
            // EF Core turns the interpolated dates into query parameters.
            transactions = await _context.V_LIST_TRANSACTIONs.FromSql($"select k.id,k.kd_kiosk,k.client_id,k.province,k.location,k.address,coalesce(c.cetak,0) as cetak, coalesce(v.verif,0) as verif,\r\ncoalesce(c.cetak,0) + coalesce(v.verif,0) as total, '' as bulan, '' as tahun from kiosk k\r\nleft join(\r\nselect p.kd_kiosk,count(p.kd_kiosk) cetak from(\r\nselect kd_kiosk, no_blangko,no_certificate from print where is_deleted=false and to_char(created_at, 'YYYY-mm-dd')>={start_date} and to_char(created_at, 'YYYY-mm-dd')<={end_date}\r\ngroup by kd_kiosk, no_blangko,no_certificate\r\n)p inner join kiosk k on p.kd_kiosk = k.kd_kiosk group by p.kd_kiosk\r\n)c on k.kd_kiosk=c.kd_kiosk\r\nleft join (select kd_kiosk, count(kd_kiosk) verif from verifications where to_char(created_at, 'YYYY-mm-dd')>={start_date} and to_char(created_at, 'YYYY-mm-dd')<={end_date} group by kd_kiosk)v on k.kd_kiosk = v.kd_kiosk \r\norder by c.cetak desc")
                .OrderByDescending(m => m.cetak).ToListAsync();

        }

        // recordsTotal is fixed here, before the search filter, so it always reflects every kiosk
        // the SQL returned.
        var recordsTotal = transactions.Count();
        var recordsFiltered = transactions.Count();

        // The literal text "null" is treated the same as an empty search, so such a value filters
        // nothing.
        if (!string.IsNullOrEmpty(param.paging.searchValue) && param.paging.searchValue != "null")
        {
            // The search term is lowercased once. Each field is lowercased in the filter, which
            // makes the match case-insensitive.
            string search = param.paging.searchValue.ToLower();
            // Numbers are matched as text, so searching "1" also keeps a kiosk whose cetak is 10
            // or whose total is 21.
            transactions = transactions.OrderByDescending(x => x.cetak).ThenByDescending(x => x.verif)
                .Where(x => (x.kd_kiosk ?? "").ToLower().Contains(search) ||
                (x.address ?? "").ToLower().Contains(search) || (x.cetak.ToString()).ToLower().Contains(search)
                || (x.verif.ToString()).ToLower().Contains(search) || (x.total.ToString()).ToLower().Contains(search) || (x.location ?? "").ToLower().Contains(search)).ToList();
        }

        // recordsFiltered is recomputed after the search; with no search term it equals
        // recordsTotal.
        recordsFiltered = transactions.Count();

        // sortDirection must be set. Any value other than "asc" in any letter case sorts in
        // descending order.
        bool isAscending = param.paging.sortDirection.ToLower() == "asc";

        // sortColumn must match a field name exactly; any other value, or none, falls back to
        // cetak descending with verif descending as the tie-breaker.
        transactions = param.paging.sortColumn switch
        {
            "kd_kiosk" => (isAscending ? transactions.OrderBy(d => d.kd_kiosk) : transactions.OrderByDescending(d => d.kd_kiosk)).ToList(),
            "address" => (isAscending ? transactions.OrderBy(d => d.address) : transactions.OrderByDescending(d => d.address)).ToList(),
            "cetak" => (isAscending ? transactions.OrderBy(d => d.cetak) : transactions.OrderByDescending(d => d.cetak)).ToList(),
            "verif" => (isAscending ? transactions.OrderBy(d => d.verif) : transactions.OrderByDescending(d => d.verif)).ToList(),
            "total" => (isAscending ? transactions.OrderBy(d => d.total) : transactions.OrderByDescending(d => d.total)).ToList(),
            "location" => (isAscending ? transactions.OrderBy(d => d.location) : transactions.OrderByDescending(d => d.location)).ToList(),
            _ => transactions.OrderByDescending(d => d.cetak).ThenByDescending(x => x.verif).ToList(),
        };

        // With getAllData the whole sorted list is returned. Otherwise start is the zero-based
        // offset, so start 20 with length 10 returns rows 21 to 30, and a start beyond the end
        // gives an empty page.
        transactions = param.paging.getAllData == true ? [.. transactions] : [.. transactions.Skip(param.paging.start).Take(param.paging.length)];


        // draw is echoed unchanged so the caller can pair this reply with its request. The two
        // counts describe the full result, not just the page.
        var response = new
        {
            draw = param.paging.draw,
            recordsTotal,
            recordsFiltered,
            data = transactions
        };

        return Ok(response);
    }

    [HttpGet("DetailCetakGetDataPaging")]
    public async Task<IActionResult> DetailCetakGetDataPaging([FromQuery] DataTableTransPagingVM param)
    {
        DateTime dtNow;
        DateTime dt = DateTime.Now;
        // Caps the start date at today's date. With today as the 10th, a start of the 15th becomes
        // the 10th, while a start of the 3rd is kept. The cap compares against midnight of today,
        // obtained by formatting and parsing the current time.
        dtNow = param.start_date <= Convert.ToDateTime(dt.ToString("yyyy-MM-dd")) ? param.start_date : Convert.ToDateTime(dt.ToString("yyyy-MM-dd"));
        string start_date = dtNow.ToString("yyyy-MM-dd");
        // The end date gets the same cap, so a range reaching into the future stops at today.
        dtNow = param.end_date <= Convert.ToDateTime(dt.ToString("yyyy-MM-dd")) ? param.end_date : Convert.ToDateTime(dt.ToString("yyyy-MM-dd"));
        string end_date = dtNow.ToString("yyyy-MM-dd");
        List<V_PRINT> vprint;
        if (start_date == null || end_date == null)
        {
            vprint = _context.V_PRINTs.ToList();

        }
        else
        {
            // The bounds become query parameters and are compared as yyyy-MM-dd text against
            // created_at, so both ends are inclusive whole days.
            vprint = _context.V_PRINTs.FromSql($"select * from v_print where to_char(created_at, 'YYYY-mm-dd')>={start_date} and to_char(created_at, 'YYYY-mm-dd') <={end_date}")
           .ToList();
        }
        // This kiosk filter runs before recordsTotal is counted, so the total covers only that
        // kiosk. The row's code is lowercased and must equal kdkiosk exactly.
        if (!string.IsNullOrEmpty(param.kdkiosk)) { vprint = vprint.Where(x => (x.kd_kiosk ?? "").ToLower().Equals(param.kdkiosk)).ToList(); };
        var recordsTotal = vprint.Count;

        // As in the summary, an empty search or the text "null" leaves the list unchanged.
        if(!String.IsNullOrEmpty(param.paging.searchValue) && param.paging.searchValue != "null")
        {
            // The search matches substrings in the text fields and in created_at's default string
            // form, ignoring case. A missing text field counts as an empty string and matches
            // nothing.
            vprint = vprint.Where(x => (x.kd_kiosk??"").ToLower().Contains(param.paging.searchValue.ToLower())||
            (x.req_number??"").ToLower().Contains(param.paging.searchValue.ToLower()) || (x.no_blangko??"").ToLower().Contains(param.paging.searchValue.ToLower())
            || (x.no_certificate??"").ToLower().Contains(param.paging.searchValue.ToLower()) || (x.subject_dn ?? "").ToLower().Contains(param.paging.searchValue.ToLower()) || (x.role ?? "").ToLower().Contains(param.paging.searchValue.ToLower()) || (x.email ?? "").ToLower().Contains(param.paging.searchValue.ToLower()) || (x.created_at.ToString() ?? "").ToLower().Contains(param.paging.searchValue.ToLower())).ToList();
        }

        var recordsFiltered = vprint.Count;
        // As above, only "asc" in any letter case sorts ascending; sortDirection must not be null.
        var isAscending = param.paging.sortDirection.ToLower() == "asc";

        // Unknown or empty sort columns fall back to newest created_at first.
        switch (param.paging.sortColumn)
        {
            case "kd_kiosk":
                vprint = isAscending ? vprint.OrderBy(d => d.kd_kiosk).ToList() : vprint.OrderByDescending(d => d.kd_kiosk).ToList();
                break;
            case "req_number":
                vprint = isAscending ? vprint.OrderBy(d => d.req_number).ToList() : vprint.OrderByDescending(d => d.req_number).ToList();
                break;
            case "no_blangko":
                vprint = isAscending ? vprint.OrderBy(d => d.no_blangko).ToList() : vprint.OrderByDescending(d => d.no_blangko).ToList();
                break;
            case "no_certificate":
                vprint = isAscending ? vprint.OrderBy(d => d.no_certificate).ToList() : vprint.OrderByDescending(d => d.no_certificate).ToList();
                break;
            case "subject_dn":
                vprint = isAscending ? vprint.OrderBy(d => d.subject_dn).ToList() : vprint.OrderByDescending(d => d.subject_dn).ToList();
                break;
            case "role":
                vprint = isAscending ? vprint.OrderBy(d => d.role).ToList() : vprint.OrderByDescending(d => d.role).ToList();
                break;
            case "email":
                vprint = isAscending ? vprint.OrderBy(d => d.email).ToList() : vprint.OrderByDescending(d => d.email).ToList();
                break;
            case "created_at":
                vprint = isAscending ? vprint.OrderBy(d => d.created_at).ToList() : vprint.OrderByDescending(d => d.created_at).ToList();
                break;
            default:
                vprint = vprint.OrderByDescending(d => d.created_at).ToList();
                break;
        }

        // Paging works as in the summary; with getAllData the list is returned without Skip and
        // Take.
        vprint = param.paging.getAllData==true? vprint.ToList() :vprint.Skip(param.paging.start).Take(param.paging.length).ToList();


        // Same response shape as the summary: draw, the count before searching, the count after
        // searching, and one page of V_PRINT rows.
        var model = new
        {
            draw = param.paging.draw, 
            recordsTotal,
            recordsFiltered,
            data = vprint
        };

        return Ok(model);
    }

    [HttpGet("DetailVerifGetDataPaging")]
    public async Task<IActionResult> DetailVerifGetDataPaging([FromQuery] DataTableTransPagingVM param)
    {

        DateTime dtNow;
        DateTime dt = DateTime.Now;
        // Caps the start date at today, exactly as the print detail endpoint does.
        dtNow = param.start_date <= Convert.ToDateTime(dt.ToString("yyyy-MM-dd")) ? param.start_date : Convert.ToDateTime(dt.ToString("yyyy-MM-dd"));
        string start_date = dtNow.ToString("yyyy-MM-dd");
        // Caps the end date at today in the same way.
        dtNow = param.end_date <= Convert.ToDateTime(dt.ToString("yyyy-MM-dd")) ? param.end_date : Convert.ToDateTime(dt.ToString("yyyy-MM-dd"));
        string end_date = dtNow.ToString("yyyy-MM-dd");
        List<V_VERIF> vverif;
        if (start_date == null || end_date == null)
        {
            vverif = _context.V_VERIFs.ToList();

        }
        else
        {
            // Reads v_verif with the same inclusive whole-day text comparison on created_at,
            // passing both bounds as parameters.
            vverif = _context.V_VERIFs.FromSql($"select * from v_verif where to_char(created_at, 'YYYY-mm-dd')>={start_date} and to_char(created_at, 'YYYY-mm-dd') <={end_date}")
           .ToList();
        }
        // The kiosk filter is applied before recordsTotal, and the row's lowercased code must
        // equal kdkiosk exactly.
        if (!string.IsNullOrEmpty(param.kdkiosk)) { vverif = vverif.Where(x => (x.kd_kiosk ?? "").ToLower().Equals(param.kdkiosk)).ToList(); };
        var recordsTotal = vverif.Count;

        if (!String.IsNullOrEmpty(param.paging.searchValue) && param.paging.searchValue != "null")
        {
            // Verification rows have no blangko or certificate numbers to search. Only the kiosk
            // code, request number, subject, role, email and created_at text are matched.
            vverif = vverif.Where(x => (x.kd_kiosk ?? "").ToLower().Contains(param.paging.searchValue.ToLower()) ||
            (x.req_number ?? "").ToLower().Contains(param.paging.searchValue.ToLower()) || (x.subject_dn ?? "").ToLower().Contains(param.paging.searchValue.ToLower())
            || (x.role ?? "").ToLower().Contains(param.paging.searchValue.ToLower()) || (x.email ?? "").ToLower().Contains(param.paging.searchValue.ToLower()) || (x.created_at.ToString() ?? "").ToLower().Contains(param.paging.searchValue.ToLower())).ToList();
        }

        var recordsFiltered = vverif.Count;
        var isAscending = param.paging.sortDirection.ToLower() == "asc";

        // These sortable columns are the same as in the print detail list minus no_blangko and
        // no_certificate, with the default again newest created_at first.
        switch (param.paging.sortColumn)
        {
            case "kd_kiosk":
                vverif = isAscending ? vverif.OrderBy(d => d.kd_kiosk).ToList() : vverif.OrderByDescending(d => d.kd_kiosk).ToList();
                break;
            case "req_number":
                vverif = isAscending ? vverif.OrderBy(d => d.req_number).ToList() : vverif.OrderByDescending(d => d.req_number).ToList();
                break;
            case "subject_dn":
                vverif = isAscending ? vverif.OrderBy(d => d.subject_dn).ToList() : vverif.OrderByDescending(d => d.subject_dn).ToList();
                break;
            case "role":
                vverif = isAscending ? vverif.OrderBy(d => d.role).ToList() : vverif.OrderByDescending(d => d.role).ToList();
                break;
            case "email":
                vverif = isAscending ? vverif.OrderBy(d => d.email).ToList() : vverif.OrderByDescending(d => d.email).ToList();
                break;
            case "created_at":
                vverif = isAscending ? vverif.OrderBy(d => d.created_at).ToList() : vverif.OrderByDescending(d => d.created_at).ToList();
                break;
            default:
                vverif = vverif.OrderByDescending(d => d.created_at).ToList();
                break;
        }

        // Returns everything when getAllData is true; otherwise it takes length rows starting at
        // the zero-based offset start.
        vverif = param.paging.getAllData == true ? vverif.ToList() : vverif.Skip(param.paging.start).Take(param.paging.length).ToList();


        // Same response shape as the other two endpoints, with V_VERIF rows as data.
        var model = new
        {
            draw = param.paging.draw, 
            recordsTotal,
            recordsFiltered,
            data = vverif
        };

        return Ok(model);
    }

}
