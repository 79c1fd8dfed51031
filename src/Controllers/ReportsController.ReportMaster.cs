/*
 * Returns one kiosk's verification records for a paged grid: distinct rows for the kiosk are
 * loaded, optionally cut to a date range, and then decrypted into DetailVerifTransactionViewModel
 * items. After that come a free-text search, a sort and a page slice, all done in memory. The
 * reply carries draw, recordsTotal, recordsFiltered, data and the kiosk row. recordsTotal counts
 * rows after the date filter, and recordsFiltered counts them after the search. Any exception
 * becomes a 400 reply that carries its message.
 */
using Microsoft.AspNetCore.Authorization;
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
        [HttpPost]
        [Route("get_report_master")]
        public async Task<IActionResult> get_report_master([FromBody] DataTableTransPagingVM param)
        {
            try
            {
                // A missing body gives 400 before any query runs.
                if (param == null)
                {
                    return BadRequest("Param should not be empty");
                }

                // The kiosk code is matched without regard to case. Grouping on all six selected
                // columns and projecting only the keys gives one row per distinct combination, so
                // duplicate verification rows collapse into one.
                var results = await _context.VERIFICATIONs.Where(x => x.kd_kiosk.ToUpper() == param.kd_kiosk.ToUpper())
                    .GroupBy(x => new
                {
                    x.transaction_id,
                    x.kd_kiosk,
                    x.source,
                    x.pic,
                    x.cipher_text,
                    x.created_at,
                })
                    .Select(g => new
                {
                    g.Key.transaction_id,
                    g.Key.kd_kiosk,
                    g.Key.source,
                    g.Key.pic,
                    g.Key.cipher_text,
                    g.Key.created_at,
                })
                    .ToListAsync();

                // The 404 depends only on the kiosk having rows. If the date filter below removes
                // every row, the reply is still 200 with empty data and zero counts.
                if (!results.Any())
                {
                    return NotFound("No data found.");
                }

                // The range applies only when both dates are present. A null fails the DateTime
                // pattern, so a single bound is ignored.
                if (param.start_date != default && param.end_date != default)
                {
                    if (param.start_date is DateTime startDate &&
                        param.end_date is DateTime endDate)
                    {
                        // This moves the end bound to the last second of its day, so a 14:00 end
                        // becomes 23:59:59 of that day and the whole end day is included. The
                        // start is cut to midnight of its day.
                        endDate = endDate.Date.AddDays(1).AddSeconds(-1);
                        results = [.. results.Where(x => x.created_at >= startDate.Date && x.created_at <= endDate)];
                    }
                }

                // The trimmed value is the key for every Decrypt call below, so whitespace around
                // the configured value never reaches it.
                var key = _options.HasKey.Trim();

                // decrypt_nama comes from cipher_text and decrypt_nik from source. The lambdas
                // contain no await, so each task is already finished when it is returned, and the
                // rows are decrypted one after another.
                var details = await Task.WhenAll(results.Select(async x => new DetailVerifTransactionViewModel
                {
                    kd_kiosk = x.kd_kiosk,
                    source = x.source,
                    pic = x.pic,
                    cipher_text = x.cipher_text,
                    decrypt_nama = Helper.Decrypt(x.cipher_text, key),
                    decrypt_nik = Helper.Decrypt(x.source, key),
                    created_at = x.created_at,
                    created_at_formatted = x.created_at?.ToString("dd MMM yyyy HH:mm:ss"),
                }));

                var data = details.ToArray();

                int recordsTotal = data.Length;

                // The literal text "null" counts as no search. Matching is a lowercase substring
                // test over source, pic, both decrypted fields and the formatted date, and a null
                // field simply does not match.
                if (!string.IsNullOrEmpty(param.searchValue) && param.searchValue != "null")
                {
                    string search = param.searchValue.ToLower();
                    data = [.. data.Where(x =>
                        (x.source?.ToString()?.ToLower().Contains(search) ?? false) ||
                        (x.pic?.ToString()?.ToLower().Contains(search) ?? false) ||
                        (x.decrypt_nama?.ToString()?.ToLower().Contains(search) ?? false) ||
                        (x.created_at_formatted?.ToString()?.ToLower().Contains(search) ?? false) ||
                        (x.decrypt_nik?.ToString()?.ToLower().Contains(search) ?? false)
                    )];
                }

                int recordsFliter = data.Length;

                if (!string.IsNullOrEmpty(param.sortColumn))
                {
                    // Any direction other than "asc", in any case, sorts descending.
                    bool asc = param.sortDirection.ToLower() == "asc";

                    // created_at_formatted sorts on the raw created_at, so the order is by time,
                    // not by text. An unknown column name falls back to created_at ascending.
                    data = param.sortColumn switch
                    {
                        "source" => asc ? [.. data.OrderBy(d => d.source)] : [.. data.OrderByDescending(d => d.source)],
                        "pic" => asc ? [.. data.OrderBy(d => d.pic)] : [.. data.OrderByDescending(d => d.pic)],
                        "created_at" => asc ? [.. data.OrderBy(d => d.created_at)] : [.. data.OrderByDescending(d => d.created_at)],
                        "decrypt_nama" => asc ? [.. data.OrderBy(d => d.decrypt_nama)] : [.. data.OrderByDescending(d => d.decrypt_nama)],
                        "decrypt_nik" => asc ? [.. data.OrderBy(d => d.decrypt_nik)] : [.. data.OrderByDescending(d => d.decrypt_nik)],
                        "created_at_formatted" => asc ? [.. data.OrderBy(d => d.created_at)] : [.. data.OrderByDescending(d => d.created_at)],
                        _ => [.. data.OrderBy(d => d.created_at)]
                    };
                }

                // When getAllData is true, the whole filtered set is returned. Otherwise start and
                // length pick one page, so start 20 with length 10 returns items 21 to 30.
                var filteredData = param.getAllData == true
                    ? data.ToList() // Get all data
                    : data.Skip(param.start).Take(param.length).ToList(); // Apply pagination

                // This lookup compares kd_kiosk exactly, unlike the case-insensitive match above,
                // and yields null when nothing matches.
                var kiosk = await _context.KIOSKs.FirstOrDefaultAsync(x => x.kd_kiosk == param.kd_kiosk);

                var result = new
                {
                    param.draw,
                    recordsTotal = recordsTotal,
                    recordsFiltered = recordsFliter,
                    data = filteredData,
                    kiosk = kiosk,
                };

                return Ok(result);
            }
            catch (Exception ex)
            {
                return BadRequest("Error: " + ex.Message);
            }
        }
    }
}
