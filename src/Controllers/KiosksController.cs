/*
 * Serves read-only kiosk data over HTTP under svc/Kiosks to callers in the sa, admin, user or
 * engineer roles, reading everything through the injected SignalDataContext. The list endpoints
 * return kiosks whose deleted_flag is false, ordered by location. The three detail endpoints look
 * up a kiosk by kd_kiosk and return 404 if none matches. They then gather its printer, CPU,
 * webcam, utilization, toner, paper, blangko, print and PIC rows into one DetailsKioskViewModel.
 * They differ only in extras: Details adds per-toner print counts, and GetDetailsMaintenance
 * orders blangkos by seq.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using SignalBroker.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.SignalR;
using SignalBroker.Hubs;
using SignalBroker.ViewModels;
using Microsoft.Extensions.Options;
using Microsoft.AspNetCore.Http;


namespace SignalBroker.Controllers
{
    [Authorize(Roles = "sa, admin, user, engineer")]
    [Route("svc/[controller]")]
    [ApiController]
    public partial class KiosksController : ControllerBase
    {
        private readonly IHubContext<Messaging> _hubContext;
        private readonly SignalDataContext _context;
        private readonly AppSettings _options;


        /// <summary>
        /// The hub context, data context and settings all come from dependency injection, so each
        /// request's controller gets its own context instance.
        /// </summary>
        public KiosksController(  IHubContext<Messaging> hubContext,SignalDataContext context,IOptions<AppSettings> options)
        {
            _hubContext = hubContext;
            _context = context;
            // The options wrapper is unwrapped once here, so later reads use the settings object
            // directly.
            _options = options.Value;
        }

        [HttpGet("{branch_id}/{branch_type}")]
        public async Task<ActionResult<IEnumerable<KIOSK>>> GetKIOSKs(string branch_id, int branch_type)
        {
            // The BRANCHes subquery keeps a kiosk only when a branch with the same branch_id has
            // the requested branch_type. For example, branch_id B1 with branch_type 2, where B1 is
            // stored with type 1, yields an empty list rather than 404.
            return await _context.KIOSKs.Where(m=>m.branch_id == branch_id && _context.BRANCHes.Any(b => b.branch_id == m.branch_id && b.branch_type == branch_type) && m.deleted_flag==false).OrderBy(m=> m.location).ToListAsync();
        }

        [HttpGet]
        public async Task<ActionResult<IEnumerable<KIOSK>>> GetKIOSKs()
        {
            // Returns every non-deleted kiosk across all branches, sorted by location.
            return await _context.KIOSKs.Where(m=> m.deleted_flag==false).OrderBy(m=> m.location).ToListAsync();
        }


        [HttpGet("{id}")]
        public async Task<ActionResult<KIOSK>> GetKIOSK(int id)
        {
          // If the context has no KIOSKs set, the endpoint answers 404 instead of throwing on the
          // lookup below.
          if (_context.KIOSKs == null)
          {
              return NotFound();
          }
            // FindAsync looks up the primary key and may answer from entities already tracked by
            // this context. Unlike the list endpoints, it does not check deleted_flag, so a
            // deleted kiosk is still returned by id.
            var kIOSK = await _context.KIOSKs.FindAsync(id);

            if (kIOSK == null)
            {
                return NotFound();
            }

            return kIOSK;
        }

        [HttpGet("Details/{kd_kiosk}")]
        public async Task<ActionResult<DetailsKioskViewModel>> GetDetails( string kd_kiosk)
        {
            if (_context.KIOSKs == null)
            {
                return NotFound();
            }
            // Placeholder objects with id 0 stand in for missing one-to-one rows, so the response
            // carries an object rather than null. The printer placeholder also reports papers_qty
            // 0.
            var dtk = new DetailsKioskViewModel();
            var p = new PRINTER();
            p.id = 0; p.papers_qty = 0;
            var c = new CPU();
            c.id = 0;
            var w = new WEBCAM();
            c.id = 0;
            var u = new UTILIZATION();
            u.id = 0;
            var t = new TONER();
            t.id = 0;
            var pp = new PAPER();
            pp.id = 0;
            var pr = new PRINT();
           
            // When no kiosk matches, the answer is 404.
            var kiosk = await _context.KIOSKs.Where(m => m.kd_kiosk == kd_kiosk).FirstOrDefaultAsync();
            if (kiosk == null)
            {
                return NotFound();
            }
            // Each of these single-row lookups takes the first match with no ordering. If several
            // rows share a kd_kiosk, the database decides which one is returned.
            var printer = await _context.PRINTERs.Where(m => m.kd_kiosk == kd_kiosk  ).FirstOrDefaultAsync();
            var cpu = await _context.CPUs.Where(m => m.kd_kiosk == kd_kiosk ).FirstOrDefaultAsync();
            var webcam = await _context.WEBCAMs.Where(m => m.kd_kiosk == kd_kiosk  ).FirstOrDefaultAsync();
            var utilization = await _context.UTILIZATIONs.Where(m => m.kd_kiosk == kd_kiosk ).FirstOrDefaultAsync();
            // List queries give an empty list, not null, when the kiosk has no rows of that kind.
            var toners = await _context.TONERs.Where(m => m.kd_kiosk == kd_kiosk ).ToListAsync();
            var papers = await _context.PAPERs.Where(m => m.kd_kiosk == kd_kiosk ).ToListAsync();
            var blangkos = await _context.BLANGKOs.Where(m => m.kd_kiosk == kd_kiosk ).ToListAsync();
            // FromSql turns the interpolated kd_kiosk into a query parameter, not inline text. The
            // join returns one row for each user linked to the kiosk through access_group_kiosks.
            var pic = await _context.V_PICs.FromSql($"select agk.id,u.user_id , agk.kd_kiosk , u.username, u.email,u.telepon,u.role from access_group_kiosks agk inner join users u on agk.user_id = u.user_id where kd_kiosk ={kd_kiosk};").ToListAsync();
            // Each print row is unfolded into four rows, one per colour with that colour's toner
            // serial. These are grouped by kiosk, colour and serial to count prints, then
            // left-joined onto toner rows by kiosk and serial, with zero used when there is no
            // match. For example, three prints sharing one sn_black give that black toner
            // jumlah_cetak 3, and an unused toner gets 0.
            var toners2 = await _context.V_TONERs.FromSql($"select t.*, COALESCE(c.jml_cetak,0) jumlah_cetak from toner t left join (select kd_kiosk , color, serial_number_toner, jml_cetak from(select kd_kiosk , color, serial_number_toner, count(serial_number_toner) jml_cetak from(select kd_kiosk,'Black' as color, sn_black as serial_number_toner from print where kd_kiosk={kd_kiosk} union all select kd_kiosk,'Cyan' as color, sn_cyan as serial_number_toner from print where kd_kiosk={kd_kiosk} union all select kd_kiosk,'Magenta' as color, sn_magenta as serial_number_toner from print where kd_kiosk={kd_kiosk} union all select kd_kiosk,'Yellow' as color, sn_yellow as serial_number_toner from print where kd_kiosk={kd_kiosk})x group by kd_kiosk , color, serial_number_toner)cetak) c on t.kd_kiosk = c.kd_kiosk and t.serial_number_toner = c.serial_number_toner where t.kd_kiosk={kd_kiosk} ;").ToListAsync();
            // Each device slot takes the stored row when one exists and otherwise the id-0
            // placeholder built above.
            if (printer != null)
            {
                dtk.printer = printer;
            }
            else
            {
                dtk.printer = p;
            }

            if (cpu != null)
            {
                dtk.cpu = cpu;
            }
            else
            {
                dtk.cpu = c;
            }
            if (webcam != null)
            {
                dtk.webcam = webcam;
            }
            else
            {
                dtk.webcam = w;
            }
            if (utilization != null)
            {
                dtk.utilization = utilization;
            }
            else
            {
                dtk.utilization = u;
            }
            // Only prints not marked is_deleted are included. ToListAsync returns a list, empty
            // when nothing matches, so the check below always passes and prints is always set.
            var print = await _context.PRINTs.Where(m => m.kd_kiosk == kd_kiosk && m.is_deleted == false).ToListAsync();

            if (print != null)
            {
                dtk.prints = print;
            }
            // The collections are copied in as loaded, with no ordering applied.
            dtk.kiosk = kiosk;
            dtk.toners = toners;
            dtk.toners2 = toners2;
            dtk.papers = papers;
            dtk.blangkos = blangkos;
            dtk.pic = pic;

            return dtk;
        }

        /// <summary>
        /// Builds the same view model as Details but skips the toner print-count query. toners2 is
        /// therefore never assigned here.
        /// </summary>
        [HttpGet("GetDetailsKiosks/{kd_kiosk}")]
        public async Task<ActionResult<DetailsKioskViewModel>> GetDetailsKiosks(string kd_kiosk)
        {
            if (_context.KIOSKs == null)
            {
                return NotFound();
            }
            // The id-0 placeholders serve the same role as in Details: they fill device slots that
            // have no stored row.
            var dtk = new DetailsKioskViewModel();
            var p = new PRINTER();
            p.id = 0; p.papers_qty = 0;
            var c = new CPU();
            c.id = 0;
            var w = new WEBCAM();
            c.id = 0;
            var u = new UTILIZATION();
            u.id = 0;
            var t = new TONER();
            t.id = 0;
            var pp = new PAPER();
            pp.id = 0;
            var pr = new PRINT();

            // If no kiosk has this kd_kiosk, the endpoint answers 404 before any related table is
            // queried.
            var kiosk = await _context.KIOSKs.Where(m => m.kd_kiosk == kd_kiosk).FirstOrDefaultAsync();
            if (kiosk == null)
            {
                return NotFound();
            }
            var printer = await _context.PRINTERs.Where(m => m.kd_kiosk == kd_kiosk).FirstOrDefaultAsync();
            var cpu = await _context.CPUs.Where(m => m.kd_kiosk == kd_kiosk).FirstOrDefaultAsync();
            var webcam = await _context.WEBCAMs.Where(m => m.kd_kiosk == kd_kiosk).FirstOrDefaultAsync();
            var utilization = await _context.UTILIZATIONs.Where(m => m.kd_kiosk == kd_kiosk).FirstOrDefaultAsync();
            var toners = await _context.TONERs.Where(m => m.kd_kiosk == kd_kiosk).ToListAsync();
            var papers = await _context.PAPERs.Where(m => m.kd_kiosk == kd_kiosk).ToListAsync();
            var blangkos = await _context.BLANGKOs.Where(m => m.kd_kiosk == kd_kiosk).ToListAsync();
            // This is the same parameterised PIC query as in Details.
            var pic = await _context.V_PICs.FromSql($"select agk.id,u.user_id , agk.kd_kiosk , u.username, u.email,u.telepon,u.role from access_group_kiosks agk inner join users u on agk.user_id = u.user_id where kd_kiosk ={kd_kiosk};").ToListAsync();

            if (printer != null)
            {
                dtk.printer = printer;
            }
            else
            {
                dtk.printer = p;
            }

            if (cpu != null)
            {
                dtk.cpu = cpu;
            }
            else
            {
                dtk.cpu = c;
            }
            if (webcam != null)
            {
                dtk.webcam = webcam;
            }
            else
            {
                dtk.webcam = w;
            }
            if (utilization != null)
            {
                dtk.utilization = utilization;
            }
            else
            {
                dtk.utilization = u;
            }
            // Non-deleted prints are loaded after the device slots are filled. The null check
            // always passes because a list is returned.
            var print = await _context.PRINTs.Where(m => m.kd_kiosk == kd_kiosk && m.is_deleted == false).ToListAsync();

            if (print != null)
            {
                dtk.prints = print;
            }
            dtk.kiosk = kiosk;
            dtk.toners = toners;
            dtk.papers = papers;
            dtk.blangkos = blangkos;
            dtk.pic = pic;

            return dtk;
        }

        /// <summary>
        /// Returns the same view model with blangkos in seq order and without toners2. All queries
        /// run before any view model field is filled.
        /// </summary>
        [HttpGet("GetDetailsMaintenance/{kd_kiosk}")]
        public async Task<ActionResult<DetailsKioskViewModel>> GetDetailsMaintenance(string kd_kiosk)
        {
            if (_context.KIOSKs == null)
            {
                return NotFound();
            }
            var dtk = new DetailsKioskViewModel();
            var p = new PRINTER();
            p.id = 0; p.papers_qty = 0;
            var c = new CPU();
            c.id = 0;
            var w = new WEBCAM();
            c.id = 0;
            var u = new UTILIZATION();
            u.id = 0;
            var t = new TONER();
            t.id = 0;
            var pp = new PAPER();
            pp.id = 0;

            var kiosk = await _context.KIOSKs.Where(m => m.kd_kiosk == kd_kiosk).FirstOrDefaultAsync();
            if (kiosk == null)
            {
                return NotFound();
            }
            var printer = await _context.PRINTERs.Where(m => m.kd_kiosk == kd_kiosk).FirstOrDefaultAsync();
            var cpu = await _context.CPUs.Where(m => m.kd_kiosk == kd_kiosk).FirstOrDefaultAsync();
            var webcam = await _context.WEBCAMs.Where(m => m.kd_kiosk == kd_kiosk).FirstOrDefaultAsync();
            var utilization = await _context.UTILIZATIONs.Where(m => m.kd_kiosk == kd_kiosk).FirstOrDefaultAsync();
            // Toner and paper rows are returned in database order, since no OrderBy is applied.
            var toners = await _context.TONERs.Where(m => m.kd_kiosk == kd_kiosk).ToListAsync();
            var papers = await _context.PAPERs.Where(m => m.kd_kiosk == kd_kiosk).ToListAsync();
            // Only blangkos are sorted here, ascending by seq.
            var blangkos = await _context.BLANGKOs.Where(m => m.kd_kiosk == kd_kiosk).OrderBy(x => x.seq).ToListAsync();
            // Prints are loaded together with the other queries and assigned without a null check,
            // since ToListAsync yields an empty list when there are none.
            var prints = await _context.PRINTs.Where(m => m.kd_kiosk == kd_kiosk && m.is_deleted == false).ToListAsync();
            // The PIC query is the same parameterised join of access_group_kiosks to users used by
            // the other detail endpoints.
            var pic = await _context.V_PICs.FromSql($"select agk.id,u.user_id , agk.kd_kiosk , u.username, u.email,u.telepon,u.role from access_group_kiosks agk inner join users u on agk.user_id = u.user_id where kd_kiosk ={kd_kiosk};").ToListAsync();


            // Missing device rows fall back to the id-0 placeholders, exactly as in the other two
            // detail endpoints.
            if (printer != null)
            {
                dtk.printer = printer;
            }
            else
            {
                dtk.printer = p;
            }

            if (cpu != null)
            {
                dtk.cpu = cpu;
            }
            else
            {
                dtk.cpu = c;
            }
            if (webcam != null)
            {
                dtk.webcam = webcam;
            }
            else
            {
                dtk.webcam = w;
            }
            if (utilization != null)
            {
                dtk.utilization = utilization;
            }
            else
            {
                dtk.utilization = u;
            }
            
            // The kiosk row and every related list are attached last, after all lookups have
            // completed.
            dtk.kiosk = kiosk;
            dtk.toners = toners;
            dtk.papers = papers;
            dtk.blangkos = blangkos;
            dtk.prints = prints;
            dtk.pic = pic;

            return dtk;
        }
    }
}
