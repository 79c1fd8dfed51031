/*
 * Serves per-kiosk device data over HTTP and keeps connected dashboards in sync through the shared
 * `_context` database and the `_hubContext` SignalR hub. The dashboard read gathers the kiosk, its
 * single printer, CPU, webcam and utilization rows, its responsible users and its non-deleted
 * prints into one view model, and fills in blank objects where a device row is missing. Kiosk edit
 * and create, the device upserts keyed by `kd_kiosk`, and a status read and toggle all write
 * through the same context. The edit and toggle paths call `SaveChangesAsync` first and only then
 * broadcast `RefreshDashboard`, so clients that refresh see the stored state.
 */
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.AspNetCore.SignalR;
using System.Collections.Generic;
using SignalBroker.Models;
using System.Threading.Tasks;
using System.Data;
using SignalBroker.ViewModels;
using SignalBroker.Hubs;


namespace SignalBroker.Controllers
{
    public partial class KiosksController : ControllerBase
    {
        /// <summary>
        /// Builds the full dashboard record for one kiosk code. It returns 404 when the kiosk set
        /// is unavailable or no kiosk has that code. Otherwise every device slot in the result is
        /// non-null, because a placeholder stands in for any device row that is missing. The paging
        /// parameter is bound from the query string.
        /// </summary>
        [HttpGet("GetDetailsKioskDashboard/{kd_kiosk}")]
        public async Task<ActionResult<DetailsKioskViewModel>> GetDetailsKioskDashboard(string kd_kiosk, [FromQuery] DataTablePagingViewModel param)
        {
            if (_context.KIOSKs ==null)
            {
                return NotFound();
            }

            // Placeholder device objects are created before any lookup so that each empty slot in
            // the response can fall back to a fresh instance with id 0 (and zero papers for the
            // printer), rather than being serialized as null.
            DetailsKioskViewModel dtk = new DetailsKioskViewModel();

            PRINTER p = new PRINTER();
            p.id = 0;
            p.papers_qty = 0;

            CPU c = new CPU();
            c.id = 0;
            
            WEBCAM w = new WEBCAM();
            c.id = 0;
   
            UTILIZATION u = new UTILIZATION();
            u.id = 0;
      
            TONER t = new TONER();
            t.id = 0;

            PAPER pp = new PAPER();
            pp.id = 0;

            PRINT pr = new PRINT();
            

            // The kiosk must exist before any device lookup is done. An unknown code ends the
            // request here with 404, and no device queries run.
            KIOSK kiosk = await _context.KIOSKs
                .Where(m => m.kd_kiosk == kd_kiosk)
                .FirstOrDefaultAsync();
            if (kiosk == null)
            {
                return NotFound();
            }

            // Each device table is matched on `kd_kiosk` and only the first row is taken, so a
            // kiosk is treated as having at most one printer, CPU, webcam and utilization record.
            PRINTER printer = await _context.PRINTERs
                .Where(m => m.kd_kiosk == kd_kiosk)
                .FirstOrDefaultAsync();

            CPU cpu = await _context.CPUs
                .Where(m => m.kd_kiosk == kd_kiosk)
                .FirstOrDefaultAsync();

            WEBCAM webcam = await _context.WEBCAMs
                .Where(m => m.kd_kiosk == kd_kiosk)
                .FirstOrDefaultAsync();

            UTILIZATION utilization = await _context.UTILIZATIONs
               .Where(m => m.kd_kiosk == kd_kiosk)
               .FirstOrDefaultAsync();

            // Joins access group entries to users to list everyone assigned to this kiosk, with
            // id, username, email, phone and role. `FromSql` turns the interpolated kiosk code
            // into a query parameter instead of pasting it into the SQL text. An empty list comes
            // back when nobody is assigned.
            List<V_PIC> pic = await _context.V_PICs
                .FromSql($"select agk.id,u.user_id , agk.kd_kiosk , u.username, u.email,u.telepon,u.role from access_group_kiosks agk inner join users u on agk.user_id = u.user_id where kd_kiosk ={kd_kiosk};")
                .ToListAsync();

            // Uses the stored row if one was found, otherwise the placeholder. The same choice is
            // repeated below for CPU, webcam and utilization.
            if (printer != null)
            {
                dtk.printer=printer;
            }
            else { dtk.printer = p; }

            if (cpu != null)
            {
                dtk.cpu = cpu;
            }
            else
            {
                dtk.cpu= c;
            }

            if (webcam != null) {
                dtk.webcam = webcam;
            }
            else {
                dtk.webcam = w; 
            }

            if (utilization != null)
            {
                dtk.utilization = utilization;
            }
            else
            {
                dtk.utilization= u;
            }

            // Only prints whose `is_deleted` flag is false are returned, so soft-deleted print
            // records stay out of the dashboard.
            List<PRINT>? pr_print = await _context.PRINTs
                .Where(m => m.kd_kiosk == kd_kiosk && m.is_deleted == false)
                .ToListAsync();
            if (pr_print != null)
            {
                dtk.prints = pr_print;
            }
            
            dtk.kiosk = kiosk;
            dtk.pic=pic;


            return dtk;
           
        }



        /// <summary>
        /// Updates an existing kiosk found by its numeric id. The id in the route must match the id
        /// in the body, otherwise the request gets 400. An unknown id gets 404. Success returns 204
        /// after the save and the dashboard broadcast.
        /// </summary>
        [HttpPost("Edit/{id}")]
        public async Task<IActionResult> EditKIOSK(int id, KIOSK kIOSK)
        {
            if (id != kIOSK.id)
            {
                return BadRequest();
            }

            var kiosk = await _context.KIOSKs.FirstOrDefaultAsync( m => m.id == id);
            if (kiosk == null)
            {
                return NotFound();
            }
            try
            {
                // Every editable kiosk field is copied from the request body onto the tracked
                // entity, so a field the client leaves out is overwritten with the body's default
                // value.
                kiosk.kd_kiosk = kIOSK.kd_kiosk;
                kiosk.sn_card_reader=kIOSK.sn_card_reader;
                kiosk.sn_sam_card=kIOSK.sn_sam_card;
                kiosk.serial_number=kIOSK.serial_number;
                kiosk.version=kIOSK.version;
                kiosk.branch_id=kIOSK.branch_id;
                kiosk.province=kIOSK.province;
                kiosk.location=kIOSK.location;
                kiosk.address=kIOSK.address;
                kiosk.latitude=kIOSK.latitude;
                kiosk.longitude=kIOSK.longitude;
                kiosk.status=kIOSK.status;
                kiosk.created_at=kiosk.created_at;
                // The previous `updated_at` is moved into `last_updated_at` before `updated_at` is
                // set to now. Reversing these two lines would make both timestamps equal and lose
                // the prior edit time.
                kiosk.last_updated_at=kiosk.updated_at;
                kiosk.updated_at=System.DateTime.Now;
                kiosk.created_by=kiosk.created_by;
                await _context.SaveChangesAsync();
            }
            catch (DbUpdateConcurrencyException)
            {
                // On a concurrency conflict the row is checked again. If it has been deleted in
                // the meantime the caller gets 404; any other conflict is rethrown to the
                // framework.
                if (!KIOSKExists(id))
                {
                    return NotFound();
                }
                else
                {
                    throw;
                }
            }

            // Every connected hub client receives the new kiosk code together with the action
            // `Edit`, so dashboards can reload that kiosk.
            await _hubContext.Clients.All.SendAsync("RefreshDashboard", kIOSK.kd_kiosk,"Edit");
            return NoContent();
        }


        /// <summary>
        /// Creates a kiosk only when its `kd_kiosk` is not already taken. The outcome is reported
        /// inside a `ResponseMessage` body: code 201 with status true when created, code 200 with
        /// status false for a duplicate or an unavailable set. Returning the value from an
        /// `ActionResult&lt;T&gt;` means the HTTP status itself is always 200.
        /// </summary>
        [HttpPost]
        public async Task<ActionResult<ResponseMessage>> PostKIOSK(KIOSK kIOSK)
        {
            ResponseMessage resp = new ResponseMessage();
            if (_context.KIOSKs == null)
            {
                resp.code = 200;
                resp.status = false;
                resp.message= "Entity set 'SignalDataContext.KIOSKs'  is null.";
                return resp;
            }

            var kiosk = await _context.KIOSKs.Where(m => m.kd_kiosk == kIOSK.kd_kiosk).FirstOrDefaultAsync();

            if (kiosk == null)
            {
                // The server decides client id, starting status and all three timestamps,
                // overwriting whatever the body sent. A new kiosk always starts inactive (status
                // 0) and receives a fresh 32-character client id from `getNewId`.
                kIOSK.client_id = getNewId();
                kIOSK.status = 0;
                kIOSK.created_at=System.DateTime.Now;
                kIOSK.updated_at=System.DateTime.Now;
                kIOSK.last_updated_at=System.DateTime.Now;
                
                _context.KIOSKs.Add(kIOSK);
                await _context.SaveChangesAsync();
                resp.code = 201;
                resp.status = true;
                resp.message = "Create Kiosk success";
                return resp;
            }
            resp.code = 200;
            resp.status = false;
            resp.message = "KD Kiosk already exist";
            return resp;

        }


        /// <summary>
        /// Upserts the single printer for a kiosk code. When no printer exists, a new row is
        /// created with only name and version taken from the request, zero paper and status 0. Any
        /// toner and serial fields in that first request are dropped. When a printer exists, every
        /// paper, toner, serial and status field is overwritten from the request.
        /// </summary>
        [HttpPost("Printer")]
        public async Task<ActionResult<ResponseMessage>> PostPrinter(PRINTER pRINTER)
        {
           
            ResponseMessage resp = new ResponseMessage();

            if (_context.PRINTERs == null)
                {
                resp.code = 200;
                resp.status = false;
                    resp.message= "Entity set 'SignalDataContext.PRINTERs'  is null.";
                    return resp;
                }
            
            var printer = await _context.PRINTERs.Where(m => m.kd_kiosk == pRINTER.kd_kiosk).FirstOrDefaultAsync();

            if (printer == null)
            {
                PRINTER newprinter = new PRINTER();
                newprinter.kd_kiosk = pRINTER.kd_kiosk;
                newprinter.printer_name = pRINTER.printer_name;
                newprinter.printer_version = pRINTER.printer_version;
                newprinter.papers_qty = 0;
                newprinter.status = 0;
                newprinter.created_at =System.DateTime.Now;
                newprinter.updated_at = System.DateTime.Now;
                newprinter.last_updated_at = System.DateTime.Now;


                _context.PRINTERs.Add(newprinter);
                await _context.SaveChangesAsync();
                resp.code = 201;
                resp.status = true;
                resp.message= "Create Printer success";
                return resp;
            }


            printer.printer_name = pRINTER.printer_name;
            printer.printer_version= pRINTER.printer_version;
            printer.papers_qty = pRINTER.papers_qty;
            printer.sn_black= pRINTER.sn_black;  
            printer.toner_black = pRINTER.toner_black;
            printer.sn_cyan= pRINTER.sn_cyan;
            printer.toner_cyan = pRINTER.toner_cyan;
            printer.sn_magenta= pRINTER.sn_magenta;
            printer.toner_magenta = pRINTER.toner_magenta;
            printer.sn_yellow= pRINTER.sn_yellow;
            printer.toner_yellow = pRINTER.toner_yellow;
            printer.status= pRINTER.status;
            // The update keeps the creation time, moves the old `updated_at` into
            // `last_updated_at` and stamps the current time. The CPU, webcam and utilization
            // upserts below rotate their timestamps the same way.
            printer.created_at= printer.created_at;
            printer.last_updated_at = printer.updated_at;
            printer.updated_at=System.DateTime.Now;
            
            await _context.SaveChangesAsync();
            resp.code = 200;
            resp.status = true;
            resp.message = "Update printer success";
            return resp;
        }

        /// <summary>
        /// Upserts the CPU row for a kiosk code. On create, the request entity itself is added with
        /// status forced to 0 and fresh timestamps, so all its hardware fields are kept. On update,
        /// the hardware fields and status are copied onto the stored row.
        /// </summary>
        [HttpPost("Cpu")]
        public async Task<ActionResult<ResponseMessage>> PostCpu(CPU collection)
        {
            ResponseMessage resp = new ResponseMessage();
            if (_context.CPUs == null)
            {
                resp.code = 200;
                resp.status = false;
                resp.message= "Entity set 'SignalDataContext.CPUs'  is null.";
                return resp;
            }

            var cpu = await _context.CPUs.Where(m => m.kd_kiosk ==collection.kd_kiosk).FirstOrDefaultAsync();
            if (cpu == null) { 
                collection.status = 0;
                collection.created_at=System.DateTime.Now;
                collection.updated_at = System.DateTime.Now;
                collection.last_updated_at = System.DateTime.Now;
                _context.CPUs.Add(collection);
                await _context.SaveChangesAsync();
                resp.code = 201;
                resp.status = true;
                resp.message = "Create Cpu success";
                return resp;

            }

            cpu.processor=collection.processor;
            cpu.ram = collection.ram;
            cpu.vga=collection.vga;
            cpu.ssd=collection.ssd;
            cpu.hdd=collection.hdd;
            cpu.psu=collection.psu;
            cpu.networking=collection.networking;
            cpu.os=collection.os;
            cpu.status=collection.status;
            cpu.created_at= cpu.created_at;
            cpu.last_updated_at = cpu.updated_at;
            cpu.updated_at=System.DateTime.Now;
            
            await _context.SaveChangesAsync();
            resp.code = 200;
            resp.status = true;
            resp.message = "Update CPU success";
            return resp;

        }

        /// <summary>
        /// Upserts the webcam row with the same create-or-update shape as the CPU endpoint. Create
        /// forces status 0; update copies all descriptive fields and the incoming status.
        /// </summary>
        [HttpPost("Webcam")]
        public async Task<ActionResult<ResponseMessage>> PostWebcam(WEBCAM collection)
        {
            
            ResponseMessage resp = new ResponseMessage();
            if (_context.WEBCAMs == null)
            {
                resp.code = 200;
                resp.status = false;
                resp.message= "Entity set 'SignalDataContext.WEBCAMs'  is null.";
                return resp;
            }
           
            var webcam = await _context.WEBCAMs.Where(m => m.kd_kiosk == collection.kd_kiosk).FirstOrDefaultAsync();

            if (webcam == null)
            {               
                collection.status = 0;
                collection.created_at = System.DateTime.Now;
                collection.updated_at=System.DateTime.Now;
                collection.last_updated_at = System.DateTime.Now;


                _context.WEBCAMs.Add(collection);
                await _context.SaveChangesAsync();
                resp.code=201;
                resp.status = true;
                resp.message= "Create Webcam success";
                return resp;
            }

            webcam.device_name=collection.device_name;
            webcam.port = collection.port;
            webcam.max_resolution = collection.max_resolution;
            webcam.focus_type=collection.focus_type;
            webcam.lens_technology=collection.lens_technology;
            webcam.built_in_mic=collection.built_in_mic;
            webcam.fov=collection.fov;
            webcam.status=collection.status;
            webcam.created_at=webcam.created_at;
            webcam.last_updated_at = webcam.updated_at;
            webcam.updated_at = System.DateTime.Now;

            await _context.SaveChangesAsync();            
            resp.code = 200;
            resp.status = true;
            resp.message = "Update Webcam success";
            return resp;

        }

        /// <summary>
        /// Upserts the utilization snapshot for a kiosk. Unlike the other device upserts, the
        /// create path leaves the incoming status untouched. The update overwrites every metric and
        /// component status field with the latest reported values.
        /// </summary>
        [HttpPost("Utilization")]
        public async Task<ActionResult<ResponseMessage>> PostUtilization(UTILIZATION collection)
        {

            ResponseMessage resp = new ResponseMessage();
            if (_context.UTILIZATIONs == null)
            {
                resp.code = 200;
                resp.status = false;
                resp.message= "Entity set 'SignalDataContext.UTILIZATIONs'  is null.";
                return resp;
            }

            var utilization = await _context.UTILIZATIONs.Where(m => m.kd_kiosk == collection.kd_kiosk).FirstOrDefaultAsync();

            if (utilization == null)
            {
                collection.created_at=System.DateTime.Now;
                collection.updated_at = System.DateTime.Now;
                collection.last_updated_at = System.DateTime.Now;
                _context.UTILIZATIONs.Add(collection);
                await _context.SaveChangesAsync();
                resp.code = 201;
                resp.status = true;
                resp.message= "Create Utilization success";
                return resp;
            }

            utilization.cpu = collection.cpu;
            utilization.ram=collection.ram;
            utilization.disk=collection.disk;
            utilization.network=collection.network;
            utilization.status_webcam=collection.status_webcam;
            utilization.status_camera_ocr=collection.status_camera_ocr;
            utilization.status_ektp_reader=collection.status_ektp_reader;
            utilization.api_connetcion=collection.api_connetcion;
            utilization.bandwith_internet=collection.bandwith_internet;
            utilization.created_at = utilization.created_at;
            utilization.last_updated_at = utilization.updated_at;
            utilization.updated_at=System.DateTime.Now;
            
            await _context.SaveChangesAsync();
            resp.code = 200;
            resp.status = true;
            resp.message = "Update Utilization success";
            return resp;
        }


        /// <summary>
        /// Reports whether a kiosk is active, inside the `ResponseMessage` body. Status 1 gives
        /// status true, status 0 gives status false, and an unknown code gives code 404. Any other
        /// stored status value returns a message with no fields set.
        /// </summary>
        [HttpGet("GetStatus/{kd_kiosk}")]
        public async Task<ActionResult<ResponseMessage>> GetStatus(string kd_kiosk)
        {
            ResponseMessage resp = new ResponseMessage();
            var kiosk = await _context.KIOSKs.Where(m => m.kd_kiosk==kd_kiosk).FirstOrDefaultAsync();
            if(kiosk == null)
            {
                resp.code = 404;
                resp.status = false;
                resp.message = "Kiosk not found";
                return resp;
            }

            if(kiosk.status == 1)
            {
                resp.code = 200;
                resp.status = true;
                resp.message = "Kiosk active";
                return resp;
            }
            else if(kiosk.status == 0)
            {
                resp.code= 200;
                resp.status = false;
                resp.message = "Kiosk non active";
                return resp;
            }

            return resp;
        }

        /// <summary>
        /// Flips a kiosk between active (1) and inactive (0), saves the change, then broadcasts the
        /// new state with the kiosk code. A kiosk holding any other status value is left unchanged
        /// and no broadcast is sent.
        /// </summary>
        [HttpPost("SetStatus")]
        public async Task<ActionResult<ResponseMessage>> SetStatus(ActiveInactive content)
        {
            ResponseMessage resp = new ResponseMessage();
            var kiosk = await _context.KIOSKs.Where(m => m.kd_kiosk==content.kd_kiosk).FirstOrDefaultAsync();
            if(kiosk == null)
            {
                resp.code = 404;
                resp.status = false;
                resp.message = "Kiosk not found";
                return resp;
            }

            if (kiosk.status == 1)
            {
                kiosk.status = 0;
                await _context.SaveChangesAsync();
                await _hubContext.Clients.All.SendAsync("RefreshDashboard", content.kd_kiosk,"Inactive");
                resp.code = 200;
                resp.status = true;
                resp.message = "Kiosk Inactive";
                return resp;
            }else if(kiosk.status == 0)
            {
                kiosk.status = 1;
                await _context.SaveChangesAsync();
                await _hubContext.Clients.All.SendAsync("RefreshDashboard",content.kd_kiosk,"Active");
                resp.code = 200;
                resp.status = true;
                resp.message = "Kiosk Active";
                return resp;
            }
            return resp;

        }
    }
}
