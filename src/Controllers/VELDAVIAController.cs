/*
 * Provides JSON REST endpoints under the svc/ prefix that list, fetch by key, insert, update and
 * delete rows in two SignalDataContext tables, with one controller per table. Each controller
 * receives the context and AppSettings through constructor injection and works on the table's
 * DbSet. An insert assigns the new id itself as the current highest id plus one, and an update
 * copies chosen fields onto the tracked row before saving. The first three classes are plain
 * property holders for a login-style response: an error flag, a message, and a user payload that
 * carries a token with its expiry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using System.Threading.Tasks;
using Microsoft.Extensions.Options;
using SignalBroker.Models;
using System.Net.Mail;
using BCrypt.Net;

namespace SignalBroker.Controllers
{
    /// <summary>
    /// Response envelope. The message is typed object, so any serializable value can be returned in
    /// it.
    /// </summary>
    public class RespLoginVeldavia
    {
        public Boolean error { get; set; }
        public object message { get; set; }
        public Data data { get; set; }
    }
    public class Data
    {
        public string username { get; set; }

        public string kode { get; set; }

        /// <summary>
        /// Nested token holding the access token string and the moment it expires.
        /// </summary>
        public Token token { get; set; }
    }

    public class Token
    {
        public string accessToken { get; set; }
        public DateTime expiredIn { get; set; }
    }
    /// <summary>
    /// Only authenticated callers in one of these roles get through. The route resolves to
    /// svc/RoleUser, because [controller] drops the Controller suffix.
    /// </summary>
    [Authorize(Roles = "sa, admin, user, engineer")]
    [Route("svc/[controller]")]
    [ApiController]
    public class RoleUserController : ControllerBase
    {
        private readonly SignalDataContext _context;
        private readonly AppSettings _options;
        public RoleUserController(SignalDataContext context, IOptions<AppSettings> options)
        {
            _context = context;
            _options = options.Value;
        }

        [HttpGet("GetAllData")]
        public async Task<ActionResult<IEnumerable<ROLE_USER>>> GetAllData()
        {
            Console.WriteLine(_context.ROLE_USERs);
            // When the DbSet is null the endpoint answers 404 instead of throwing on the query
            // below.
            if (_context.ROLE_USERs == null)
            {
                return NotFound();
            }
            var roleGets = await _context.ROLE_USERs.ToListAsync();
            return Ok(roleGets);
        }

        [HttpGet("GetDataById/{id}")]
        public async Task<ActionResult<ROLE_USER>> GetDataById(int id)
        {
            if (_context.ROLE_USERs == null)
            {
                return NotFound();
            }
            var roleGet = await _context.ROLE_USERs.FindAsync(id);
            if (roleGet == null)
            {
                return NotFound($"Role with ID {id} not found.");
            }

            return Ok(roleGet);
        }

        [HttpPost("PostData")]
        public async Task<ActionResult<ROLE_USER>> PostData(ROLE_USER param)
        {
            if (_context.ROLE_USERs == null)
            {
                return NotFound();
            }
            // Stays 1 when the table is empty.
            var maxIds = 1;

            // For an empty table FirstOrDefaultAsync yields 0, so the id stays 1. If the highest
            // id is 7, the new row gets 8. Any id the client sent is overwritten.
            var maxId = await _context.ROLE_USERs.OrderByDescending(x => x.id).Select(x => x.id).FirstOrDefaultAsync();
            if (maxId > 0)
            {
                maxIds = maxId + 1;
            }

            param.id = maxIds;
            _context.ROLE_USERs.Add(param);
            await _context.SaveChangesAsync();

            return Ok(param);
        }

        [HttpPut("UpdateData")]
        public async Task<ActionResult<ROLE_USER>> UpdateData([FromBody] ROLE_USER param)
        {
            if (param == null)
            {
                return BadRequest("param not null");
            }

            // The key comes from the request body, not the route.
            var existData = await _context.ROLE_USERs.FirstOrDefaultAsync(x => x.id == param.id);

            if (existData == null)
            {
                return NotFound("Data not found");
            }

            // Only these four fields are copied, so other columns keep their stored values.
            // updated_at is taken from the caller as given.
            existData.role_name = param.role_name;
            existData.description = param.description;
            existData.updated_by = param.updated_by;
            existData.updated_at = param.updated_at;

            // A save failure becomes a 400 response that carries the exception message.
            try
            {
                await _context.SaveChangesAsync();
                return Ok(existData);
            }
            catch (Exception e)
            {
                return BadRequest("Error updating data: " + e.Message);
            }
        }

        /// <summary>
        /// The route segment is DeletedData. A missing id returns 404 before anything is removed.
        /// </summary>
        [HttpDelete("DeletedData/{id}")]
        public async Task<ActionResult> DeletedData(int id)
        {
            var roleToDelete = await _context.ROLE_USERs.FirstOrDefaultAsync(x => x.id == id);

            if (roleToDelete == null)
            {
                return NotFound($"Role with ID {id} not found.");
            }

            _context.ROLE_USERs.Remove(roleToDelete);
            await _context.SaveChangesAsync();

            return Ok($"Role with ID {id} has been deleted successfully.");
        }
    }

    /// <summary>
    /// This role list also admits verifikator. The route resolves to svc/StatusUlangCetak.
    /// </summary>
    [Authorize(Roles = "sa, admin, user, engineer, verifikator")]
    [Route("svc/[controller]")]
    [ApiController]
    public class StatusUlangCetakController : ControllerBase
    {
        private readonly SignalDataContext _context;
        private readonly AppSettings _options;
        public StatusUlangCetakController(SignalDataContext context, IOptions<AppSettings> options)
        {
            _context = context;
            _options = options.Value;
        }

        [HttpGet("GetAllData")]
        public async Task<ActionResult<IEnumerable<STATUS_ULANG_CETAK>>> GetAllData()
        {
            if (_context.STATUS_ULANG_CETAKs == null)
            {
                return NotFound();
            }
            var _statusUlangCetak = await _context.STATUS_ULANG_CETAKs.ToListAsync();
            return Ok(_statusUlangCetak);
        }

        [HttpGet("GetStatusReportUlangCetak")]
        public async Task<ActionResult<IEnumerable<STATUS_ULANG_CETAK>>> GetStatusReportUlangCetak()
        {
            if (_context.STATUS_ULANG_CETAKs == null)
            {
                return NotFound();
            }
            // Keeps only rows with id above 1. For ids 1, 2 and 3 it returns 2 and 3.
            var _statusUlangCetak = await _context.STATUS_ULANG_CETAKs.Where(x => x.id > 1).ToListAsync();
            return Ok(_statusUlangCetak);
        }

        [HttpGet("GetDataById/{id}")]
        public async Task<ActionResult<STATUS_ULANG_CETAK>> GetDataById(int id)
        {
            if (_context.STATUS_ULANG_CETAKs == null)
            {
                return NotFound();
            }
            var data = await _context.STATUS_ULANG_CETAKs.FindAsync(id);
            if (data == null)
            {
                return NotFound($"Status ulang cetak with ID {id} not found.");
            }
            return Ok(data);
        }

        [HttpPost("PostData")]
        public async Task<ActionResult<STATUS_ULANG_CETAK>> PostData(STATUS_ULANG_CETAK param)
        {
            if (_context.STATUS_ULANG_CETAKs == null)
            {
                return NotFound();
            }
            var idMax = 1;

            // Uses the same next-id rule as RoleUserController.PostData: highest id plus one, or 1
            // when the table is empty.
            var maxId = await _context.STATUS_ULANG_CETAKs.OrderByDescending(x => x.id).Select(x => x.id).FirstOrDefaultAsync();
            if (maxId > 0)
            {
                idMax = maxId + 1;
            }

            param.id = idMax;
            _context.STATUS_ULANG_CETAKs.Add(param);
            await _context.SaveChangesAsync();

            return Ok(param);
        }
        /// <summary>
        /// The key is taken from the route, so any id in the body is ignored.
        /// </summary>
        [HttpPut("UpdateData/{id}")]
        public async Task<ActionResult<STATUS_ULANG_CETAK>> UpdateData(int id, STATUS_ULANG_CETAK param)
        {
            var existData = await _context.STATUS_ULANG_CETAKs.FindAsync(id);
            if (existData == null)
            {
                return NotFound($"Status ulang cetak with ID {id} not found.");
            }

            existData.status = param.status;
            existData.description = param.description;
            existData.updated_by = param.updated_by;
            // The timestamp is set on the server from local time, unlike
            // RoleUserController.UpdateData, which stores the caller's value.
            existData.updated_at = DateTime.Now;

            // This save has no try/catch, so a database error propagates out of the action.
            await _context.SaveChangesAsync();
            return Ok(existData);
        }

        [HttpDelete("DeleteData/{id}")]
        public async Task<IActionResult> DeleteData(int id)
        {
            var dataToDelete = await _context.STATUS_ULANG_CETAKs.FirstOrDefaultAsync(x => x.id == id);
            if (dataToDelete == null)
            {
                return NotFound($"Status ulang cetak with ID {id} not found.");
            }

            _context.STATUS_ULANG_CETAKs.Remove(dataToDelete);
            await _context.SaveChangesAsync();

            // Returns an object serialized with a Message property, while the role delete returns
            // a bare string.
            return Ok(new { Message = $"Status ulang cetak with ID {id} has been deleted." });
        }
    }
}
