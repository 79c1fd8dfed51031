/*
 * Exposes an HTTP API over kiosk activity sessions. Each session is one ACTIVITY row keyed by a
 * generated transaction_id, with a trail of DT_ACTIVITY log rows that share that id. New opens a
 * session, but only for a known kiosk, and sets status 1. Action can be called any number of times
 * and sets status 2. Close ends the session with status 3. Action and Close ignore sessions
 * already at status 3, and Open lists every session not yet closed. Transaction ids come from a
 * counter shared by every instance of the controller in the process.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using SignalBroker.Models;
using SignalBroker.ViewModels;

namespace SignalBroker.Controllers
{
    /// <summary>
    /// [controller] resolves to Activities, so every route here sits under svc/Activities.
    /// </summary>
    [Route("svc/[controller]")]
    [ApiController]
    public class ActivitiesController : ControllerBase
    {
        private readonly SignalDataContext _context;

        public ActivitiesController(SignalDataContext context)
        {
            _context = context;
        }

        [HttpGet]
        public async Task<ActionResult<IEnumerable<ACTIVITY>>> GetActivities()
        {
            if (_context.DOWNTIMEs == null)
            {
                return NotFound();
            }
            // Returns every activity whatever its status, with no filter or paging.
            return await _context.ACTIVITies.ToListAsync();
        }

        [HttpGet("{id}")]
        public async Task<ActionResult<ACTIVITY>> GetActivity(int id)
        {
            if (_context.ACTIVITies == null)
            {
                return NotFound();
            }
            // FindAsync looks up by primary key, and it can return an entity the context already
            // tracks without querying the database.
            var activity = await _context.ACTIVITies.FindAsync(id);

            if (activity == null)
            {
                return NotFound();
            }

            return activity;
        }

        /// <summary>
        /// Looks up by transaction_id rather than by primary key, and returns the session together
        /// with its log trail.
        /// </summary>
        [HttpGet("Details/{transaction_id}")]
        public async Task<ActionResult<ActivitiesViewModel>> GetActivityId(string transaction_id)
        {
            var AVM = new ActivitiesViewModel();
            
            var activity = await _context.ACTIVITies
                .Where(m => m.transaction_id == transaction_id)
                .FirstOrDefaultAsync();
            // Log rows are sorted by id, and the list is empty when the session has no logs.
            var dt_activities = await _context.DT_ACTIVITies
                .Where(m => m.transaction_id == transaction_id)
                .OrderBy(m => m.id)
                .ToListAsync();
            
            AVM.activity = activity;
            AVM.dt_activities = dt_activities;
            
            // Both queries run before this check, so an unknown transaction_id still costs two
            // queries before it yields the 404.
            if (activity == null)
            {
                return NotFound();
            }
            return AVM;
        }

        [HttpGet("Open")]
        public async Task<ActionResult<IEnumerable<ACTIVITY>>> StatusOpen()
        {
            // Status 3 marks a closed session, so for rows written by this controller this returns
            // sessions at status 1 or 2.
            var activity = await _context.ACTIVITies.Where(m => m.status != 3).ToListAsync();
            return activity;
        }

        [HttpPost("New")]
        public async Task<ActionResult<ResponseActivities>> PostNewActivity(NewActivitiesViewModel content)
        {
            var responseMessage = new ResponseActivities();
            // Returning the object through ActionResult gives HTTP 200 on every path, so callers
            // must read code and status in the body. For example, an unknown kiosk comes back with
            // code 404 and status false.
            if (_context.ACTIVITies == null)
            {
                responseMessage.code = 200;
                responseMessage.status = false;
                responseMessage.transaction_id = "";
                responseMessage.message = "Entity set 'ACTIVITies'  is null.";
                return responseMessage;
            }
            
            // kd_kiosk must match an existing KIOSK row; otherwise nothing is created and the 404
            // body below is returned.
            var cek_kiosk = await _context.KIOSKs
                .Where(m => m.kd_kiosk == content.kd_kiosk)
                .FirstOrDefaultAsync();
            
            if (cek_kiosk != null)
            {
                // The id is made before anything is saved and is never checked against stored
                // rows, so its uniqueness rests on getTransactionId.
                var transaction_id = getTransactionId();
                var activity = new ACTIVITY();
                activity.transaction_id = transaction_id;
                activity.client_id = content.client_id;
                activity.kd_kiosk = content.kd_kiosk;
                activity.status_activity = "Start";
                activity.status = 1;
                activity.created_at = DateTime.Now;
                _context.ACTIVITies.Add(activity);
                // The activity is saved in its own SaveChangesAsync before its first log row is
                // added.
                await _context.SaveChangesAsync();
                
                // Every new session starts with the same fixed entry: module E-KTP Reader, status
                // Start.
                var log = new DT_ACTIVITY();
                log.transaction_id = transaction_id;
                log.module = "E-KTP Reader";
                log.status = "Start";
                log.remark = "Start scan e-ktp";
                log.created_at = DateTime.Now;
                _context.DT_ACTIVITies.Add(log);
                await _context.SaveChangesAsync();
                
                responseMessage.code = 201;
                responseMessage.status = true;
                responseMessage.transaction_id = transaction_id;
                responseMessage.message = "Create Activities success";
                
                return responseMessage;
            }
            responseMessage.code = 404;
            responseMessage.status = false;
            responseMessage.transaction_id = "";
            responseMessage.message = "Kiosk notfound";
            return responseMessage;
        }
        
        [HttpPost("Action")]
        public async Task<ActionResult<ResponseActivities>> PostAction(ActionActivityViewModel content){
            var responseMessage = new ResponseActivities();
            if (_context.DT_ACTIVITies == null)
            {
                responseMessage.code = 200;
                responseMessage.status = false;
                responseMessage.message = "Entity DT_ACTIVITies  is null.";
                return responseMessage;
            }

            // A match needs both transaction_id and kd_kiosk to fit, and the session must not be
            // closed. A wrong kiosk and a closed session therefore both end in the 404 body.
            var activity = await _context.ACTIVITies
                .Where(m => m.transaction_id == content.transaction_id
                            && m.kd_kiosk == content.kd_kiosk
                            && m.status != 3)
                .FirstOrDefaultAsync();
            if (activity != null)
            {
                activity.status_activity = content.status_activity;
                // Any action sets status 2, even when it is already 2, and status_activity takes
                // whatever text the caller sends.
                activity.status = 2;
                activity.created_at = activity.created_at;
                // last_updated_at keeps the previous updated_at; on the first action this is
                // whatever New left there, since New never sets updated_at.
                activity.last_updated_at = activity.updated_at;
                activity.updated_at = DateTime.Now;
                await _context.SaveChangesAsync();
                
                // Each action appends one log row that carries the caller's module, status and
                // remark.
                var log_dt = new DT_ACTIVITY();
                log_dt.transaction_id = activity.transaction_id;
                log_dt.module = content.module;
                log_dt.status = content.status_activity;
                log_dt.remark = content.remark;
                log_dt.created_at = DateTime.Now;
                _context.DT_ACTIVITies.Add(log_dt);
                await _context.SaveChangesAsync();
                
                responseMessage.code = 201;
                responseMessage.status = true;
                responseMessage.transaction_id = activity.transaction_id;
                responseMessage.message = "Update Activities success";
                
                return responseMessage;
            }
            responseMessage.code = 404;
            responseMessage.status = false;
            responseMessage.message = "Activities notfound";
            return responseMessage;
        }
        
        [HttpPost("Close")]
        public async Task<ActionResult<ResponseMessage>> PostFinishActivity(CloseActivitiesViewModel content){
            var responseMessage = new ResponseMessage();
            if (_context.ACTIVITies == null)
            {
                responseMessage.code = 200;
                responseMessage.status = false;
                responseMessage.message = "Entity ACTIVITies  is null.";
                return responseMessage;
            }

            // Uses the same match rule as Action, so a second Close on the same session finds
            // nothing and returns the 404 body.
            var activity = await _context.ACTIVITies
                .Where(m => m.transaction_id == content.transaction_id && 
                            m.kd_kiosk == content.kd_kiosk && m.status != 3)
                .FirstOrDefaultAsync();
            if (activity != null)
            {
                // Status 3 is final: from here on Action, Close and Open all pass over this
                // session.
                activity.status = 3;
                activity.status_activity = "Closed";
                activity.closed_at = DateTime.Now;
                await _context.SaveChangesAsync();
                
                // Two log rows follow: first the caller's own status and remark, then a fixed
                // Closed entry, so a closed trail always ends with Closed.
                var log = new DT_ACTIVITY();
                log.transaction_id = activity.transaction_id;
                log.module = content.module;
                log.status = content.status_activity;
                log.remark = content.remark;
                log.created_at = DateTime.Now;
                _context.DT_ACTIVITies.Add(log);
                await _context.SaveChangesAsync();
                
                var log_dt = new DT_ACTIVITY();
                log_dt.transaction_id = activity.transaction_id;
                log_dt.module = content.module;
                log_dt.status = "Closed";
                log_dt.remark = "Closed";
                log_dt.created_at = DateTime.Now;
                _context.DT_ACTIVITies.Add(log_dt);
                await _context.SaveChangesAsync();
                
                responseMessage.code = 201;
                responseMessage.status = true;
                responseMessage.message = "Close Activities success";
                
                return responseMessage;
            }
            responseMessage.code = 404;
            responseMessage.status = false;
            responseMessage.message = "Activities notfound";
            return responseMessage;
        }
        
        /// <summary>
        /// Both fields are static, so the lock and the last issued value are shared by all requests
        /// in the process. The counter starts at zero each time the process starts.
        /// </summary>
        private static readonly object transactionIdLock = new object();
        private static long lastTransactionId;

        private string getTransactionId()
        {
            // Milliseconds since 2020 in hex; a session in the millisecond of the last one takes the
            // next number.
            var baseTime = new DateTime(2020, 1, 1).Ticks;
            var millisecondsSinceBase = (DateTime.Now.Ticks - baseTime) / TimeSpan.TicksPerMillisecond;
            // Taking the larger of the clock value and last + 1 keeps ids strictly increasing
            // within the process. If two calls both compute 1000, the first gets 1000 and the
            // second 1001, and a clock that steps back also continues from last + 1.
            lock (transactionIdLock) millisecondsSinceBase = lastTransactionId = Math.Max(millisecondsSinceBase, lastTransactionId + 1);
            // The value is written as upper-case hex with no padding, so 1001 becomes 3E9.
            var transaction_id = millisecondsSinceBase.ToString("x").ToUpper();
            return transaction_id;
        }
    }
}
