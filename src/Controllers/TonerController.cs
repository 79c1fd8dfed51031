/*
 * Serves toner records for one kiosk over HTTP. GetDataPaging loads every toner row for the kiosk
 * with a raw SQL query that also counts how many prints used each toner serial. It then filters,
 * sorts and pages those rows in memory, in that order. It returns them with the draw counter and
 * two totals, in the shape a paged data table expects. GetAllData returns the whole toner table
 * with no filtering.
 */
using System;
using System.Linq;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.IdentityModel.Tokens;
using SignalBroker.Models;
using SignalBroker.ViewModels;
using System.Collections.Generic;
using Microsoft.AspNetCore.Http.HttpResults;
using Microsoft.Extensions.Options;
using Microsoft.AspNetCore.Authorization;
namespace SignalBroker.Controllers
{
    [Route("svc/[controller]")]
    [ApiController]
    public class TonerController : ControllerBase
    {
        private readonly SignalDataContext _context;
        private readonly AppSettings _options;

        public TonerController(SignalDataContext context, IOptions<AppSettings> options)
        {
            _context = context;
            _options = options.Value;
        }
        /// <summary>
        /// The kiosk code comes from the route path; the paging, search and sort settings come from
        /// the query string.
        /// </summary>
        [HttpGet("GetDataPaging/{kd_kiosk}")]
        public async Task<IActionResult> GetDataPaging([FromQuery] DataTablePagingViewModel param, string kd_kiosk )
        {

            if (param == null)
            {
                return BadRequest("Param should not be empty");
            }

            if (kd_kiosk == null)
            {
                return BadRequest("Kode Kiosk should not be empty");
            }

            // The interpolated kiosk values become SQL parameters. The inner query turns each
            // print row into four rows, one per colour serial, and counts prints per kiosk, colour
            // and serial. The left join matches on kiosk and serial only, and COALESCE gives 0 to
            // toners with no prints. For example, two prints that both list serial A as black give
            // A a jumlah_cetak of 2.
            var v_tonerFormatted = await _context.V_TONERs.FromSql($"select TO_CHAR(t.created_at, 'DD Mon YYYY HH24:MI:SS') AS created_at_formatted, t.*, COALESCE(c.jml_cetak,0) jumlah_cetak from toner t left join (select kd_kiosk , color, serial_number_toner, jml_cetak from(select kd_kiosk , color, serial_number_toner, count(serial_number_toner) jml_cetak from(select kd_kiosk,'Black' as color, sn_black as serial_number_toner from print where kd_kiosk={kd_kiosk} union all select kd_kiosk,'Cyan' as color, sn_cyan as serial_number_toner from print where kd_kiosk={kd_kiosk} union all select kd_kiosk,'Magenta' as color, sn_magenta as serial_number_toner from print where kd_kiosk={kd_kiosk} union all select kd_kiosk,'Yellow' as color, sn_yellow as serial_number_toner from print where kd_kiosk={kd_kiosk})x group by kd_kiosk , color, serial_number_toner)cetak) c on t.kd_kiosk = c.kd_kiosk and t.serial_number_toner = c.serial_number_toner where t.kd_kiosk={kd_kiosk} ;").ToListAsync();

            // This is counted before the search, so it stays the kiosk's full row count.
            var totalRecords = v_tonerFormatted.Count();


            // The literal string "null" means the client sent no search term.
            if (param.searchValue != "null")
            {
                // The match is a case-insensitive substring test over the listed fields, and a
                // null field never matches. For example, "cy" matches the colour "Cyan".
                var search = param.searchValue.ToLower();
                v_tonerFormatted = v_tonerFormatted
                    .Where(x => x.serial_number_before?.ToString().ToLower().Contains(search) == true
                        || x.remaining_toner?.ToString().ToLower().Contains(search) == true
                        || x.serial_number_toner?.ToString().ToLower().Contains(search) == true
                        || x.toner_percentage?.ToString().ToLower().Contains(search) == true
                        || x.color?.ToLower().Contains(search) == true
                        || x.jumlah_cetak?.ToString().ToLower().Contains(search) == true
                        || x.created_at_formatted?.ToLower().Contains(search) == true
                        )
                    .ToList();
            }
            // This is counted after the search but before paging, so the client can size its pager
            // on the filtered set.
            var recordsFiltered = v_tonerFormatted.Count();

            if (!String.IsNullOrEmpty(param.sortColumn))
            {
                // Any direction other than "asc", in any case, sorts descending.
                var ascending = param.sortDirection.ToLower() == "asc";
                // An unknown column name sorts by id ascending. The formatted date sorts by the
                // date it shows, so "02 Jan" comes before "01 Feb".
                v_tonerFormatted = param.sortColumn switch
                {
                    "serial_number_before" => ascending ? v_tonerFormatted.OrderBy(d => d.serial_number_before).ToList() : v_tonerFormatted.OrderByDescending(d => d.serial_number_before).ToList(),
                    "remaining_toner" => ascending ? v_tonerFormatted.OrderBy(d => d.remaining_toner).ToList() : v_tonerFormatted.OrderByDescending(d => d.remaining_toner).ToList(),
                    "serial_number_toner" => ascending ? v_tonerFormatted.OrderBy(d => d.serial_number_toner).ToList() : v_tonerFormatted.OrderByDescending(d => d.serial_number_toner).ToList(),
                    "toner_percentage" => ascending ? v_tonerFormatted.OrderBy(d => d.toner_percentage).ToList() : v_tonerFormatted.OrderByDescending(d => d.toner_percentage).ToList(),
                    "color" => ascending ? v_tonerFormatted.OrderBy(d => d.color).ToList() : v_tonerFormatted.OrderByDescending(d => d.color).ToList(),
                    "jumlah_cetak" => ascending ? v_tonerFormatted.OrderBy(d => d.jumlah_cetak).ToList() : v_tonerFormatted.OrderByDescending(d => d.jumlah_cetak).ToList(),
                    "created_at_formatted" => ascending ? v_tonerFormatted.OrderBy(d => d.created_at).ToList() : v_tonerFormatted.OrderByDescending(d => d.created_at).ToList(),
                    _ => v_tonerFormatted.OrderBy(d => d.id).ToList()
                };
            }
            List<V_TONER>? dataPage;
            // When true, start and length are ignored and every filtered row is returned.
            if (param.getAllData == true)
            {
                dataPage = v_tonerFormatted.ToList();
            }
            else
            {
                // For example, start 20 and length 10 return rows 21 to 30; a start past the end
                // gives an empty page.
                dataPage = v_tonerFormatted.Skip(param.start).Take(param.length).ToList();
            }

            // The property names of this object become the JSON keys, and draw is echoed back so
            // the client can match the reply to its request.
            dynamic dataResult = new
            {
                param.draw,
                totalRecords,
                recordsFiltered,
                data = dataPage
            };

            return Ok(dataResult);
        }
        [HttpGet]
        public async Task<ActionResult<IEnumerable<TONER>>> GetAllData()
        {
            // This returns 404 only when the toner set itself is null, not when it has no rows.
            if (_context.TONERs == null)
            {
                return NotFound();
            }
            return await _context.TONERs.ToListAsync();
        }



    }
}
