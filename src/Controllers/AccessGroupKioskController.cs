/*
 * Exposes HTTP endpoints under svc/AccessGroupKiosk for reading, creating, updating and deleting
 * ACCESS_GROUP_KIOSK rows, each pairing a kd_kiosk with a user_id. Every action works directly on
 * the ACCESS_GROUP_KIOSKs set of the injected SignalDataContext and returns the stored entities as
 * results. Reads always sort by id. Writes are saved at once with SaveChangesAsync, so each call
 * is its own unit of work and calls need no particular order.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.IdentityModel.Tokens;
using SignalBroker.Models;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Security.Claims;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;

namespace SignalBroker.Controllers
{
    /// <summary>
    /// Callers must hold one of the roles sa, admin, user or engineer. This rule covers every
    /// action, so any of those roles may also write and delete.
    /// </summary>
    [Authorize(Roles = "sa, admin, user, engineer")]
    [Route("svc/[controller]")]
    [ApiController]
    public class AccessGroupKioskController : ControllerBase
    {
        /// <summary>
        /// Shared by every action; all reads and writes go through its ACCESS_GROUP_KIOSKs set.
        /// </summary>
        private readonly SignalDataContext _context;
        private readonly AppSettings _options;

        public AccessGroupKioskController(SignalDataContext context, IOptions<AppSettings> options)
        {
            _context = context;
            _options = options.Value;
        }

        #region proses
        [HttpGet]
        public async Task<ActionResult<IEnumerable<ACCESS_GROUP_KIOSK>>> GetAllData()
        {
            // Every action starts with this guard and answers 404 with no body when the set is
            // null, before any query runs.
            if (_context.ACCESS_GROUP_KIOSKs == null)
            {
                return NotFound();
            }

            return await _context.ACCESS_GROUP_KIOSKs.OrderBy(x => x.id).ToListAsync();
        }

        [HttpGet("GetDataById/{id}")]
        public async Task<ActionResult<ACCESS_GROUP_KIOSK>> GetDataById(int id)
        {
            if (_context.ACCESS_GROUP_KIOSKs == null)
            {
                return NotFound();
            }

            // FindAsync looks up the primary key, returning an entity the context already tracks
            // without a query, and otherwise fetching it from the database.
            var accessGroup = await _context.ACCESS_GROUP_KIOSKs.FindAsync(id);

            if (accessGroup == null)
            {
                return NotFound($"Access group kiosk with ID {id} not found.");
            }

            return Ok(accessGroup);
        }

        [HttpGet("GetDataByKdKiosk/{kd_kiosk}")]
        public async Task<ActionResult<IEnumerable<ACCESS_GROUP_KIOSK>>> GetDataByKdKiosk(string kd_kiosk)
        {
            if (_context.ACCESS_GROUP_KIOSKs == null)
            {
                return NotFound();
            }

            // Matches kd_kiosk exactly. When nothing matches, the list is empty and the caller
            // gets 200 with an empty array.
            var accessGroups = await _context.ACCESS_GROUP_KIOSKs.Where(x => x.kd_kiosk == kd_kiosk).OrderBy(x => x.id).ToListAsync();

            if (accessGroups == null)
            {
                return NotFound("Access group kiosk with Kd Kiosk : " + kd_kiosk + " not found.");
            }

            return Ok(accessGroups);
        }

        [HttpGet("GetDataByUserId/{user_id}")]
        public async Task<ActionResult<IEnumerable<ACCESS_GROUP_KIOSK>>> GetDataByUserId(string user_id)
        {
            if (_context.ACCESS_GROUP_KIOSKs == null)
            {
                return NotFound();
            }

            var accessGroups = await _context.ACCESS_GROUP_KIOSKs.Where(x => x.user_id == user_id).OrderBy(x => x.id).ToListAsync();

            if (accessGroups == null)
            {
                return NotFound("Access group kiosk with user id : " + user_id + " not found.");
            }

            return Ok(accessGroups);
        }

        [HttpPost("PostData")]
        public async Task<ActionResult<ACCESS_GROUP_KIOSK>> PostData(ACCESS_GROUP_KIOSK param)
        {
            if (_context.ACCESS_GROUP_KIOSKs == null)
            {
                return NotFound();
            }

            // auto ids: numbered by the database
            param.id = 0;

            // After SaveChangesAsync, the key generated by the database is written back into
            // param, so the returned object carries its new id; for example, 0 becomes 15.
            _context.ACCESS_GROUP_KIOSKs.Add(param);
            await _context.SaveChangesAsync();

            return Ok(param);
        }

        [HttpPut("UpdateData")]
        public async Task<ActionResult<ACCESS_GROUP_KIOSK>> UpdateData([FromBody] ACCESS_GROUP_KIOSK param)
        {
            if (param == null)
            {
                return BadRequest("param not null");
            }

            // The loaded entity is tracked, so the assignments below are detected as changes and
            // SaveChangesAsync issues an UPDATE for those columns.
            var existData = await _context.ACCESS_GROUP_KIOSKs.FirstOrDefaultAsync(x => x.id == param.id);
            if (existData == null)
            {
                return NotFound("Data not found");
            }

            // Only kd_kiosk and user_id are copied; other fields of param are ignored, and id
            // selects the row but is never changed.
            existData.kd_kiosk = param.kd_kiosk;
            existData.user_id = param.user_id;

            try
            {
                await _context.SaveChangesAsync();
                return Ok(existData);
            }
            catch (Exception ex)
            {
                // Save failures, such as constraint errors, come back as 400 with the exception
                // message instead of propagating.
                return BadRequest("Error updating data: " + ex.Message);
            }
        }

        [HttpDelete("DeleteData/{id}")]
        public async Task<ActionResult> DeletedData(int id)
        {
            if (_context.ACCESS_GROUP_KIOSKs == null)
            {
                return NotFound();
            }

            var accessGroup = await _context.ACCESS_GROUP_KIOSKs.FirstOrDefaultAsync(x => x.id == id);

            if (accessGroup == null)
            {
                return NotFound($"Access group kiosk with ID {id} not found.");
            }

            // Marks the tracked row as deleted; the DELETE runs at SaveChangesAsync, and the
            // response is a plain text confirmation.
            _context.Remove(accessGroup);
            await _context.SaveChangesAsync();

            return Ok($"Access group kiosk with ID {id} has been deleted successfully.");
        }
        #endregion
    }
}
