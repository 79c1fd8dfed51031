/*
 * Lets signed-in users report a kiosk's resource and device readings, and lists every stored
 * reading. A POST finds the existing UTILIZATION row by kd_kiosk, copies the reported values onto
 * it, moves the old update time into last_updated_at, and saves. A GET reads the whole table. Both
 * actions use the injected database context and do not depend on each other.
 */
using SignalBroker.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using SignalBroker.ViewModels;

namespace SignalBroker.Controllers
{
    /// <summary>
    /// Roles is split on commas and trimmed, so a caller in any one of the four roles passes. The
    /// route resolves to svc/Utilization.
    /// </summary>
    [Authorize(Roles = "sa, admin, user, engineer")]
    [Route("svc/[controller]")]
    [ApiController]
    public class UtilizationController : ControllerBase
    {
        private readonly SignalDataContext _context;
        private readonly AppSettings _options;

        public UtilizationController(SignalDataContext context, IOptions<AppSettings> options)
        {
            _context = context;
            _options = options.Value;
        }

        [HttpPost]
        public async Task<ActionResult<ResponseMessage>> PostUtilization(UTILIZATION uTILIZATION)
        {
            ResponseMessage responseMessage = new ResponseMessage();
            if (_context.UTILIZATIONs == null)
            {
                responseMessage.code = 200;
                responseMessage.status = false;
                responseMessage.message = "Entity set 'SignalDataContext.UTILIZATIONs'  is null.";
                return responseMessage;
            }
            // Only an existing row is updated and no row is created here, so a kiosk must already
            // have one. If several rows share kd_kiosk, only the first one returned is changed.
            var utilization = await _context.UTILIZATIONs.Where(m => m.kd_kiosk == uTILIZATION.kd_kiosk).FirstOrDefaultAsync();
            if (utilization == null)
            {
                // This 404 travels in the body only. The HTTP status stays 200 because the message
                // is returned as a value.
                responseMessage.code = 404;
                responseMessage.status = false;
                responseMessage.message = "Kiosk notfound";
                return responseMessage;
            }
            // Only these nine readings come from the request; kd_kiosk and any other columns keep
            // their stored values.
            utilization.cpu = uTILIZATION.cpu;
            utilization.ram = uTILIZATION.ram;
            utilization.disk = uTILIZATION.disk;
            utilization.network = uTILIZATION.network;
            utilization.status_webcam = uTILIZATION.status_webcam;
            utilization.status_camera_ocr = uTILIZATION.status_camera_ocr;
            utilization.status_ektp_reader = uTILIZATION.status_ektp_reader;
            utilization.api_connetcion = uTILIZATION.api_connetcion;
            utilization.bandwith_internet = uTILIZATION.bandwith_internet;
            // This must run before updated_at is overwritten, so that last_updated_at keeps the
            // previous report time.
            utilization.last_updated_at = utilization.updated_at;
            utilization.updated_at = DateTime.Now;
            // The row was loaded through the context and is tracked, so saving issues an update of
            // the changed columns.
            await _context.SaveChangesAsync();
            responseMessage.code = 200;
            responseMessage.status = true;
            responseMessage.message = "Update Utilization success";
            return responseMessage;
        }
        [HttpGet]
        public async Task<ActionResult<IEnumerable<UTILIZATION>>> GettAllData()
        {
            if (_context.UTILIZATIONs == null)
            {
                return NotFound();
            }
            var _data = await _context.UTILIZATIONs.ToListAsync();
            return _data;
        }
    }
}
