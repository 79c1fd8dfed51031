/*
 * Exposes create, read, update and delete endpoints over the access log table through the Entity
 * Framework Core context. Reads return either the whole table or one row by key. Create copies a
 * fixed set of fields into a new entity and stamps the creation time on the server. Update
 * overwrites those same fields on the stored row, leaving the creation time alone. Deletes work on
 * a single id or an inclusive id range, and any exception while deleting becomes a 400 response.
 */
namespace SignalBroker.Controllers
{
    using System;
    using System.Linq;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.EntityFrameworkCore;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Http;
    using SignalBroker.Models;
    using Microsoft.Extensions.Options;

    [Route("svc/[controller]")]
    [ApiController]
    public class LogAccessController : ControllerBase
    {
        private readonly SignalDataContext _context;
        private readonly AppSettings _options;
        
        public LogAccessController(SignalDataContext context,IOptions<AppSettings> options)
        {
            this._context = context;
            _options = options.Value;
        }

        //GET : svc/LogAccess
        [HttpGet]
        public async Task<ActionResult<IEnumerable<LOG_ACCESS>>> GetAllData()
        {
            // When the context exposes no set, this returns 404 rather than an empty list.
            if (_context.LOG_ACCESSs == null)
            {
                return NotFound();
            }

            // Loads every row into memory in one query, with no paging or filtering.
            List<LOG_ACCESS> data = await _context.LOG_ACCESSs.ToListAsync();
            return data;
        }

        //GET : svc/LogAccess/GetDataById/1
        [HttpGet("GetDataById/{id}")]
        public async Task<ActionResult<LOG_ACCESS>> GetDataById(int id)
        {
            if (_context.LOG_ACCESSs == null)
                return NotFound();

            // FindAsync looks up by primary key and checks entities this context already tracks
            // before it queries the database.
            LOG_ACCESS? foundItem = await _context.LOG_ACCESSs.FindAsync(id);

            if (foundItem == null)
            {
                return NotFound($"Access log with ID {id} not found.");
            }

            return Ok(foundItem);
        }

       [HttpPost("PostData")]
       public async Task<ActionResult<LOG_ACCESS>> PostData(LOG_ACCESS param)
       {
            // Only the fields listed below are copied, so any id or created_at sent in the body is
            // ignored.
            LOG_ACCESS data = new LOG_ACCESS();
            data.branch_id = param.branch_id;
            data.user_id = param.user_id;
            data.username = param.username;
            data.email = param.email;
            data.role = param.role;
            data.logintype = param.logintype;
            data.endpoint = param.endpoint;
            // The timestamp uses the server's local time, not UTC.
            data.created_at = DateTime.Now;

            _context.LOG_ACCESSs.Add(data);
            await _context.SaveChangesAsync();
            return Ok(data);
        }

        [HttpPut("UpdateData/{id}")]
        public async Task<ActionResult<LOG_ACCESS>> UpdateData(int id, LOG_ACCESS param)
        {
            // FindAsync returns a tracked entity, so assigning its properties below is enough for
            // SaveChangesAsync to write the update.
            LOG_ACCESS? data = await _context.LOG_ACCESSs.FindAsync(id);

            if (data == null)
            {
                return NotFound($"Log access with ID {id} not found.");
            }

            // The route id picks the row, and any id in the body is not used; created_at keeps its
            // stored value.
            data.branch_id = param.branch_id;
            data.username = param.username;
            data.email = param.email;
            data.role   = param.role;
            data.logintype = param.logintype;
            data.endpoint = param.endpoint;
            data.user_id = param.user_id;

            await _context.SaveChangesAsync();
            return Ok(data);
        }

        // DELETE : svc/LogAccess/DeleteById/1
        [HttpDelete("DeleteById/{id}")]
        public async Task<ActionResult<bool>> DeleteById(int id)
        {
            try
            {
                var data = await _context.LOG_ACCESSs.FirstOrDefaultAsync(x => x.id == id);

                if (data == null)
                {
                    return NotFound($"No log access found in id : {id}.");
                }

                _context.LOG_ACCESSs.Remove(data);
                await _context.SaveChangesAsync();
                return Ok(true);
            }
            catch (Exception ex)
            {
                // A failure in either the lookup or the save is reported as 400 with the exception
                // message.
                return BadRequest("Error deleting log access id: " + ex.Message);
            }
        }

        // DELETE : svc/LogAccess/DeleteRange/1/10
        [HttpDelete("DeleteRange/{startId}/{endId}")]
        public async Task<ActionResult<bool>> DeleteRange(int startId, int endId)
        {
            try
            {
                // Both ends are inclusive, so 1/10 removes ids 1 through 10 where they exist. If
                // startId is greater than endId, nothing matches and the method returns 404.
                var data = await _context.LOG_ACCESSs.Where(x => x.id >= startId && x.id <= endId).ToListAsync();

                // Count is the check that matters here, since ToListAsync returns a list.
                if (data == null || data.Count == 0)
                {
                    return NotFound($"No log access found in the range {startId} to {endId}.");
                }

                // RemoveRange marks every loaded row as deleted, and the single save below applies
                // them together.
                _context.LOG_ACCESSs.RemoveRange(data);
                await _context.SaveChangesAsync();
                return Ok(true);
            }
            catch (Exception ex)
            {
                return BadRequest("Error deleting log access range: " + ex.Message);
            }
        }
    }
}
