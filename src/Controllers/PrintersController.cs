/*
 * Exposes PRINTER records held in SignalDataContext as HTTP endpoints under svc/Printers. Clients
 * can list and fetch printers, create one per kiosk, overwrite a printer's details or toner
 * levels, and log fresh toner rows. Every action works through the injected context: it finds a
 * PRINTER by id or kd_kiosk, changes the tracked entity, then persists with SaveChangesAsync.
 * Lookups by kd_kiosk take the first match, so the create action's one-per-kd_kiosk check is what
 * keeps those lookups pointing at a single row. Create and toner update report outcomes in a
 * ResponseMessage body, while the other actions use HTTP status codes.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using SignalBroker.Models;
using SignalBroker.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace SignalBroker.Controllers
{
    /// <summary>
    /// The [controller] token resolves to "Printers". ApiController makes a model that fails
    /// binding return an automatic 400 before the action body runs.
    /// </summary>
    [Route("svc/[controller]")]
    [ApiController]
    public class PrintersController : ControllerBase
    {
        /// <summary>
        /// All actions share this context. Entities it returns are tracked, so assigning their
        /// properties and then calling SaveChangesAsync writes the changes.
        /// </summary>
        private readonly SignalDataContext _context;

        public PrintersController(SignalDataContext context)
        {
            _context = context;
        }

        [HttpGet]
        public async Task<ActionResult<IEnumerable<PRINTER>>> GetPrinters()
        {
            // A null set gives 404. An empty table still returns 200 with an empty list.
            if (_context.PRINTERs == null)
            {
                return NotFound();
            }
            return await _context.PRINTERs.ToListAsync();
        }

        [HttpGet("{id}")]
        public async Task<ActionResult<PRINTER>> GetPrinter(int id)
        {
            if (_context.PRINTERs == null)
            {
                return NotFound();
            }
            // FindAsync looks up by primary key and checks entities the context already tracks
            // before it queries the database.
            var pRINTER = await _context.PRINTERs.FindAsync(id);

            if (pRINTER == null)
            {
                return NotFound();
            }

            return pRINTER;
        }

        // POST: svc/Printers/Edit/5
        // To protect from overposting attacks, see https://go.microsoft.com/fwlink/?linkid=2123754
        [HttpPost("Edit/{id}")]
        public async Task<IActionResult> PutPrinter(int id, PRINTER pRINTER)
        {
            // The route id must equal the body id; for example, Edit/5 with a body id of 6 returns
            // 400 and touches nothing.
            if (id != pRINTER.id)
            {
                return BadRequest();
            }

            // The row must match both id and kd_kiosk. A body with the right id but a different
            // kd_kiosk gets 404, so this action cannot move a printer to another kiosk.
            PRINTER _printer = await _context.PRINTERs
                .FirstOrDefaultAsync(m => m.id == id && m.kd_kiosk == pRINTER.kd_kiosk);

            if (_printer == null)
            {
                return NotFound();
            }

            try
            {
                _printer.printer_name = pRINTER.printer_name;
                _printer.printer_version = pRINTER.printer_version;
                _printer.papers_qty = pRINTER.papers_qty;
                _printer.sn_black = pRINTER.sn_black;
                _printer.toner_black = pRINTER.toner_black;
                _printer.sn_cyan = pRINTER.sn_cyan;
                _printer.toner_cyan = pRINTER.toner_cyan;
                _printer.sn_magenta = pRINTER.sn_magenta;
                _printer.toner_magenta = pRINTER.toner_magenta;
                _printer.sn_yellow = pRINTER.sn_yellow;
                _printer.toner_yellow = pRINTER.toner_yellow;
                _printer.status = pRINTER.status;
                _printer.created_at = pRINTER.created_at;
                // The client's updated_at is kept as last_updated_at, and updated_at becomes
                // server local time. For example, a body updated_at of 09:00 saved at 09:05 stores
                // last_updated_at 09:00 and updated_at 09:05.
                _printer.last_updated_at = pRINTER.updated_at;
                _printer.updated_at = DateTime.Now;
                _printer.created_by = pRINTER.created_by;
                await _context.SaveChangesAsync();
            }
            catch (DbUpdateConcurrencyException)
            {
                // If the row was deleted in the meantime, the conflict becomes a 404. Any other
                // concurrency conflict is rethrown to the caller.
                if (!PRINTERExists(id))
                {
                    return NotFound();
                }
                else
                {
                    throw;
                }
            } 

            return NoContent();
        }
         

        // POST: svc/Printers
        // To protect from overposting attacks, see https://go.microsoft.com/fwlink/?linkid=2123754
        [HttpPost]
        public async Task<ActionResult<ResponseMessage>> PostPrinter(PRINTER pRINTER)
        {
            // Outcomes travel in the body. The code field is part of the payload, and the HTTP
            // status stays 200 in every branch because a plain value is returned.
            ResponseMessage _response = new ResponseMessage();
            if (_context.PRINTERs == null)
            { 
                _response.code = 200;
                _response.status = false;
                _response.message = "Entity set 'SignalDataContext.PRINTERs'  is null.";
                return _response;
            }

            // Duplicates are decided by kd_kiosk alone. A second post for the same kd_kiosk
            // returns status false and changes no fields on the existing row.
            PRINTER _printer = await _context.PRINTERs.Where(m => m.kd_kiosk == pRINTER.kd_kiosk)
            .FirstOrDefaultAsync();

            if (_printer == null)
            {
                // The server sets status and all three timestamps, so any values the client sent
                // for these four fields are discarded.
                pRINTER.status = 0;
                pRINTER.created_at = DateTime.Now;
                pRINTER.updated_at = DateTime.Now;
                pRINTER.last_updated_at = DateTime.Now;
                _context.PRINTERs.Add(pRINTER);
                await _context.SaveChangesAsync();

                _response.code = 201;
                _response.status = true;
                _response.message = "Create Printer success";
                return _response;
            }

            _response.code = 200;
            _response.status = false;
            _response.message = "Printer already exist";
            return _response;

        }

        // UPDATE TONER: svc/Printers/UpdateToner
        [HttpPost("UpdateToner")]
        public async Task<ActionResult<ResponseMessage>> UpdateToner(PRINTER pRINTER)
        {
            ResponseMessage _response = new ResponseMessage();
            // This looks up by kd_kiosk only and ignores the body id; the first matching row is
            // the one updated.
            PRINTER _printer = await _context.PRINTERs
                .FirstOrDefaultAsync(m => m.kd_kiosk == pRINTER.kd_kiosk);

            if (_printer == null)
            {
                // "Not found" is reported as code 404 inside the body, while the HTTP response
                // itself is 200.
                _response.code = 404;
                _response.status = false;
                _response.message = "Kiosk notfound";
                return _response;
            }

            // Only the four toner levels and the timestamps change. Serial numbers, name, version
            // and status keep their stored values.
            _printer.toner_black = pRINTER.toner_black;
            _printer.toner_cyan = pRINTER.toner_cyan;
            _printer.toner_magenta = pRINTER.toner_magenta;
            _printer.toner_yellow = pRINTER.toner_yellow;
            _printer.created_at = pRINTER.created_at;
            _printer.last_updated_at = pRINTER.updated_at;
            _printer.updated_at = DateTime.Now;

            await _context.SaveChangesAsync();

            _response.code = 200;
            _response.status = true;
            _response.message = "Update toner success";
            return _response;
        }

        // GET RESET TONER: svc/Printers/Reset/84
        [HttpGet("Reset/{id}")]
        public async Task<IActionResult> ResetToner(int id)
        {
            // Filtering on the primary key yields zero or one printer. An unknown id loops zero
            // times and still returns 204.
            List<PRINTER> printers = await _context.PRINTERs.Where(m => m.id == id).ToListAsync(); 
            foreach (PRINTER item in printers)
            { 
                // Each colour gets a new TONER row that records the printer's current cartridge
                // serial at 100 percent, with remaining_toner 0 and an empty previous serial. The
                // PRINTER row itself is not modified.
                TONER _toner_black = new TONER();
                _toner_black.kd_kiosk = item.kd_kiosk;
                _toner_black.printer_name = item.printer_name;
                _toner_black.printer_version = item.printer_version;
                _toner_black.color = "Black";
                _toner_black.serial_number_before  = "";
                _toner_black.remaining_toner = 0;
                _toner_black.serial_number_toner = item.sn_black;
                _toner_black.toner_percentage = 100;
                _toner_black.created_at = DateTime.Now;
                _toner_black.created_by = item.created_by;
                _context.TONERs.Add(_toner_black);
                // Saving after each add commits every colour separately, so a failure partway
                // leaves the earlier colours' rows already written.
                await _context.SaveChangesAsync();

                TONER _toner_cyan = new TONER();
                _toner_cyan.kd_kiosk = item.kd_kiosk;
                _toner_cyan.printer_name = item.printer_name;
                _toner_cyan.printer_version = item.printer_version;
                _toner_cyan.color = "Cyan";
                _toner_cyan.serial_number_before = "";
                _toner_cyan.remaining_toner = 0;
                _toner_cyan.serial_number_toner = item.sn_cyan;
                _toner_cyan.toner_percentage = 100;
                _toner_cyan.created_at = DateTime.Now;
                _toner_cyan.created_by = item.created_by;
                _context.TONERs.Add(_toner_cyan);
                await _context.SaveChangesAsync();

                TONER _toner_magenta = new TONER();
                _toner_magenta.kd_kiosk = item.kd_kiosk;
                _toner_magenta.printer_name = item.printer_name;
                _toner_magenta.printer_version = item.printer_version;
                _toner_magenta.color = "Magenta";
                _toner_magenta.serial_number_before = "";
                _toner_magenta.remaining_toner = 0;
                _toner_magenta.serial_number_toner = item.sn_magenta;
                _toner_magenta.toner_percentage = 100;
                _toner_magenta.created_at = DateTime.Now;
                _toner_magenta.created_by = item.created_by;
                _context.TONERs.Add(_toner_magenta);
                await _context.SaveChangesAsync();

                TONER _toner_yellow = new TONER();
                _toner_yellow.kd_kiosk = item.kd_kiosk;
                _toner_yellow.printer_name = item.printer_name;
                _toner_yellow.printer_version = item.printer_version;
                _toner_yellow.color = "Yellow";
                _toner_yellow.serial_number_before = "";
                _toner_yellow.remaining_toner = 0;
                _toner_yellow.serial_number_toner = item.sn_yellow;
                _toner_yellow.toner_percentage = 100;
                _toner_yellow.created_at = DateTime.Now;
                _toner_yellow.created_by = item.created_by;
                _context.TONERs.Add(_toner_yellow); 
                await _context.SaveChangesAsync();

            }


            return NoContent();
        }

        private bool PRINTERExists(int id)
        {
            // The null-conditional makes a null set produce null, which GetValueOrDefault turns
            // into false.
            return (_context.PRINTERs?.Any(e => e.id == id)).GetValueOrDefault();
        }


        /// <summary>
        /// Builds a 32-character uppercase hex string from a fresh GUID by removing the four
        /// hyphens from its 36-character text form.
        /// </summary>
        private static String getNewId()
        {
            var data = Guid.NewGuid().ToString();
            data = data.Replace("-", "");
            data = data.ToUpper();
            return data;
        }
    }
}
