/*
 * Serves HTTP endpoints under svc/Papers for paper records: listing every record, recording a
 * paper replacement for a kiosk, and a DataTables-style view of one kiosk's records. A replacement
 * first checks that the kiosk exists and has a printer, copies that printer's name and version
 * into the new row, and saves it. The paging endpoint loads all of the kiosk's rows into memory,
 * then searches, sorts and pages that list, and reports counts taken before and after searching.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using SignalBroker.Models;
using SignalBroker.ViewModels;

namespace SignalBroker.Controllers
{
    [Route("svc/[controller]")]
    [ApiController]
    public class PapersController : ControllerBase
    {
        /// <summary>
        /// Per-request database context. Every endpoint reads or writes through it.
        /// </summary>
        private readonly SignalDataContext _context;
        private readonly AppSettings _options;

        public PapersController(SignalDataContext context, IOptions<AppSettings> options)
        {
            _context = context;
            _options = options.Value;
        }
        [HttpGet]
        public async Task<ActionResult<IEnumerable<PAPER>>> GetPapers()
        {
            // A missing entity set answers 404 instead of an empty list.
            if (_context.PAPERs == null)
            {
                return NotFound();
            }
            return await _context.PAPERs.ToListAsync();
        }

        [HttpPost("Replacement")]
        public async Task<ActionResult<ResponseMessage>> PostReplacement(PaperViewModel pAPER)
        {
            ResponseMessage responseMessage = new ResponseMessage();
           
            // In every branch the outcome travels in the body's code, status and message fields.
            // Here a missing set reports code 200 with status false.
            if (_context.PAPERs == null)
            {
                responseMessage.code = 200;
                responseMessage.status = false;
                responseMessage.message = "Entity set 'SignalDataContext.PAPERs'  is null.";
                return responseMessage;
            }
            // The kiosk row is read only to prove it exists. The printer is the first row matching
            // the same kiosk code, and it supplies the copied name and version.
            var kiosk = await _context.KIOSKs.Where(m => m.kd_kiosk == pAPER.kd_kiosk).FirstOrDefaultAsync();
            var printer = await _context.PRINTERs.Where(m => m.kd_kiosk == pAPER.kd_kiosk).FirstOrDefaultAsync();
            if (kiosk == null)
            {
                responseMessage.code = 404;
                responseMessage.status = false;
                responseMessage.message = "Paper notfound";
                return responseMessage;
            }
            if (printer == null)
            {
                responseMessage.code = 404;
                responseMessage.status = false;
                responseMessage.message = "Printer notfound";
                return responseMessage;
            }

            var tPAPER = new PAPER();
            tPAPER.downtime_id = pAPER.downtime_id;
            tPAPER.kd_kiosk = pAPER.kd_kiosk;
            tPAPER.printer_name = printer.printer_name;
            tPAPER.printer_version = printer.printer_version;
            tPAPER.gramation = pAPER.gramation;
            tPAPER.remaining_paper = pAPER.remaining_paper;
            tPAPER.amount_added = pAPER.amount_added;
            tPAPER.start_kd_blangko = pAPER.start_kd_blangko;
            tPAPER.end_kd_blangko = pAPER.end_kd_blangko;
            // The timestamp is taken from the server clock in local time, not from the request.
            tPAPER.created_at = DateTime.Now;
            tPAPER.created_by = pAPER.created_by;
            _context.PAPERs.Add(tPAPER);
            // The new row is written in a single save. If the save fails, the exception propagates
            // and no success message is built.
            await _context.SaveChangesAsync();
            responseMessage.code = 200;
            responseMessage.status = true;
            responseMessage.message = "Replace Papers success";
           
            return responseMessage;
        }

        [HttpGet("GetDataPaging/{kd_kiosk}")]
        public async Task<IActionResult> GetDataPaging([FromQuery] DataTablePagingViewModel param, string kd_kiosk)
        {
            if (param == null)
            {
                return BadRequest("Param should not be empty");
            }
            // Callers get a plain-text 400 here, not the JSON shape returned on success.
            if (kd_kiosk == null)
            {
                return BadRequest("Kode Kiosk should not be empty");
            }

            //Get Data total row count and dapat hasilnya datatable
            var temData = _context.PAPERs.Where(x => x.kd_kiosk == kd_kiosk).Select(x => new PaperViewModel
            {
                id = x.id,
                gramation = x.gramation,
                remaining_paper = x.remaining_paper,
                amount_added = x.amount_added,
                start_kd_blangko = x.start_kd_blangko,
                end_kd_blangko = x.end_kd_blangko,
                created_at_formatted = x.created_at != null ? x.created_at.Value.ToString("dd MMM yyyy HH:mm:ss") : null

            }).ToList();
            // recordsTotal counts every row for the kiosk before any search is applied.
            var recordsTotal = temData.Count();

            //Searching
            if (!string.IsNullOrEmpty(param.searchValue) && param.searchValue != "null")
            {
                // The search text is lowercased and compared with the text form of each field. The
                // literal string "null" counts as no search. For example, "80" matches gramation
                // 80, remaining_paper 180, or a formatted date containing 80.
                var search = param.searchValue.ToLower();
                temData = temData
                   .Where(x => x.gramation?.ToString().ToLower().Contains(search) == true
                      || x.remaining_paper?.ToString().ToLower().Contains(search) == true
                      || x.amount_added?.ToString().Contains(search) == true
                      || x.start_kd_blangko?.ToLower().Contains(search) == true
                      || x.end_kd_blangko?.ToLower().Contains(search) == true
                      || x.created_at_formatted?.ToLower().Contains(search) == true
                   )
                  .ToList();
            }
            // recordsFiltered is counted after the search but before paging, so a client can size
            // its pager.
            var recordsFiltered = temData.Count();

            //Sorting
            if (!string.IsNullOrEmpty(param.sortColumn))
            {
                // Any direction other than "asc" (compared case-insensitively) sorts descending.
                // When sortColumn is set, sortDirection must not be null.
                var isAsc = param.sortDirection.ToLower() == "asc";
                // An unknown column sorts by id ascending, whatever the direction.
                // created_at_formatted is ordered as text, so "02 Jan 2024" comes before "15 Dec
                // 2023".
                temData = param.sortColumn switch
                {
                    "gramation" => isAsc ? temData.OrderBy(d => d.gramation).ToList() : temData.OrderByDescending(d => d.gramation).ToList(),
                    "remaining_paper" => isAsc ? temData.OrderBy(d => d.remaining_paper).ToList() : temData.OrderByDescending(d => d.remaining_paper).ToList(),
                    "amount_added" => isAsc ? temData.OrderBy(d => d.amount_added).ToList() : temData.OrderByDescending(d => d.amount_added).ToList(),
                    "start_kd_blangko" => isAsc ? temData.OrderBy(d => d.start_kd_blangko).ToList() : temData.OrderByDescending(d => d.start_kd_blangko).ToList(),
                    "end_kd_blangko" => isAsc ? temData.OrderBy(d => d.end_kd_blangko).ToList() : temData.OrderByDescending(d => d.end_kd_blangko).ToList(),
                    "created_at_formatted" => isAsc ? temData.OrderBy(d => d.created_at_formatted).ToList() : temData.OrderByDescending(d => d.created_at_formatted).ToList(),
                    _ => temData.OrderBy(d => d.id).ToList()
                };
            }

            //Paging
            List<PaperViewModel> data;

            // When getAllData is true, start and length are ignored and the whole filtered list is
            // returned.
            if (param.getAllData == true)
            {
                data = temData.ToList();
            }
            else
            {
                // start counts rows to skip and length is the page size. With start 20 and length
                // 10, the 21st to 30th rows are returned, and a start past the end gives an empty
                // page.
                data = temData
                      .Skip(param.start)
                      .Take(param.length)
                      .ToList();
            }
            // draw is echoed back unchanged so the client can match this reply to its request.
            var dataReturns = new
            {
                draw = param.draw,
                recordsTotal,
                recordsFiltered,
                data
            };
            return Ok(dataReturns);
        }
    }
}
