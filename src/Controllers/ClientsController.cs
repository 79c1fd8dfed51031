/*
 * Exposes client records over HTTP under svc/Clients, reading and writing them through the
 * injected SignalDataContext. The read endpoints return all clients, the clients of one branch, or
 * one client by its numeric id. A properties endpoint bundles the lookup lists that a client form
 * needs. Updates find the stored record by its client_id string once the route id matches the
 * body's id. Creation assigns a fresh hex client_id and timestamps before saving.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Data;
using System.Security.Claims;
using Npgsql;
using BCrypt.Net;
using SignalBroker;
using SignalBroker.Models;
using SignalBroker.ViewModels;
using System.Text.Json;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace SignalBroker.Controllers
{
    [Route("svc/[controller]")]
    [ApiController]
    public class ClientsController : ControllerBase
    {
        /// <summary>
        /// Every action in this controller queries and saves through this context, which the
        /// constructor receives.
        /// </summary>
        private readonly SignalDataContext _context;

        public ClientsController(SignalDataContext context)
        {
            _context = context;
        }

        // GET: svc/Clients
        [HttpGet]
        public async Task<ActionResult<IEnumerable<CLIENT>>> GetCLIENTs()
        {
            var claimsIdentity = this.HttpContext.User.Identity as ClaimsIdentity;
            if (claimsIdentity != null)
            {
                var tokenId = claimsIdentity.FindFirst("jti").Value;
                var userId = claimsIdentity.FindFirst("user_id").Value;
                var username = claimsIdentity.FindFirst("username").Value;
                var iss = claimsIdentity.FindFirst("iss").Value;
                var aud = claimsIdentity.FindFirst("aud").Value;
            }
            // ToListAsync yields a list that is empty when the table has no rows, so that case
            // returns an empty array with status 200.
            var cLIENT = await _context.CLIENTs
                .ToListAsync();
            if (cLIENT == null)
            {
                return NotFound();
            }

            return cLIENT;
        }

        // GET: svc/Clients/kantorid/{kantorid}
        [HttpGet("kantorid/{kantorid}")]
        public async Task<ActionResult<IEnumerable<CLIENT>>> GetCLIENTKantors(string kantorid)
        {
            var claimsIdentity = this.HttpContext.User.Identity as ClaimsIdentity;
            // Compares branch_id for plain equality, without folding case; GetCLIENTBranch below
            // lowers both sides instead.
            var cLIENT = await _context.CLIENTs.Where(m => m.branch_id == kantorid)
                .ToListAsync();
            if (cLIENT == null)
            {
                return NotFound();
            }
            return cLIENT;
        }

        [HttpGet("BranchId/{branch_id}")]
        public async Task<ActionResult<IEnumerable<CLIENT>>> GetCLIENTBranch(string branch_id)
        {
            var claimsIdentity = this.HttpContext.User.Identity as ClaimsIdentity;
            // Both sides are lowered, so a route value of "br01" and a stored "BR01" select the
            // same clients.
            var cLIENT = await _context.CLIENTs.Where(m => m.branch_id.ToLower() == branch_id.ToLower())
                .ToListAsync();
            if (cLIENT == null)
            {
                return NotFound();
            }

            return cLIENT;
        }

        // GET: svc/Clients/5
        [HttpGet("{id}")]
        public async Task<ActionResult<CLIENT>> GetCLIENT(int id)
        {
            // Looks up the numeric id key, not the client_id string that edits match on.
            var cLIENT = await _context.CLIENTs.FirstOrDefaultAsync(m => m.id == id);

            if (cLIENT == null)
            {
                return NotFound();
            }

            return cLIENT;
        }

        [HttpGet("Properties/{id}")]
        public async Task<ActionResult<ClientDTO>> GetProperties(int id)
        {
            ClientDTO cdto = new ClientDTO();
            List<BRANCH> branch_list;
            List<MSFIELD> client_mode_list;
            List<MSFIELD> client_type_list;
            // An id of 0 stands for a client that does not exist yet, so only the lookup lists are
            // filled and branch is left null.
            if (id != 0)
            {
                CLIENT client = await _context.CLIENTs.FirstOrDefaultAsync(m => m.id == id);
                if (client == null)
                {
                    return NotFound();
                }
                // Finds the branch whose branch_id equals the client's; if none matches, branch is
                // null and the response is still returned.
                BRANCH branch = await _context.BRANCHes.FirstOrDefaultAsync(m => m.branch_id == client.branch_id);
                // Only branches with status 1 are offered in the list.
                branch_list = await _context.BRANCHes.Where(m => m.status == 1).ToListAsync();
                // The filter fixes field_key to one value, so OrderBy on it changes nothing and
                // the items end up ordered by seq.
                client_mode_list = await _context.MSFIELDs.Where(m => m.field_key == "client_mode" && m.status == 1).OrderBy(m => m.field_key).ThenBy(m => m.seq).ToListAsync();
                client_type_list = await _context.MSFIELDs.Where(m => m.field_key == "client_type" && m.status == 1).OrderBy(m => m.field_key).ThenBy(m => m.seq).ToListAsync();
                List<MSFIELD> group_client_list = await _context.MSFIELDs.Where(m => m.field_key == "group_client" && m.status == 1).OrderBy(m => m.field_key).ThenBy(m => m.seq).ToListAsync();

                cdto.branch = branch;
                cdto.branch_list = branch_list;
                cdto.client_mode_list = client_mode_list;
                cdto.client_type_list = client_type_list;
                cdto.group_client_list = group_client_list;
            }
            else
            {
                branch_list = await _context.BRANCHes.Where(m => m.status == 1).ToListAsync();
                client_mode_list = await _context.MSFIELDs.Where(m => m.field_key == "client_mode" && m.status == 1).OrderBy(m => m.field_key).ThenBy(m => m.seq).ToListAsync();
                client_type_list = await _context.MSFIELDs.Where(m => m.field_key == "client_type" && m.status == 1).OrderBy(m => m.field_key).ThenBy(m => m.seq).ToListAsync();
                List<MSFIELD> group_client_list = await _context.MSFIELDs.Where(m => m.field_key == "group_client" && m.status == 1).OrderBy(m => m.field_key).ThenBy(m => m.seq).ToListAsync();

                cdto.branch = null;
                cdto.branch_list = branch_list;
                cdto.client_mode_list = client_mode_list;
                cdto.client_type_list = client_type_list;
                cdto.group_client_list = group_client_list;
            }
            return cdto;
        }

        // POST: svc/Clients/Edit/5
        [HttpPost("Edit/{id}")]
        public async Task<IActionResult> PutCLIENT(int id, CLIENT cLIENT)
        {
            // The route id and the body's id must agree, otherwise the request fails with 400
            // before any database access.
            if (id != cLIENT.id)
            {
                return BadRequest();
            }
            // The row is chosen by the body's client_id, so the id check above does not decide
            // which record gets updated.
            CLIENT dbclient = await _context.CLIENTs.FirstOrDefaultAsync(m => m.client_id == cLIENT.client_id);
            if (dbclient == null)
            {
                return BadRequest();
            }
            try
            {
                // Only the fields assigned here are copied from the body; connection_status,
                // branch_id and created_at keep their stored values.
                dbclient.group_id = cLIENT.group_id;
                dbclient.client_name = cLIENT.client_name;
                dbclient.client_type = cLIENT.client_type;
                dbclient.ip_address = cLIENT.ip_address;
                dbclient.apiurl = cLIENT.apiurl;
                dbclient.mac_address = cLIENT.mac_address;
                dbclient.status = cLIENT.status;
                // Saves the previous edit time before it is overwritten: if a row was last updated
                // at 09:00 and is edited at 10:30, last_updated_at becomes 09:00 and updated_at
                // becomes 10:30.
                dbclient.last_updated_at = dbclient.updated_at;
                dbclient.updated_at = DateTime.Now;
                dbclient.created_by = cLIENT.created_by;
                await _context.SaveChangesAsync();

            }
            catch (DbUpdateConcurrencyException)
            {
                // On a concurrency conflict, the result is 404 if no row with this id remains;
                // otherwise the exception is rethrown.
                if (!CLIENTExists(id))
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

        // POST: svc/Clients
        [HttpPost]
        public async Task<ActionResult<CLIENT>> PostCLIENT(CLIENT cLIENT)
        {
            if (_context.CLIENTs == null)
            {
                return Problem("Entity set 'SignalDataContext.CLIENTs'  is null.");
            }
            // A server-generated client_id replaces any value sent in the body, and the client
            // starts as "Disconnected".
            cLIENT.client_id = getNewId();
            cLIENT.connection_status = "Disconnected";
            cLIENT.created_at = DateTime.Now;
            cLIENT.updated_at = DateTime.Now;
            cLIENT.last_updated_at = DateTime.Now;
            _context.CLIENTs.Add(cLIENT);
            await _context.SaveChangesAsync();

            // The 201 response points at GetCLIENT using the id the entity holds after
            // SaveChangesAsync.
            return CreatedAtAction("GetCLIENT", new { id = cLIENT.id }, cLIENT);
        }

        private bool CLIENTExists(int id)
        {
            // Returns false when the entity set is null or no row has this id.
            return (_context.CLIENTs?.Any(e => e.id == id)).GetValueOrDefault();
        }
        private string getNewId()
        {
            // A GUID such as 3f2a…-…-… has 36 characters; removing its 4 hyphens leaves 32 hex
            // characters, and ToUpper makes the letters capitals.
            string tid = Guid.NewGuid().ToString();
            tid = tid.Replace("-", "");
            tid = tid.ToUpper();
            return tid;
        }

    }
}
